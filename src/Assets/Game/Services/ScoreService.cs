/*
 * Records level results that arrive as ScoreData events and keeps the bests for each level in the
 * current user profile. For each event, GetScores reloads the stored list and bests for the
 * current level and name prefix into the shared scores list. The new result is then numbered,
 * appended, written back and saved. SaveBestResult recomputes the three bests from the whole list,
 * publishes achievement events and stores the bests. The static key helpers build every storage
 * key, so reads and writes use matching names, and the scores list is only current right after
 * GetScores has reloaded it.
 */
using System;
using System.Collections.Generic;
using Game.Classes;
using Game.Services;
using System.Linq;
using uFrame.IOC;
using uFrame.Kernel;
using UniRx;

namespace Assets.Game.Services
{
    /// <summary>
    /// One result, as published and as stored in the profile list; the service overwrites record
    /// and levelNum when the result arrives.
    /// </summary>
    [Serializable]
    public class ScoreData
    {
        public int record;
        public int starsCount;
        public int pointsCount;
        public int levelNum;
        public int time;
        /// <summary>
        /// Forms the base of every storage key: level 5 with this default gives "level_5" before
        /// MODE_PREFIX is applied.
        /// </summary>
        public string levelNameBegin = "level";
    }

    public sealed class ScoreService : uFrame.Kernel.SystemServiceMonoBehavior
    {
        /// <summary>
        /// Bests for the current level: GetScores loads them from storage, then SaveBestResult
        /// replaces them using the full list.
        /// </summary>
        public int bestStarsResult { get; private set; }
        public int bestPointsResult { get; private set; }
        public int bestTimeResult { get; private set; }

        [Inject]
        public LevelSettingsService levelSettingsService;

        private const string kBestNameStars = "_best_stars";
        private const string kBestNameTime = "_best_time";
        private const string kBestNamePoints = "_best_points";

        private List<ScoreData> scores = new List<ScoreData>();

        public void Awake()
        {
            this.OnEvent<ScoreData>().Subscribe(x =>
            {
                // The list is reloaded first, so the count and the written array include earlier
                // runs stored in the profile, not only runs seen in this session.
                GetScores(x.levelNameBegin);

                // Record is the 1-based position in the stored list, so two stored runs make this
                // one record 3.
                x.record = scores.Count + 1;
                x.levelNum = levelSettingsService.currentLevel;
                scores.Add(x);
                var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
                if (p != null)
                {
                    // The whole array is rewritten under the level key each time, replacing the
                    // previous list.
                    p.storage[p.MODE_PREFIX(GetKey(levelSettingsService.currentLevel, x.levelNameBegin))] = scores.ToArray();
                    UserProfileManager.GetInstance().Save();
                }
                // This runs even with no profile; the list then holds only this result, so the
                // bests come from it alone.
                SaveBestResult(x.levelNameBegin);
            });
        }

        /// <summary>
        /// Clears the shared list before loading, so results from another level or prefix never mix
        /// in. Without a profile the list stays empty and the best properties keep their old
        /// values.
        /// </summary>
        private void GetScores(string levelNameBegin)
        {
            scores.Clear();
            var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (p != null)
            {
                var loadStorage = p.GetStorageObject<ScoreData[]>(p.MODE_PREFIX(GetKey(levelSettingsService.currentLevel, levelNameBegin)));
                if (loadStorage != null && loadStorage.Length > 0)
                {
                    scores.AddRange(loadStorage);
                }

                bestTimeResult = p.GetStorageObject<int>(p.MODE_PREFIX(GetKeyBestTimeRecord(levelSettingsService.currentLevel, levelNameBegin)));
                bestStarsResult = p.GetStorageObject<int>(p.MODE_PREFIX(GetKeyBestStarsRecord(levelSettingsService.currentLevel, levelNameBegin)));
                bestPointsResult = p.GetStorageObject<int>(p.MODE_PREFIX(GetKeyBestPointsRecord(levelSettingsService.currentLevel, levelNameBegin)));
            }
        }

        public override void KernelLoaded()
        {
            base.KernelLoaded();
        }



        /// <summary>
        /// Each best is the largest value in the list, so for time the largest time counts as best.
        /// The list holds at least the entry just added, so index 0 exists.
        /// </summary>
        private void SaveBestResult(string levelNameBegin)
        {
            bestStarsResult = scores.OrderByDescending(x => x.starsCount).ToArray()[0].starsCount;
            bestTimeResult = scores.OrderByDescending(x => x.time).ToArray()[0].time;
            bestPointsResult = scores.OrderByDescending(x => x.pointsCount).ToArray()[0].pointsCount;

            // This is called before the new bests are written, so UpdateAchievements still reads
            // the previously stored best stars.
            UpdateAchievements(bestStarsResult, levelNameBegin);

            var p = UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (p != null)
            {
                p.storage[p.MODE_PREFIX(GetKeyBestPointsRecord(levelSettingsService.currentLevel, levelNameBegin))] = bestPointsResult;
                p.storage[p.MODE_PREFIX(GetKeyBestStarsRecord(levelSettingsService.currentLevel, levelNameBegin))] = bestStarsResult;
                p.storage[p.MODE_PREFIX(GetKeyBestTimeRecord(levelSettingsService.currentLevel, levelNameBegin))] = bestTimeResult;
                
            }

            UserProfileManager.GetInstance().Save();
        }

        /// <summary>
        /// Publishes bronze when starsCount is exactly 1, and gold when it is 3 and the stored best
        /// differs from 3. For example, stored 2 and new 3 publishes gold; a later 3 finds 3 stored
        /// and publishes nothing. With no profile or no level service, savedStarCount stays 3, so
        /// gold is not published.
        /// </summary>
        public void UpdateAchievements(int starsCount, string levelNameBegin)
        {
            var profileManager = UserProfileManager.GetInstance();
            var profile = profileManager != null ? profileManager.GetCurrentProfile(true) : null;
            var savedStarCount = 3;
            var levelService = uFrame.Kernel.uFrameKernel.Container.Resolve<LevelSettingsService>();
            var levelNum = levelService != null ? levelService.currentLevel : -1;
            if (profile != null && levelNum > -1)
            {
                savedStarCount = profile.GetStorageInt(profile.MODE_PREFIX(GetKeyBestStarsRecord(levelNum, levelNameBegin)));
            }

            if (starsCount == 1 )
            {
                this.Publish(new AchievementCounterEvent
                {
                    ev = string.Format("LEVEL_BRONZE_COMPLETE"),
                    count = 1
                });
            }

            if (starsCount == 3 && savedStarCount != 3)
            {
                this.Publish(new AchievementCounterEvent
                {
                    ev = string.Format("LEVEL_GOLD_COMPLETE"),
                    count = 1
                });
            }


        }

        /// <summary>
        /// Builds "prefix_level", so GetKey(5, "level") is "level_5". The best-record keys below
        /// append a suffix to the same base, giving for example "level_5_best_time".
        /// </summary>
        public static string GetKey(int levelNum, string levelNameBegin)
        {
            return string.Format("{0}_{1}", levelNameBegin, levelNum);
        }

        public static string GetKeyBestTimeRecord(int levelNum, string levelNameBegin)
        {
            return string.Format("{0}_{1}{2}", levelNameBegin, levelNum, kBestNameTime);
        }

        public static string GetKeyBestPointsRecord(int levelNum, string levelNameBegin)
        {
            return string.Format("{0}_{1}{2}", levelNameBegin, levelNum, kBestNamePoints);
        }

        public static string GetKeyBestStarsRecord(int levelNum, string levelNameBegin)
        {
            return string.Format("{0}_{1}{2}", levelNameBegin, levelNum, kBestNameStars);
        }
    }
}
