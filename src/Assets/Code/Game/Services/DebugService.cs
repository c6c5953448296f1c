/*
 * Debug console commands, registered through the WBCommand attribute, that change the game speed,
 * switch bot AI on or off, fill resources, raise a static path-ignoring flag and flip two per-mode
 * flags in the current user profile. Commands that take a parameter read it from args[1], so they
 * need at least two elements in the argument array and log an error otherwise.
 */
using uFrame.Kernel;
using uFrame.IOC;
using UniRx;
using UnityEngine;
using Game.Classes;
using Game.Components;

namespace Game.Services
{
    [uFrameService]
    public class DebugService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Raised by the cheat command; this class only ever sets it to true and never clears it.
        /// </summary>
        public static bool ignorepath;

        [WBCommand("setspeed", "Setting timescale\nUsage: setspeed [floatmultiplier]", false)]
        public static void SetSpeed(object[] args)
        {
            // Example: "setspeed 2.5" parses args[1] to 2.5 and sets Time.timeScale to 2.5, while
            // 0 freezes everything driven by scaled time. float.TryParse without a culture
            // argument uses the current culture, so the decimal separator it accepts depends on
            // the locale.
            if (args.Length > 1)
            {
                string sSpeed = args[1] as string;
                float nSpeed = 1;
                if (float.TryParse(sSpeed, out nSpeed))
                {
                    Time.timeScale = nSpeed;
                }else
                    WBConsole.LogError("Error to parse [multiplier]: " + args[1]);

            }else
                WBConsole.LogError("Usage: setspeed [multiplier]");
        }

        [WBCommand("ai", "Enable AI\nUsage: ai true|false", false)]
        public static void AI(object[] args)
        {
            if (args.Length > 1)
            {
                string sFlag = args[1] as string;
                bool bFlag = false;
                // bool.TryParse accepts "true" or "false" in any letter case; other input, such as
                // "1", is logged as a parse error and the bot state stays unchanged.
                if (bool.TryParse(sFlag, out bFlag))
                {
                    uFrameKernel.Container.Resolve<BotService>().Toggle(bFlag);
                }
                else
                    WBConsole.LogError("Error to parse [flag]: " + args[1]);

            }
            else
                WBConsole.LogError("Require argument [flag]");
        }

        [WBCommand("maxresources", "Setup max resources", false)]
        public static void MaxResources(object[] args)
        {            
            // Takes no arguments; any that are given are ignored.
            uFrameKernel.Container.Resolve<ResourceManager>().SetMax();
        }

        [WBCommand("cheat", "Setup max resources and ignorepath", false)]
        public static void Cheat(object[] args)
        {
            uFrameKernel.Container.Resolve<ResourceManager>().SetMax();
            ignorepath = true;
        }

        [WBCommand("bonuslevelactive", "Toggle active bonus map", false)]
        public static void BonusLevelActive(object[] args)
        {
            UserProfile profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (profile != null)
            {
                // Reads the flag under the mode-prefixed key, negates it and writes it back, so
                // each call toggles it. Save is then called so the change is kept with the
                // profile. Nothing happens without a current profile.
                bool bonusLevelActive = profile.GetStorageObject<bool>(profile.MODE_PREFIX("bonuslevelactive"));
                profile.storage[profile.MODE_PREFIX("bonuslevelactive")] = !bonusLevelActive;
                UserProfileManager.GetInstance().Save();
            }            
        }

        [WBCommand("openmap", "Toggle active all levels", false)]
        public static void OpenMap(object[] args)
        {
            UserProfile profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            if (profile != null)
            {
                // Same toggle as the bonus level command, applied to the "openmap" key of the
                // current mode.
                bool openMap = profile.GetStorageObject<bool>(profile.MODE_PREFIX("openmap"));
                profile.storage[profile.MODE_PREFIX("openmap")] = !openMap;
                UserProfileManager.GetInstance().Save();
            }
        }
    }
}
