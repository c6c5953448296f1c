/*
 * Loads, holds and saves the list of user profiles, plus one shared settings table. Construction
 * reads profiles.dat as an array of names. It then reads each profile file from a folder named
 * after that name's hash, and finally reads settings.dat into the static storage. Unreadable files
 * are replaced with fresh profiles or left empty, and a localized message is recorded;
 * ShowErrorWindow later shows these messages one at a time. Save rewrites all three kinds of file.
 * Most changes to profiles call Save themselves.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Game.Classes
{
	public class UserProfileManager // список всех профилей
    {
        const string profileFile = "profile.dat";
        const string profilesFile = "profiles.dat";
        const string settingsFile = "settings.dat";
        
        public static UserProfileManager instance;
        
        public bool CreatedDefaultProfile = false; // созданные с нуля профайлы при старте игры

        public UserProfile[] profiles= new UserProfile[0];

        List<string> ProfilesError = new List<string>();
        
        public UserProfileManager()
        {
            // Set before loading, which is what GetInstance relies on when it discards the object
            // it constructs.
            instance = this;

            string profilesPath = GetSaveDirectory() + profilesFile;

            bool serializeSuccess = Utils.BinarySerializer.CheckDeserialize(profilesPath);

            // The file is tested for readability first, so a corrupt list never reaches
            // Deserialize.
            if (File.Exists(profilesPath) && serializeSuccess)
            {
                string[] UserNames = Utils.BinarySerializer.Deserialize(profilesPath) as string[];
				
				if (UserNames != null)
				{
					profiles = new UserProfile[UserNames.Length];
					
					for (int i = 0; i < UserNames.Length; i++)
					{
						string path = GetProfileDirectory(UserNames[i]);

						if (Utils.BinarySerializer.CheckDeserialize(path))
						{
							profiles[i] = Utils.BinarySerializer.Deserialize(path) as UserProfile;
						}
						else
						{
							// A profile file that cannot be read is replaced by an empty profile
							// with the same name, and a per-name error is queued.
							profiles[i] = new UserProfile(UserNames[i]);

							ProfilesError.Add(string.Format(TR._("ui.profile.crash"), UserNames[i]));
						}
					}
				}
				else
				{
                    // If the list file reads back as something other than a string array, the
                    // whole save directory, settings included, is deleted.
                    Clear();
                    ProfilesError.Add(TR._("ui.profiles.crash"));
				}

            }
            else if (File.Exists(profilesPath) && !serializeSuccess)
			{
				// A list file that exists but cannot be read leaves profiles empty and only
				// records the error.
				ProfilesError.Add(TR._("ui.profiles.crash"));
			}

            string settingsPath = GetSaveDirectory() + settingsFile;
            if (File.Exists(settingsPath) && Utils.BinarySerializer.CheckDeserialize(settingsPath))
            {
                // Overwrites the static table shared by the static getters below.
                storage = Utils.BinarySerializer.Deserialize(settingsPath) as Hashtable;
            }
        }
      
        public static Hashtable storage = new Hashtable();        

        public static string GetSaveDirectory() 
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string prefix = "DalvetraEntertainment/DalvetraStargaze/{0}/{1}/";
            prefix = string.Format(prefix, "VikingBrothers3", "CE");
            // The prefix ends in a slash, so callers can append file names directly. The folder is
            // created on each call if it is missing.
            dir = System.IO.Path.Combine(dir, prefix);

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        static string GetProfileDirectory(string profileName)
        {
            // Creates the profile's hashed folder as a side effect and returns the path of its
            // profile.dat.
            string ProfilesPath = GetSaveDirectory() + GetHash(profileName);

            if (!Directory.Exists(ProfilesPath))
                Directory.CreateDirectory(ProfilesPath);

            return System.IO.Path.Combine(ProfilesPath, profileFile);
        }
		
		#region ErrorSystem

        public bool HasError()
        {
			// Only the newest message is checked; an empty string there counts as no error.
			return ProfilesError.Count > 0 && ProfilesError[ProfilesError.Count -1] != string.Empty;
        }

		public void ShowErrorWindow()
		{
			if (HasError())
			{
				string message = ProfilesError[ProfilesError.Count -1];
				ProfilesError.Remove(message);

				var w = Components.UiSavePanelWindow.instance;

				// Passing itself as the close callback shows the queued messages one after
				// another, newest first, until none remain.
				if (w != null)
					w.Show(ShowErrorWindow, message, true);
			}
		}

		#endregion    
		
        public int GetCurrentProfileIndex()
        {
            for (int i = 0; i < profiles.Length; i++)
            {
                if (profiles[i].selected)
                {
                    return i;
                }
            }

            // With no selected profile, or no profiles at all, this returns 0.
            return 0;
        }

        public void RemoveProfile(int idx)
        {
            if (profiles.Length > 0)
            {
                string path = GetProfileDirectory(profiles[idx].name);
                File.Delete(path);
                // Removing the file name leaves the folder path. The folder is deleted without
                // recursion, after its profile.dat is removed.
                Directory.Delete(path.Replace(profileFile, string.Empty));

                List<UserProfile> list = new List<UserProfile>(profiles);
                list.RemoveAt(idx);
                profiles = list.ToArray();

                Save();
            }
        }
		
        public void CreateProfile(string name)
        {
            UserProfile p = new UserProfile(name);
 
            Directory.CreateDirectory(p.GetDirectory());
            // Grows the array by one. SelectProfile then clears the selected flag on every other
            // profile.
            Array.Resize(ref profiles, profiles.Length + 1);
            profiles[profiles.Length - 1] = p;
            SelectProfile(p);
			
			Save();
        }

        public void Save()
        {
			string[] UserNames = new string[profiles.Length];

			for (int i = 0; i < UserNames.Length; i++)
			{
				UserNames[i] = profiles[i].name;	
			}

            // Names are written in array order, and the constructor and Reload rebuild profiles in
            // that same order.
            Utils.BinarySerializer.Serialize(GetSaveDirectory() + profilesFile, UserNames);

            for (int i = 0; i < profiles.Length; i++)
            {
                string profilePath = GetProfileDirectory(profiles[i].name);
                Utils.BinarySerializer.Serialize(profilePath, profiles[i]);                
            }

            Utils.BinarySerializer.Serialize(GetSaveDirectory() + settingsFile, storage);
        }


        public UserProfile GetCurrentProfile(bool forceCreate = true)
        {
            for (int i = 0; i < profiles.Length; i++)
            {
                if (profiles[i].selected)
                {
                    return profiles[i];
                }
            }

            // Falls back to the first profile when none is selected. With no profiles and
            // forceCreate set, a profile with the translated default name is created, saved,
            // selected and flagged.
            if (profiles.Length > 0)
            {
                return profiles[0];
            }
            else if (forceCreate)
            {   
                Debug.Log("Create test profile!");
                TranslationsDataBase.InitTranslations();
                CreateProfile(TranslationsDataBase.GetString("ui.messages.defaultname", true));
                CreatedDefaultProfile = true;
                return profiles[0];
            }

            return null;
        }

        public static string GetHash(string profileName)
        {
            int hash = profileName.GetHashCode();

            // Uses the absolute value of the string hash, so -123 and 123 both give the folder
            // name "123".
            return hash >= 0 ? hash.ToString() : (-hash).ToString();
		}

        public void Reload()
        {
            string profilesPath = GetSaveDirectory() + profilesFile;
            if (File.Exists(profilesPath) && Utils.BinarySerializer.CheckDeserialize(profilesPath))
            {
                // Unlike the constructor, this records no errors, turns a non-array list into an
                // empty one and leaves settings as they are.
                string[] UserNames = Utils.BinarySerializer.Deserialize(profilesPath) as string[] ?? new string[0];
               
                profiles = new UserProfile[UserNames.Length];
                
                for (int i = 0; i < UserNames.Length; i++)
                {
                    string path = GetProfileDirectory(UserNames[i]);
                    profiles[i] = Utils.BinarySerializer.CheckDeserialize(path) ? Utils.BinarySerializer.Deserialize(path) as UserProfile : new UserProfile(UserNames[i]);
                }
            }
        }

		public bool ExistsCheck(string name)
		{
			char[] symsCyrillic = {'а', 'с', 'о', 'р', 'х', 'е', 'т', 'у', 'к'};
			char[] symsLatin = 	   {'a', 'c', 'o', 'p', 'x', 'e', 't', 'y', 'k'};


            for (int i = 0; i < profiles.Length; i++)
            {
				string current   = profiles[i].name.ToLower();
				string newPlayer = name.ToLower();
				
				for (int j = 0; j < symsCyrillic.Length; j++)
                {
					// Both names are lowercased, then each Cyrillic letter is swapped for the
					// Latin letter at the same index, so names written with look-alike letters
					// count as the same name.
					current = current.Replace(symsCyrillic[j], symsLatin[j]);
					newPlayer = newPlayer.Replace(symsCyrillic[j], symsLatin[j]);
				}
				
				if (current == newPlayer)
				{
					return true;
				}
            }

			return false;
		}

		public UserProfile GetProfile(string name)
		{
			for (int i = 0; i < profiles.Length; i++)
			{
				// Unlike ExistsCheck, this ignores case only.
				if (profiles[i].name.ToLower() == name.ToLower())
				{
					return profiles[i];
				}
			}
			
			return null;
		}

        public void SelectProfile(UserProfile profile)
        {
            for (int i = 0; i < profiles.Length; i++)
            {
                // Compares references, so the given profile must be the same object held in the
                // array.
                if (profiles[i] == profile)
                {
                    profile.selected = true;
                }
                else
                {
                    profiles[i].selected = false;
                }
            }
        }

        public void Clear()
        {
            // Deletes the whole save folder recursively, settings.dat included. The static storage
            // stays in memory until the next Save writes it back.
            Directory.Delete(GetSaveDirectory(), true);
            profiles = new UserProfile[0];
        }

        public static UserProfileManager GetInstance()
        {
            if (instance == null)
            {
                // The constructor sets instance itself, so the new object does not need to be kept
                // here.
                new UserProfileManager();
            }

            return instance;
        }

        #region static storage getters

        /// <summary>
        /// These getters read the shared settings table and return a default when a key is missing.
        /// Only GetStorageBool lets the caller choose that default.
        /// </summary>
        public static float GetStorageFloat(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (float)storage[key];				
            }
			
            return 0f;
        }

        public static int GetStorageInt(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }
			
            return 0;
        }

        public static bool GetStorageBool(string key, bool defaultVal = false)
        {
            if (storage.ContainsKey(key))
            {
                return (bool)storage[key];
            }
            
            return defaultVal;
        }

        public static string GetStorageString(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (string)storage[key];
            }
			
            return string.Empty;
        }
        #endregion		
	} 
}
