using System.Collections;

/// <summary>
/// The game's achievements (id = index in achievements) and the ones earned in the race being played, which the race's
/// achievements panel lists and then clears.
/// </summary>
public class AchievementsData
{
    public class Achievement
    {
        public int id;
        public string title;

        public Achievement(int __id, string __title)
        {
            id = __id;
            title = __title;
        }
    }

    private static AchievementsData _instance;
    public static AchievementsData Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AchievementsData();
            return _instance;
        }
    }

    public Achievement[] achievements = new Achievement[]
    {
        new Achievement(0, "Tutorial Finished"),
        new Achievement(1, "First Flip"),
        new Achievement(2, "First Grab"),
        new Achievement(3, "Loop the Loop")
    };

    private static ArrayList _raceAchievements = new ArrayList();

    public static ArrayList GetRaceAchievements()
    {
        return _raceAchievements;
    }

    public static string GetAchievementTitle(int __id)
    {
        return Instance.achievements[__id].title;
    }

    public static void AddRaceAchievement(int __id)
    {
        if (!_raceAchievements.Contains(__id))
            _raceAchievements.Add(__id);
    }
}
