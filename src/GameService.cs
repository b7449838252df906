/*
 * Submits scores and events as HTTP GET requests, each signed with a salted hash of the sent
 * values, and obtains a server-issued identifier once. Every public call spawns a throwaway host
 * object whose coroutine sends the request and then destroys it. A score that fails to send is
 * saved as the single pending record in PlayerPrefs and is resent ahead of the next score. A
 * successful send raises FacebookScoreRegistered when a Facebook id is present. Until Init has
 * stored an identifier, reports go out with an empty id_supplied. ParseScores turns
 * comma-separated id:score text into a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
 
/// <summary>
/// Handles sending game scores and events to the server. A failed score is kept as pending in case the device is offline
/// so that it can be sent with the next report. Finally we send hashes which the server script uses as an extremely simple
/// validity check without requiring an awkward username/password connection step.
/// </summary>
 
public static class GameService
{
    /// <summary>
    /// Prepended to every hash source built in this class, including the check on server-issued
    /// identifiers.
    /// </summary>
    public static string salt = "GAME_SERVICE_SALT_PLACEHOLDER";
 
    /// <summary>
    /// Snapshot of the player's identifiers and device, taken when the object is constructed.
    /// FacebookBase and TwitterBase instances are consulted each time one is built.
    /// </summary>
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
 
        public UserData()
        {
            id_facebook = FacebookBase.Instance.GetUID();
            id_twitter = TwitterBase.Instance.GetUserName();
            id_gamecenter = string.Empty;
            id_ios = string.Empty;
            id_android = SystemInfo.deviceUniqueIdentifier;
            // Empty until a server-issued identifier has been stored.
            id_supplied = GameService.uniqueServerIdentifier;
            devicetype = Application.platform.ToString();
            deviceinfo = iPhoneSettings.model;
        }
    }
 
    /// <summary>
    /// One score submission plus identifiers, kept as one colon-separated line while it waits in
    /// PlayerPrefs.
    /// </summary>
    private class ScoreReport : UserData
    {
        public int score;
        public float time;
        public int levelindex;
        /// <summary>
        /// Stored as 1 or 0 so it can be compared and serialized as a number.
        /// </summary>
        public int duplicate;
 
        public ScoreReport( int __score, float __time, int __levelIndex, bool __duplicate )
        {
            score = __score;
            time = __time;
            levelindex = __levelIndex;
            duplicate = __duplicate ? 1 : 0;
        }
 
        /// <summary>
        /// Used only by FromString. It still runs the UserData constructor, so deviceinfo, which
        /// the text form does not carry, holds the current device model.
        /// </summary>
        private ScoreReport()
        {
        }
 
        public static ScoreReport FromString( string __source )
        {
            // A colon inside any identifier adds parts, and the count check below then returns
            // null.
            string[] data = __source.Split( ":"[0] );
            // Eleven fields, matching ToString. The five-field record GameServiceOLD writes under
            // the same key is rejected here.
            if( data.Length != 11 )
            {
                Debug.LogError( "Invalid number of parts: " + data.Length + " Source: " + __source );
                return null;
            }
 
            ScoreReport ret = new ScoreReport();
            ret.id_facebook   = data[0];
            ret.id_twitter    = data[1];
            ret.id_gamecenter = data[2];
            ret.id_ios        = data[3];
            ret.id_android    = data[4];
            ret.id_supplied   = data[5];
            ret.devicetype    = data[6];
            // A field that fails to parse leaves 0, since TryParse sets its out value to the
            // default on failure.
            int.TryParse( data[7], out ret.score );
            float.TryParse( data[8], out ret.time );
            int.TryParse( data[9], out ret.levelindex );
            int.TryParse( data[10], out ret.duplicate );
 
            return ret;
        }
 
        /// <summary>
        /// Field order must stay in step with FromString. deviceinfo is left out.
        /// </summary>
        public override string ToString()
        {
            return id_facebook   + ":" +
                   id_twitter    + ":" +
                   id_gamecenter + ":" +
                   id_ios        + ":" +
                   id_android    + ":" +
                   id_supplied   + ":" +
                   devicetype    + ":" +
                   score         + ":" +
                   time          + ":" +
                   levelindex    + ":" +
                   duplicate;
        }
    }
 
    /// <summary>
    /// Receives the success flag and the caller's passThrough string unchanged.
    /// </summary>
    public delegate void ReportHandler( bool __success, string __passThrough );
 
    public static void ReportScore( int __score, float __time, int __levelindex, bool __isDuplicate )
    {
        // A static class can't start coroutines, so a Dummy component hosts the one below. The
        // coroutine destroys that object when done.
        Dummy dummy = Support.CreateObject<Dummy>( "_GameService.ReportScore" );
        dummy.StartCoroutine( ReportScoreAsync( __score, __time, __levelindex, __isDuplicate, dummy.gameObject ) );
    }
 
    private static IEnumerator ReportScoreAsync( int __score, float __time, int __levelindex, bool __isDuplicate, GameObject reporter )
    {
        // The pending report goes first, then the new one. They are sent one at a time, each
        // waiting for its own request to finish.
        List<ScoreReport> __reports = new List<ScoreReport>();
 
        ScoreReport __pending = GetPending();
        if( __pending != null )
        {
            __reports.Add( __pending );
        }
 
        __reports.Add( new ScoreReport( __score, __time, __levelindex, __isDuplicate ) );
 
        for( int i = 0; i < __reports.Count; ++i )
        {
            ScoreReport __report = __reports[i];
 
            // The hash covers these values in this order, deviceinfo included. Changing the fields
            // or their order changes every hash sent.
            string hashsource = salt + __report.score + __report.time + __report.levelindex + __report.id_facebook + __report.id_twitter + __report.id_gamecenter + __report.id_ios + __report.id_android + __report.id_supplied + __report.devicetype + __report.deviceinfo + __report.duplicate;
                               // Hash data
            string hash = Support.MD5Sum( hashsource );
 
            string url = "http://gameservice.example/score_register.php?" +
                                                "score="          + __report.score +
                                                "&time="          + __report.time +
                                                "&levelindex="    + __report.levelindex +
                                                "&id_facebook="   + WWW.EscapeURL( __report.id_facebook ) +
                                                "&id_twitter="    + WWW.EscapeURL( __report.id_twitter ) +
                                                "&id_gamecenter=" + WWW.EscapeURL( __report.id_gamecenter ) +
                                                "&id_ios="        + WWW.EscapeURL( __report.id_ios ) +
                                                "&id_android="    + WWW.EscapeURL( __report.id_android ) +
                                                "&id_supplied="   + WWW.EscapeURL( __report.id_supplied ) +
                                                "&devicetype="    + WWW.EscapeURL( __report.devicetype ) +
                                                "&deviceinfo="    + WWW.EscapeURL( __report.deviceinfo ) +
                                                "&duplicate="     + __report.duplicate +
                                                "&hash="          + hash;
 
            Debug.Log( "URL: " + url );
 
            // Score, time, levelindex and duplicate are numbers and go unescaped. Every identifier
            // field is URL-escaped.
            WWW request = new WWW( url );
            yield return request;
 
            if( string.IsNullOrEmpty( request.error ) )
            {
                Debug.Log( "ReportScore[" + i + "] result: " + request.text );
                // The event pairs the Facebook id with the score. Reports without a Facebook id
                // raise nothing.
                if( !string.IsNullOrEmpty( __report.id_facebook ) )
                {
                    Debug.Log( "EVENT: FacebookScoreRegistered" );
                    EventDispatcher.SendEvent( "FacebookScoreRegistered", new KeyValuePair<string, int>( __report.id_facebook, __report.score ) );
                }
 
                if( __report == __pending ) ClearPending(); // a pending report that failed again stays pending
            }
            else
            {
                // Both the pending and the new report can end up here, and UpdatePending decides
                // which one survives. Example: the pending report (500, dup 0) fails again and
                // rewrites itself, then the new one (300, dup 1) fails and replaces it.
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
        // Only one pending report is kept, under a single PlayerPrefs key.
        string score_source = PlayerPrefs.GetString( "GameServicePending", string.Empty );
 
        if( !string.IsNullOrEmpty( score_source ) )
        {
            ScoreReport __current = ScoreReport.FromString( score_source );
 
            // An unreadable stored record counts as absent and is overwritten.
            if( __current != null )
            {
                // A higher duplicate value wins outright. Only on equal duplicates does the score
                // decide, and a tie goes to the new report. Example: current 500 vs new 500, both
                // dup 0, so the new one is stored.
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
    /// Returns null both when nothing is stored and when the stored text fails to parse.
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
    /// A queue kept in PlayerPrefs as numbered entries plus a size counter. Each entry is written
    /// at index size, then the counter grows.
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
    /// FIFO removal: returns entry 0 and shifts every later entry down one key. Example: size 3
    /// copies 1 to 0 and 2 to 1, and size becomes 2. The text at key 2 stays stored past the size
    /// until the next enqueue overwrites it.
    /// </summary>
    private static ScoreReport DequeueCache()
    {
        int size = PlayerPrefs.GetInt( "GameServiceCacheSize", 0 );
        if( size <= 0 )
        {
            Debug.Log( "Cache empty!" );
            return null;
        }
 
        // Read before the shift loop overwrites slot 0.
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
 
    /// <summary>
    /// Missing data fields are sent as empty strings, and no handler is called.
    /// </summary>
    public static void ReportEvent( string __type, string __data1 )
    {
        ReportEvent( __type, __data1, string.Empty, string.Empty );
    }
 
    public static void ReportEvent( string __type, string __data1, string __data2, string __data3 )
    {
        ReportEvent( __type, __data1, __data2, __data3, null, null );
    }
 
    public static void ReportEvent( string __type, string __data1, string __data2, string __data3, ReportHandler __handler, string __passThrough )
    {
        Dummy dummy = Support.CreateObject<Dummy>( "_GameService.ReportEvent" );
        dummy.StartCoroutine( ReportEventAsync( __type, __data1, __data2, __data3, __handler, __passThrough, dummy.gameObject ) );
    }
 
    private static IEnumerator ReportEventAsync( string type, string data1, string data2, string data3, ReportHandler handler, string passThrough, GameObject reporter )
    {
        // Built fresh for each event, so it carries the identifiers current at the call.
        UserData __userData = new UserData();
 
        // Unlike the score hash, this one covers the event type and data fields and has no
        // duplicate flag.
        string hashsource = salt + type + data1 + data2 + data3 + __userData.id_facebook + __userData.id_twitter + __userData.id_gamecenter + __userData.id_ios + __userData.id_android + __userData.id_supplied + __userData.devicetype + __userData.deviceinfo;
        // Hash data
        string hash = Support.MD5Sum( hashsource );
 
        // The type value is inserted as given; the data and identifier values are escaped.
        string url = "http://gameservice.example/event_register.php?" +
                                                "type="           + type +
                                                "&data1="         + WWW.EscapeURL( data1 ) +
                                                "&data2="         + WWW.EscapeURL( data2 ) +
                                                "&data3="         + WWW.EscapeURL( data3 ) +
                                                "&id_facebook="   + WWW.EscapeURL( __userData.id_facebook ) +
                                                "&id_twitter="    + WWW.EscapeURL( __userData.id_twitter ) +
                                                "&id_gamecenter=" + WWW.EscapeURL( __userData.id_gamecenter ) +
                                                "&id_ios="        + WWW.EscapeURL( __userData.id_ios ) +
                                                "&id_android="    + WWW.EscapeURL( __userData.id_android ) +
                                                "&id_supplied="   + WWW.EscapeURL( __userData.id_supplied ) +
                                                "&devicetype="    + WWW.EscapeURL( __userData.devicetype ) +
                                                "&deviceinfo="    + WWW.EscapeURL( __userData.deviceinfo ) +
                                                "&hash="          + hash;
 
        Debug.Log( "URL: " + url );
 
        WWW request = new WWW( url );
        yield return request;
 
        if( string.IsNullOrEmpty( request.error ) )
        {
            Debug.Log( "ReportEvent(" + type + ") result: " + request.text );
 
            // The handler is called once, after the request, with the outcome. Events are not kept
            // pending or resent.
            if( handler != null )
            {
                handler( true, passThrough );
            }
        }
        else
        {
            Debug.LogError( "ReportEvent(" + type + "): Failed to submit event to GameService: " + request.error );
 
            if( handler != null )
            {
                handler( false, passThrough );
            }
        }
 
        UnityEngine.Object.Destroy( reporter );
    }
 
    /// <summary>
    /// Parses text such as "a:10, b:20" into {a:10, b:20}. Ids are trimmed, and the score parse
    /// accepts surrounding spaces.
    /// </summary>
    public static Dictionary<string, int> ParseScores( string __source )
    {
        Dictionary<string, int> scores = new Dictionary<string, int>();
 
        // Empty entries from doubled or trailing commas are dropped before parsing.
        string[] entries = __source.Split( new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries );
 
        for( int i = 0; i < entries.Length; ++i )
        {
            string[] parts = entries[i].Split( ":"[0] );
 
            if( parts.Length == 2 )
            {
                string id = parts[0].Trim();
                int score = 0;
                // An entry with a non-numeric score is skipped without a warning.
                if( int.TryParse( parts[1], out score ) )
                {
                    // A repeated id makes Dictionary.Add throw ArgumentException.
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
    /// Shares its PlayerPrefs key with GameServiceOLD, so an identifier stored by either class is
    /// seen by both.
    /// </summary>
    public static string uniqueServerIdentifier
    {
        get
        {
            return PlayerPrefs.GetString( "gameservice_usid", string.Empty );
        }
 
        // Written only by RequestServerIdentifier, after the response passes its checks.
        private set
        {
            PlayerPrefs.SetString( "gameservice_usid", value );
        }
    }
 
    public static void Init()
    {
        // Once an identifier is stored no request is made, so the server is asked only while none
        // is stored.
        if( string.IsNullOrEmpty( GameService.uniqueServerIdentifier ) )
        {
            Dummy dummy = Support.CreateObject<Dummy>();
            dummy.StartCoroutine( RequestServerIdentifier( dummy.gameObject ) );
        }
    }
 
    private static IEnumerator RequestServerIdentifier( GameObject __temp )
    {
        // Keeps the host object across scene loads so the request is not cut off.
        GameObject.DontDestroyOnLoad( __temp.gameObject );
        string __url = "http://gameservice.example/generate_id.php";
        WWW __request = new WWW( __url );
        yield return __request;
        if( string.IsNullOrEmpty( __request.error ) )
        {
            // The full response, prefix and check included, is what gets stored.
            string __serverGeneratedID = __request.text;
            Debug.Log( "ID received from server, verifying..." );
 
            // The expected form is prefix_body_check, so a body containing an underscore fails the
            // part count.
            string[] __parts = __request.text.Split( "_"[0] );
            if( __parts.Length != 3 )
            {
                Debug.LogError( "Bad id response: Invalid format\n" + __request.text );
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
                    // The check must equal the five characters at positions 5 to 9 of the hash.
                    // Example: for body abc the hash source is salt + "rp_abc".
                    string __hash = Support.MD5Sum( salt + __prefix + "_" + __body );
                    string __validation = __hash.Substring( 5, 5 );
 
                    Debug.Log( "__validation: " + __validation );
                    Debug.Log( "__check: " + __check );
 
                    if( __validation != __check )
                    {
                        Debug.LogError( "Bad id response: Check failed" );
                    }
                    else
                    {
                        Debug.Log( "ID from server is valid" );
                        GameService.uniqueServerIdentifier = __serverGeneratedID;
                        // The identifier is already stored at this point, so this event's UserData
                        // sends it as id_supplied. The data fields are a screen size such as
                        // 1024x768, the memory size and the OS string.
                        GameService.ReportEvent( "newuser", Screen.width + "x" + Screen.height, SystemInfo.systemMemorySize.ToString(), SystemInfo.operatingSystem );
                    }
                }
            }
        }
        else
        {
            Debug.LogError( "Error getting id from server: " + __request.error );
        }
 
        // Reached on every path, so the host object never outlives the request.
        UnityEngine.Object.Destroy( __temp );
    }
}
