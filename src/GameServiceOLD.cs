/*
 * Sends scores and achievements with the same host-object, coroutine and salted-hash flow as
 * GameService, and keeps one pending score in PlayerPrefs. Scores here carry a track index, and
 * the Facebook id serves as UID. The hash and URL use only score, time, track index and UID. The
 * pending score and the server identifier are stored under the same PlayerPrefs keys GameService
 * uses, and each class rejects the other's pending record layout. No newuser event follows a newly
 * stored identifier.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
 
	/// <summary>
	/// Handles sending game scores and achievements to the server. A failed score is kept as pending in case the device is offline
	/// so that it can be sent with the next report. Finally we send hashes which the server script uses as an extremely simple
	/// validity check without requiring an awkward username/password connection step.
	/// </summary>
 
public static class GameServiceOLD
{
    public static string salt = "OLD_GAME_SERVICE_SALT_PLACEHOLDER";
 
    private class UserData
    {
        public string id_facebook;
        public string id_twitter;
        public string id_gamecenter;
        public string id_ios;
        public string id_android;
        public string id_supplied;
        public string devicetype;
        public string deviceinfo;
 
        /// <summary>
        /// Identifiers are read at construction. id_android comes from
        /// iPhoneSettings.uniqueIdentifier here.
        /// </summary>
        public UserData()
        {
            id_facebook = FacebookBase.Instance.GetUID();
            id_twitter = TwitterBase.Instance.GetUserName();
            id_gamecenter = string.Empty;
            id_ios = string.Empty;
            id_android = iPhoneSettings.uniqueIdentifier;
            id_supplied = GameServiceOLD.uniqueServerIdentifier;
            devicetype = Application.platform.ToString();
            deviceinfo = iPhoneSettings.model;
        }
    }
 
    /// <summary>
    /// Only UID, trackIndex, score, time and duplicate are serialized. The inherited identifiers of
    /// a restored report hold whatever the UserData constructor reads at restore time.
    /// </summary>
    private class ScoreReport : UserData
    {
        public string UID;
        public int trackIndex;
        public int score;
        public float time;
        public int duplicate;
 
        public ScoreReport( string __UID, int __trackIndex, int __score, float __time, bool __duplicate )
        {
            UID = __UID;
            score = __score;
            time = __time;
            trackIndex = __trackIndex;
            duplicate = __duplicate ? 1 : 0;
        }
 
        private ScoreReport()
        {
        }
 
        public static ScoreReport FromString( string __source )
        {
            string[] data = __source.Split( ":"[0] );
            // Five fields, matching ToString. A UID containing a colon, or an eleven-field
            // GameService record, yields null.
            if( data.Length != 5 )
            {
                Debug.LogError( "Invalid number of parts: " + data.Length + " Source: " + __source );
                return null;
            }
 
            ScoreReport ret = new ScoreReport();
            ret.UID = data[0];
            // Numbers that fail to parse stay 0.
            int.TryParse( data[1], out ret.trackIndex );
            int.TryParse( data[2], out ret.score );
            float.TryParse( data[3], out ret.time );
            int.TryParse( data[4], out ret.duplicate );
 
            return ret;
        }
 
        public override string ToString()
        {
            return UID + ":" + trackIndex + ":" + score + ":" + time + ":" + duplicate;
        }
    }
 
    public delegate void ReportHandler( bool __success, string __passThrough );
 
    public static void ReportScore( int __trackIndex, int __score, float __time, bool __isDuplicate )
    {
        Dummy dummy = Support.CreateObject<Dummy>( "_GameService.ReportScore" );
        dummy.StartCoroutine( ReportScoreAsync( __trackIndex, __score, __time, __isDuplicate, dummy.gameObject ) );
    }
 
    private static IEnumerator ReportScoreAsync( int __trackIndex, int __score, float __time, bool __isDuplicate, GameObject reporter )
    {
        List<ScoreReport> __reports = new List<ScoreReport>();
 
        ScoreReport __pending = GetPending();
        if( __pending != null )
        {
            __reports.Add( __pending );
        }
 
        // UID is the Facebook id at the time of the call.
        __reports.Add( new ScoreReport( FacebookBase.Instance.GetUID(), __trackIndex, __score, __time, __isDuplicate ) );
 
        // The pending report goes first, then the new one, each waiting for its own request.
        for( int i = 0; i < __reports.Count; ++i )
        {
            ScoreReport __report = __reports[i];
 
            // The hash covers score, time, track index and UID in that order. The UserData
            // identifiers are neither hashed nor sent.
            string hashsource = salt + __report.score + __report.time + __report.trackIndex + __report.UID;
            // Hash data
            string hash = Support.MD5Sum( hashsource );
 
            // The track index goes out as key2 and the hash as security.
            string url = "http://gameservice.example/insert.php?score=" + __report.score + "&time=" + __report.time + "&key2=" + __report.trackIndex + "&uid=" + __report.UID + "&security=" + hash;
 
            Debug.Log( "URL: " + url );
 
            WWW request = new WWW( url );
            yield return request;
 
            if( string.IsNullOrEmpty( request.error ) )
            {
                Debug.Log( "ReportScore[" + i + "] result: " + request.text );
                // The event uses id_facebook from UserData, not UID. For a restored pending
                // report, that is the id read at restore time.
                if( !string.IsNullOrEmpty( __report.id_facebook ) )
                {
                    Debug.Log( "EVENT: FacebookScoreRegistered" );
                    EventDispatcher.SendEvent( "FacebookScoreRegistered", new KeyValuePair<string, int>( __report.id_facebook, __report.score ) );
                }
 
                if( __report == __pending ) ClearPending(); // a pending report that failed again stays pending
            }
            else
            {
                // At most one failed report is kept; UpdatePending decides which one.
                UpdatePending( __report );
 
                Debug.LogError( "ReportScore[" + i + "]: Failed to submit scores to GameService: " + request.error );
            }
        }
 
        UnityEngine.Object.Destroy( reporter );
    }
 
    /// <summary>
    /// Replaces the pending score if the new one has a better duplicate status or a score that is not lower
    /// </summary>
    private static void UpdatePending( ScoreReport __new )
    {
        string score_source = PlayerPrefs.GetString( "GameServicePending", string.Empty );
 
        if( !string.IsNullOrEmpty( score_source ) )
        {
            ScoreReport __current = ScoreReport.FromString( score_source );
 
            if( __current != null )
            {
                // A higher duplicate value wins. On equal duplicates the higher score wins, and a
                // tie goes to the new report. Example: current (200, dup 1) against new (900, dup
                // 0) keeps the current one.
                if( __current.duplicate > __new.duplicate )
                {
                    Debug.Log( "UpdatePending: Keeping current (reason:uplicate): " + __current.score );
                    return;
                }
                else if( __current.duplicate < __new.duplicate )
                {
                    Debug.Log( "UpdatePending: New has better duplicate status" );
                }
                else
                {
                    if( __current.score > __new.score )
                    {
                        Debug.Log( "UpdatePending: Keeping current (reason:score): " + __current.score );
                        return;
                    }
                }
            }
        }
 
        Debug.Log( "UpdatePending: Using new: " + __new.score );
        PlayerPrefs.SetString( "GameServicePending", __new.ToString() );
    }
 
    /// <summary>
    /// Null when nothing is stored or the stored text doesn't parse.
    /// </summary>
    private static ScoreReport GetPending()
    {
        string score_source = PlayerPrefs.GetString( "GameServicePending", string.Empty );
        if( !string.IsNullOrEmpty( score_source ) )
        {
            return ScoreReport.FromString( score_source );
        }
        else
        {
            return null;
        }
    }
 
    private static void ClearPending()
    {
        PlayerPrefs.SetString( "GameServicePending", string.Empty );
    }
 
    /// <summary>
    /// PlayerPrefs-backed queue: entries sit under numbered keys, and the count sits under a size
    /// key.
    /// </summary>
    private static void EnqueueCache( ScoreReport __report )
    {
        int size = PlayerPrefs.GetInt( "GameServiceCacheSize", 0 );
        PlayerPrefs.SetString( "GameServiceCacheEntry" + size, __report.ToString() );
        size++;
        PlayerPrefs.SetInt( "GameServiceCacheSize", size );
        Debug.Log( "Cache size: " + size );
    }
 
    /// <summary>
    /// Returns the oldest entry and shifts the rest down. Example: with size 2, entry 1 is copied
    /// to 0 and size becomes 1. The old last key keeps its text until it is overwritten.
    /// </summary>
    private static ScoreReport DequeueCache()
    {
        int size = PlayerPrefs.GetInt( "GameServiceCacheSize", 0 );
        if( size <= 0 )
        {
            Debug.Log( "Cache empty!" );
            return null;
        }
 
        string entry0 = PlayerPrefs.GetString( "GameServiceCacheEntry0", string.Empty );
 
        for( int i = 0; i < size-1; ++i )
        {
            string entry = PlayerPrefs.GetString( "GameServiceCacheEntry" + (i + 1), string.Empty );
            PlayerPrefs.SetString( "GameServiceCacheEntry" + i, entry );
            Debug.Log( "Copying from " + (i + 1) + " to " + i + ": " + entry );
        }
 
        size--;
 
        PlayerPrefs.SetInt( "GameServiceCacheSize", size );
 
        return ScoreReport.FromString( entry0 );
    }
 
    public static void ReportAchievement( string __name )
    {
        // Reports without a callback.
        ReportAchievement( __name, null, null );
    }
 
    public static void ReportAchievement( string __name, ReportHandler __handler, string __passThrough )
    {
        Dummy dummy = Support.CreateObject<Dummy>( "_GameService.ReportEvent" );
        dummy.StartCoroutine( ReportAchievementAsync( __name, __handler, __passThrough, dummy.gameObject ) );
    }
 
    private static IEnumerator ReportAchievementAsync( string __name, ReportHandler handler, string passThrough, GameObject reporter )
    {
        // __name must not be null, since ToString is called on it. The hash covers the literal
        // "achievement", the name and the Facebook id.
        string hashsource = salt + "achievement" + __name.ToString() + FacebookBase.Instance.GetUID();
        // Hash data
        string hash = Support.MD5Sum( hashsource );
	
		// The name goes out as value, with key fixed to achievement, and the hash as security.
		string url = "http://gameservice.example/insert.php?key=achievement&value=" + __name +"&uid=" + FacebookBase.Instance.GetUID() + "&security=" + hash;
		
        Debug.Log( "URL: " + url );
 
        WWW request = new WWW( url );
        yield return request;
 
        if( string.IsNullOrEmpty( request.error ) )
        {
            Debug.Log( "ReportAchievement(" + __name + ") result: " + request.text );
 
            // The handler is called once with the outcome; achievements are not kept pending.
            if( handler != null )
            {
                handler( true, passThrough );
            }
        }
        else
        {
            Debug.LogError( "ReportAchievement(" + __name + "): Failed to submit event to GameService: " + request.error );
 
            if( handler != null )
            {
                handler( false, passThrough );
            }
        }
 
        UnityEngine.Object.Destroy( reporter );
    }
 
    /// <summary>
    /// Works like GameService.ParseScores: "a:10,b:20" gives two entries. A repeated id makes
    /// Dictionary.Add throw ArgumentException, and non-numeric scores are skipped.
    /// </summary>
    public static Dictionary<string, int> ParseScores( string __source )
    {
        Dictionary<string, int> scores = new Dictionary<string, int>();
 
        string[] entries = __source.Split( new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries );
 
        for( int i = 0; i < entries.Length; ++i )
        {
            string[] parts = entries[i].Split( ":"[0] );
 
            if( parts.Length == 2 )
            {
                string id = parts[0].Trim();
                int score = 0;
                if( int.TryParse( parts[1], out score ) )
                {
                    scores.Add( id, score );
                }
            }
            else
            {
                Debug.LogWarning( "Malformed score entry [" + i + "]: " + entries[i] );
            }
        }
 
        return scores;
    }
 
    /// <summary>
    /// Same PlayerPrefs key as GameService.uniqueServerIdentifier, so both classes see one stored
    /// value.
    /// </summary>
    public static string uniqueServerIdentifier
    {
        get
        {
            return PlayerPrefs.GetString( "gameservice_usid", string.Empty );
        }
 
        private set
        {
            PlayerPrefs.SetString( "gameservice_usid", value );
        }
    }
 
    public static void Init()
    {
        // No request is made once an identifier is stored.
        if( string.IsNullOrEmpty( GameServiceOLD.uniqueServerIdentifier ) )
        {
            Dummy dummy = Support.CreateObject<Dummy>();
            dummy.StartCoroutine( RequestServerIdentifier( dummy.gameObject ) );
        }
    }
 
    private static IEnumerator RequestServerIdentifier( GameObject __temp )
    {
        // Survives scene loads until the coroutine destroys it.
        GameObject.DontDestroyOnLoad( __temp.gameObject );
        string __url = "http://gameservice.example/generate_id.php";
        WWW __request = new WWW( __url );
        yield return __request;
        if( string.IsNullOrEmpty( __request.error ) )
        {
            string __serverGeneratedID = __request.text;
            Debug.Log( "ID received from server, verifying..." );
 
            // Expects prefix_body_check.
            string[] __parts = __request.text.Split( "_"[0] );
            if( __parts.Length != 3 )
            {
                Debug.LogError( "Bad id response: Invalid format" );
            }
            else
            {
                string __prefix = __parts[0];
                string __body   = __parts[1];
                string __check  = __parts[2];
 
                if( __prefix != "rp" )
                {
                    Debug.Log( "Bad id response: Bad prefix" );
                }
                else
                {
                    // Valid only if the check equals characters 5 through 9 of the hash of salt +
                    // "rp_" + body.
                    string __hash = Support.MD5Sum( salt + __prefix + "_" + __body );
                    string __validation = __hash.Substring( 5, 5 );
 
                    if( __validation != __check )
                    {
                        Debug.LogError( "Bad id response: Check failed" );
                    }
                    else
                    {
                        Debug.Log( "ID from server is valid" );
                        // Stores the whole response text.
                        GameServiceOLD.uniqueServerIdentifier = __serverGeneratedID;
                    }
                }
            }
        }
        else
        {
            Debug.LogError( "Error getting id from server: " + __request.error );
        }
 
        // Runs on every outcome, freeing the host object.
        UnityEngine.Object.Destroy( __temp );
    }
}
