/// <summary>
/// The texts of the tutorial's hints and of the Facebook post.
/// </summary>
public static class DialogStrings
{
	public static string GetRetryText()
	{
		return "Not quite. Try again!";
	}
	
	/// <summary>Step 1, steering with the on-screen controls.</summary>
	public static string GetTutorialText1a()
	{
		return "Touch the arrows to steer.";
	}
	
	/// <summary>Step 1, steering by tilting a tablet.</summary>
	public static string GetTutorialText1b()
	{
		return "Tilt your tablet to steer.";
	}
	
	/// <summary>Step 1, steering by tilting a phone.</summary>
	public static string GetTutorialText1c()
	{
		return "Tilt your phone to steer.";
	}
	
	/// <summary>Step 3: the first trick, a flip.</summary>
	public static string GetTutorialText3()
	{
		return "Jump off the ramp and do a flip!";
	}
	
	/// <summary>Step 6: the air controls, a flip and a grab.</summary>
	public static string GetTutorialText6()
	{
		return "In the air: flip and grab!";
	}
	
	public static string GetTutorialText7()
	{
		return "Great tricks!";
	}
	
	/// <summary>Step 8: boost fuel was picked up.</summary>
	public static string GetTutorialText8()
	{
		return "You have boost! Tap to use it.";
	}
	
	public static string GetPostAchievementsString(string __achievementTitle)
	{
		return "I got the achievement \"" + __achievementTitle + "\"!";
	}
	
	public static string GetBestScoreString()
	{
		return "Can you beat my best score?";
	}
}
