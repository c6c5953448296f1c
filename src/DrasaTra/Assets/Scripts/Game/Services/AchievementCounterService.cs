using uFrame.Kernel;

namespace Game.Services
{
    public class AchievementCounterEvent
    {
        public string ev;
        public int count = 1;
    }

    public class AchievementUpdateEvent
    {
    }

    public class AchievementCounterService : SystemService
    {
        public class sAchievement
        {
            public string name;
            public string ev;
            public string icon;
            public int maxCount;
            public int currentCount;
        }
    }
}
