/*
 * Builds the achievement list once in Awake from the achievements config table, one entry per
 * section with its event, target count and icon. It fills the first child of contentTransform with
 * entry 0 and clones that child for each further entry. Show reads each entry's counter from the
 * current profile and tints complete entries white and the rest gray; Hide plays a sound. The
 * static instance points at the most recently awakened window. Entries and content children are
 * matched by index.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
    public class UIAchievementsWindow : BaseWindow
    {
        public static UIAchievementsWindow instance;

        public Transform contentTransform;

        public List<AchievementCounterService.sAchievement> achievements =
            new List<AchievementCounterService.sAchievement>();




        public override void Awake()
        {
            base.Awake();
            instance = this;

            // The rest of Awake still runs after the object is deactivated here.
            gameObject.SetActive(false);
            // load achievements form the db
            if (ConfigDatabase.instance == null)
                ConfigDatabase.GetProjectInstance();

            IniDataAcessor iniAchievements = ConfigDatabase.instance.GetTable("achievements");
            // A missing table gives an empty name list, so the loop adds nothing and
            // iniAchievements is never read while null.
            List<string> achievementsNames = iniAchievements != null
                ? iniAchievements.GetSectionNames().ToList()
                : new List<string>();

            foreach (string achievement in achievementsNames)
            {
                // Absent keys give count 0 and empty event and icon; with count 0, the entry
                // counts as complete because currentCount >= maxCount.
                AchievementCounterService.sAchievement ach = new AchievementCounterService.sAchievement()
                {
                    name = achievement,
                    ev = iniAchievements.GetString(achievement, "event", string.Empty),
                    maxCount = iniAchievements.GetInt(achievement, "count", 0),
                    icon = iniAchievements.GetString(achievement, "icon", string.Empty),
                    currentCount = 0,
                };
                this.achievements.Add(ach);
            }
            this.UpdateAchievementsPanel();
        }

        private void SetAchievementData(GameObject achievement, AchievementCounterService.sAchievement achievementData)
        {

            if (achievement != null && achievementData != null)
            {
                // Complete once currentCount reaches maxCount, for example 3 of 3 or 4 of 3.
                bool isComplete = achievementData.currentCount >= achievementData.maxCount;
                Image achievementImage = achievement.GetComponent<Image>();
                if (achievementImage != null)
                {
                    achievementImage.color = !isComplete ? Color.gray : Color.white;
                }
                for (int i = 0; i < achievement.transform.childCount; i++)
                {
                    Transform child = achievement.transform.GetChild(i);
                    Image img = child.GetComponent<Image>();
                    if (img != null)
                    {
                        // Loads the sprite by icon name from Resources under Icons/Achievements; a
                        // missing sprite yields null.
                        img.sprite = Resources.Load(string.Format("Icons/Achievements/{0}", achievementData.icon), typeof(Sprite)) as Sprite;
                        img.color = !isComplete ? Color.gray : Color.white;
                    }
                    Text label = child.GetComponent<Text>();
                    if (label != null)
                    {
                        label.text = TR._(achievementData.name);
                    }
                }
            }
        }

        public GameObject CloneAchievement(Transform achievementTransform)
        {
            if (contentTransform == null || achievementTransform == null)
            {
                return null;
            }

            // Copies the template with its children, so each clone has the same image and label
            // layout for SetAchievementData to fill.
            GameObject go = Instantiate(achievementTransform.gameObject);
            if (go == null)
            {
                go = new GameObject();
            }
            // The suffix is the child count before parenting; for example, template Item under a
            // content with 2 children gives Item (2).
            go.name = string.Format("{0} ({1})", achievementTransform.gameObject.name, contentTransform.childCount);
            // SetParent keeps the world position by default, so scale is reset to 1 and z is taken
            // from the template afterwards.
            go.transform.SetParent(contentTransform);
            go.transform.localScale = new Vector3(1, 1, 1);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, achievementTransform.localPosition.z);
            return go;
        }

        private void UpdateAchievementsPanel()
        {
            // The first child is both the template and the holder of entry 0; GetChild(0) throws
            // if contentTransform has no children.
            Transform childRect = contentTransform != null ? contentTransform.GetChild(0) : null;
            if (childRect != null)
            {
                for (int i = 0; i < achievements.Count; i++)
                {
                    if (i == 0)
                    {
                        SetAchievementData(childRect.gameObject, achievements[i]);
                    }
                    else
                    {
                        // Each clone is appended, so child i ends up holding entry i.
                        SetAchievementData(CloneAchievement(childRect), achievements[i]);
                    }
                }
            }
        }

        public override void Show()
        {
            var profile = Game.Classes.UserProfileManager.GetInstance().GetCurrentProfile(true);
            foreach (var achievement in achievements)
            {
                // Counters are re-read from the profile by event name every time the window opens.
                achievement.currentCount = profile.GetCounter(achievement.ev);
            }
            for (int c = 0; c < achievements.Count; c++)
            {
                Transform childRect = contentTransform.GetChild(c);
                if (childRect != null)
                {
                    // Only the tints are refreshed here; sprites and labels stay as set in Awake.
                    bool isComplete = achievements[c] != null && achievements[c].currentCount >= achievements[c].maxCount;
                    Image achievementImage = childRect.GetComponent<Image>();
                    if (achievementImage != null)
                    {
                        achievementImage.color = !isComplete ? Color.gray : Color.white;
                    }
                    for (int i = 0; i < childRect.childCount; i++)
                    {
                        Transform child = childRect.GetChild(i);
                        Image img = child != null ? child.GetComponent<Image>() : null;
                        if (img != null)
                        {
                            img.color = !isComplete ? Color.gray : Color.white;
                        }
                    }
                }
            }

            base.Show();
        }

        public override void Hide()
        {
            // Plays the assign sound, then runs the base hide.
            Game.Services.SoundManager.GetInstance().PlaySound("assign");
            base.Hide();
        }
    }
}
