// Stand-in for the game world of ScriptHookVDotNet2: a small in-memory world of peds, the player
// and relationship groups. Only the members that src/ calls, and those that the host uses to put
// peds in the world, kill them and move the player.
using System.Collections.Generic;
using System.Linq;
using GTA.Native;

namespace GTA
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 other)
        {
            return (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }

    public enum Relationship
    {
        Hate
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();
        public static float WantedMultiplier { get; set; } = 1;
    }

    public sealed class Player
    {
        public Ped Character { get; } = World.CreatePed(new Vector3(), World.PlayerGroup);
        public int WantedLevel { get; set; }
        public bool IgnoredByPolice { get; set; }
    }

    public static class World
    {
        /// <summary>
        /// The game's own groups: the player's, and the one ambient peds are in.
        /// </summary>
        public static readonly int PlayerGroup = Function.Call<int>(Hash.GET_HASH_KEY, "PLAYER");
        public static readonly int AmbientGroup = Function.Call<int>(Hash.GET_HASH_KEY, "CIVMALE");

        public static readonly Dictionary<int, HashSet<int>> HatedGroups = new Dictionary<int, HashSet<int>> { { PlayerGroup, new HashSet<int>() }, { AmbientGroup, new HashSet<int>() } };

        internal static readonly List<Ped> peds = new List<Ped>();
        internal static int lastHandle;

        /// <summary>
        /// For the host: a ped, by default an ambient one.
        /// </summary>
        public static Ped CreatePed(Vector3 position, int group = 0)
        {
            Ped ped = new Ped { Position = position, RelationshipGroup = group == 0 ? AmbientGroup : group };
            peds.Add(ped);
            return ped;
        }

        /// <summary>
        /// Every ped in the world but the given one within the distance of it, dead ones included.
        /// </summary>
        public static Ped[] GetNearbyPeds(Ped ped, float radius)
        {
            return peds.Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToArray();
        }

        public static int AddRelationshipGroup(string name)
        {
            int group = Function.Call<int>(Hash.GET_HASH_KEY, name);
            HatedGroups[group] = new HashSet<int>();
            return group;
        }

        /// <summary>
        /// Removes a group, the game's own too, and the relationships set on it.
        /// </summary>
        public static void RemoveRelationshipGroup(int group)
        {
            if (!HatedGroups.Remove(group))
            {
                return;
            }
            foreach (HashSet<int> hated in HatedGroups.Values)
            {
                hated.Remove(group);
            }
        }

        public static void SetRelationshipBetweenGroups(Relationship relationship, int group, int other)
        {
            if (HatedGroups.ContainsKey(group) && HatedGroups.ContainsKey(other))
            {
                HatedGroups[group].Add(other);
            }
        }
    }

    public class Entity
    {
        public int Handle { get; } = ++World.lastHandle;
        public Vector3 Position { get; set; }
        public bool IsPersistent { get; set; }

        public bool Exists()
        {
            return World.peds.Contains(this);
        }

        public void MarkAsNoLongerNeeded()
        {
            IsPersistent = false;
        }

        public void Delete()
        {
            World.peds.Remove((Ped)this);
        }
    }

    public sealed class Ped : Entity
    {
        public bool IsDead { get; private set; }
        public int RelationshipGroup { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public Tasks Task { get; } = new Tasks();
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public readonly Dictionary<int, bool> CombatAttributes = new Dictionary<int, bool>();

        /// <summary>
        /// A blip also for a ped that has none; removing that one does nothing.
        /// </summary>
        public Blip CurrentBlip { get; private set; } = new Blip();

        public Blip AddBlip()
        {
            return CurrentBlip = new Blip { exists = true };
        }

        public void Kill()
        {
            IsDead = true;
        }
    }

    public sealed class Blip
    {
        internal bool exists;
        public float Scale { get; set; } = 1;
        public bool IsFriendly { get; set; }

        public bool Exists()
        {
            return exists;
        }

        public void Remove()
        {
            exists = false;
        }
    }

    public sealed class Tasks
    {
        public bool IsFighting { get; private set; }

        public void ClearAll()
        {
            IsFighting = false;
        }

        public void FightAgainstHatedTargets(float radius)
        {
            IsFighting = true;
        }
    }

    public enum WeaponHash : uint
    {
    }

    public sealed class WeaponCollection
    {
        /// <summary>
        /// The weapon last given, null while unarmed.
        /// </summary>
        public WeaponHash? Current { get; private set; }

        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            Current = weapon;
        }

        public void RemoveAll()
        {
            Current = null;
        }
    }
}
