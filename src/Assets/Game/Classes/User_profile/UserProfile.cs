/*
 * Holds one player's saved state: a name, a selection flag, and a Hashtable of values under string
 * keys. Keys can be scoped to the current game mode with MODE_PREFIX, so each mode keeps its own
 * world unlocks. Game-mode and world-unlock setters save straight away through UserProfileManager,
 * while counters change only in memory until the next save.
 */
using UnityEngine;
using System;
using System.Collections;
using Game.Classes;

namespace Game.Classes
{
	[System.Serializable]
	public class UserProfile
	{
		public bool selected = false;
		public string name;
        public Hashtable storage = new Hashtable();
        
        public UserProfile(string name) 
        {
            this.name = name;
        }

        #region Prefix function

        public string MODE_PREFIX(string key)
        {
            // If the mode's integer value is 2, key "world_unlocked_3" becomes
            // "GAMEMODE_2world_unlocked_3".
            return "GAMEMODE_" + (int)GetGameMode() + key;
        }
        #endregion

        #region Game mode data
        public eGameMode GetGameMode()
        {
            // A missing key reads as 0. Whenever the stored or default value equals NONE,
            // CHALLENGE is used instead.
            eGameMode mode = (eGameMode)GetStorageInt("gamemode");
            if (mode == eGameMode.NONE)
                mode = eGameMode.CHALLENGE;

            return mode;
        }

        public void SetGameMode(eGameMode mode)
        {
            storage["gamemode"] = (int)mode;
            UserProfileManager.GetInstance().Save();
        }

        public bool IsWorldUnlocked(int i)
        {
            // Worlds below 1 count as unlocked without any stored key.
            if (i < 1)
                return true;

            return storage.ContainsKey(MODE_PREFIX("world_unlocked_" + i));
        }      

        public void UnlockWorld(int i)
        {
            storage[MODE_PREFIX("world_unlocked_" + i)] = true;
            UserProfileManager.GetInstance().Save();
        }
        #endregion

        public string GetDirectory()
        {
            // Uses the same hashed folder name as UserProfileManager's per-profile directory.
            return UserProfileManager.GetSaveDirectory() + UserProfileManager.GetHash(name) + "/";
        }

        #region storage getters
         
        /// <summary>
        /// Each getter unboxes with a direct cast, so the stored value must have exactly that type;
        /// for example, a boxed int read as float throws InvalidCastException.
        /// </summary>
        public float GetStorageFloat(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (float)storage[key];
            }

            return 0f;
        }

        public int GetStorageInt(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }

            return 0;
        }

        public bool GetStorageBool(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (bool)storage[key];
            }

            return false;
        }

        public string GetStorageString(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (string)storage[key];
            }

            return string.Empty;
        }

        public T GetStorageObject<T>(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (T)storage[key];
            }

            return default(T);
        }

        #endregion

        public int GetCounter(string ev)
        {
            int count = 0;

            if (storage.ContainsKey(ev))
            {
                count = (int)storage[ev];
            }
            
            return count;
        }

        public void IncreaseCounter(string ev, int count)
        {
            int currentValue = 0;
            
            if (storage.ContainsKey(ev))
            {
                currentValue = (int)storage[ev];
            }
            
            // A missing counter starts at 0. This is not saved until Save runs.
            storage[ev] = currentValue + count;
        }
    }
}
