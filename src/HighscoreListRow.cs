/*
 * Fills one leaderboard row from a JSON entry: rank and name as title, score as description, and
 * the entry's Facebook id turned into a profile picture URL for the RemoteImage; on destroy the
 * URL is cleared and the image component destroyed.
 */
using ValneZo.JSON;

using System.Collections.Generic;

using UnityEngine;

public class HighscoreListRow : MonoBehaviour {
	
	public BitmapText title;
	public BitmapText description;
	public InputButton button;
	public RemoteImage image;
	
	private HighscoreListFB _highscoreList;
	
	public HighscoreListFB achievemntWindow
	{
		set{ _highscoreList = value; }
	}
	
	public void SetupData(Dictionary<string, object> __entry)
	{
		title.text = __entry["num"].ToString() + ". " + __entry["name"].ToString();
		image.pictureURL = "https://graph.facebook.com/" + __entry["facebook_id"] + "/picture?type=square";
		description.text = "Score: " + __entry["score"].ToString();
	}
	
	void OnDestroy()
	{
		image.pictureURL = string.Empty;
		Destroy(image);
	}
}
