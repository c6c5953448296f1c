/*
 * Adds each AchievementCounterEvent's count, 1 unless set, to the current profile's counter named
 * by its ev, and saves the profile at once. An event with an empty name changes nothing, and
 * neither does one that arrives with no profile manager or profile.
 */
using Game.Classes;
using uFrame.Kernel;
using UniRx;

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

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<AchievementCounterEvent>().Subscribe(x =>
            {
                var profileManager = UserProfileManager.GetInstance();
                var profile = profileManager != null ? profileManager.GetCurrentProfile(true) : null;
                if (profile != null && !string.IsNullOrEmpty(x.ev))
                {
                    profile.IncreaseCounter(x.ev, x.count);
                    profileManager.Save();
                }
            });
        }
    }
}
