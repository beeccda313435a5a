// Stand-in for the native calls of ScriptHookVDotNet2: each hash that src/ calls does its work
// on the in-memory world; audio banks and sound IDs need no loading or release. Sounds are
// written to the console as they start and stop.
using System;
using System.Collections.Generic;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        REQUEST_SCRIPT_AUDIO_BANK,
        GET_SOUND_ID,
        PLAY_SOUND_FROM_ENTITY,
        STOP_SOUND,
        RELEASE_SOUND_ID,
        SET_PED_COMBAT_ATTRIBUTES,
        GET_HASH_KEY
    }

    public static class Function
    {
        public static readonly Dictionary<int, string> PlayingSounds = new Dictionary<int, string>();
        static int lastSoundId;

        public static void Call(Hash hash, params object[] arguments)
        {
            Call<object>(hash, arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            switch (hash)
            {
                case Hash.GET_SOUND_ID:
                    return (T)(object)++lastSoundId;
                case Hash.PLAY_SOUND_FROM_ENTITY:
                    PlayingSounds[(int)arguments[0]] = (string)arguments[1];
                    Console.WriteLine("Sound " + arguments[0] + " plays " + arguments[1]);
                    break;
                case Hash.STOP_SOUND:
                    PlayingSounds.Remove((int)arguments[0]);
                    Console.WriteLine("Sound " + arguments[0] + " stops");
                    break;
                case Hash.SET_PED_COMBAT_ATTRIBUTES:
                    ((Ped)arguments[0]).CombatAttributes[(int)arguments[1]] = (bool)arguments[2];
                    break;
                case Hash.GET_HASH_KEY:
                    return (T)(object)JenkinsHash((string)arguments[0]);
            }
            return default(T);
        }

        /// <summary>
        /// The Jenkins one-at-a-time hash of the lower-cased name, as the game hashes names.
        /// </summary>
        static int JenkinsHash(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return (int)hash;
        }
    }
}
