using UnityEngine;

/// <summary>
/// One row of the achievements view: shows its achievement's title.
/// </summary>
public class AchievementRow : MonoBehaviour
{
    public BitmapText title;
    public AchievementsData.Achievement achievement;

    private AchievementsLogic _achievementsWindow;

    public AchievementsLogic achievemntWindow
    {
        set { _achievementsWindow = value; }
    }

    void Start()
    {
        title.text = achievement.title;
    }
}
