/*
 * Reads the riot settings once, when the script is built: the toggle key, friendly chance and
 * alarm flag come from the INI file with defaults, and each weapon config line becomes a name that
 * Main reads from these statics.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GTA;
using System.Windows.Forms;

namespace PedestrianRiot
{
    public class Settings : Script
    {
        /// <summary>
        /// Main checks a 1 to 100 roll against this, so 45 makes about 45% of recruits friendly.
        /// </summary>
        public static int friendlyChance = 45;
        public static List<string> availableWeapons = new List<string>();

        public static Keys toggleKey;

        public static bool playAlarmSound;

        ScriptSettings iniFile;

        public Settings()
        {
            iniFile = ScriptSettings.Load("scripts\\PedestrianRiot.ini");

            // Keys
            toggleKey = iniFile.GetValue<Keys>("Keys", "ToggleKey", Keys.J);

            // Settings
            friendlyChance = iniFile.GetValue<int>("Settings", "FriendChance", 45);
            playAlarmSound = iniFile.GetValue<bool>("Settings", "PlayAlarmSound", true);

            // Load weapons from file to list for later use
            string[] weaponConfigFile = File.ReadAllLines("scripts/PedestrianRiotWeaponsConfig.cfg");
            for (int i = 0; i < weaponConfigFile.Length; i++)
            {
                // Lines are added as they stand; Main hashes one at random when arming a ped.
                availableWeapons.Add(weaponConfigFile[i]);
            }
        }
    }
}
