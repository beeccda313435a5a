// The start: does the script host's part over the stand-in game in stubs/. It creates the mod's
// scripts, then reads commands, one a line, and passes them on as peds, keys and ticks.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;

namespace PedestrianRiot.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The game folder holds scripts/, and the build lays one beside this program.
            Directory.SetCurrentDirectory(args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory);
            // Built only after the current directory is set, so relative paths they open land in
            // the game folder; array order is the order in which every key and tick reaches them.
            Script[] scripts = { new Settings(), new PedestrianRiot.Main() };
            // Reading Game.Player first creates the player's ped in the player group;
            // GetNearbyPeds leaves it out, so no command can name it by handle.
            Ped player = Game.Player.Character;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting on single spaces means doubled spaces give empty words that fail
                // parsing; an empty line falls to the default case.
                string[] words = line.Split(' ');
                // Taken afresh for each line; with an unbounded radius it holds every ped but the
                // player, dead ones included.
                Ped[] peds = World.GetNearbyPeds(player, float.MaxValue);
                switch (words[0])
                {
                    case "ped":
                        // The handle is printed so that later kill lines can name the ped. For
                        // example, it is 2 if only the player's ped exists so far.
                        Console.WriteLine(World.CreatePed(Position(words)).Handle);
                        break;
                    case "kill":
                        // An unknown handle makes First throw, and nothing here catches it.
                        peds.First(ped => ped.Handle == int.Parse(words[1])).Kill();
                        break;
                    case "move":
                        player.Position = Position(words);
                        break;
                    case "wanted":
                        Game.Player.WantedLevel = int.Parse(words[1]);
                        break;
                    case "key":
                        Keys key = (Keys)Enum.Parse(typeof(Keys), words[1], true);
                        Array.ForEach(scripts, script => script.RaiseKeyDown(key));
                        break;
                    case "tick":
                        Array.ForEach(scripts, script => script.RaiseTick());
                        break;
                    case "show":
                        Show(player, peds);
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line);
                        break;
                }
            }
        }

        /// <summary>
        /// Words 1 to 3 are x, y and z, read with the current culture's number format.
        /// </summary>
        static Vector3 Position(string[] words)
        {
            return new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
        }

        static void Show(Ped player, Ped[] peds)
        {
            Console.WriteLine("Player at {0}, wanted level {1}, wanted multiplier {2}, ignored by police {3}", player.Position, Game.Player.WantedLevel, Game.WantedMultiplier, Game.Player.IgnoredByPolice);
            foreach (Ped ped in peds)
            {
                // Every ped has a blip object even if none was added, so Exists is false then
                // while scale and friendly still print; an unarmed ped's weapon prints empty.
                Console.WriteLine("Ped {0}: distance {1}, dead {2}, persistent {3}, group {4}, fighting {5}, keeps task {6}, combat attributes {7}, weapon {8}, blip {9} scale {10} friendly {11}",
                    ped.Handle, player.Position.DistanceTo(ped.Position), ped.IsDead, ped.IsPersistent, ped.RelationshipGroup, ped.Task.IsFighting, ped.AlwaysKeepTask, string.Join(" ", ped.CombatAttributes), ped.Weapons.Current, ped.CurrentBlip.Exists(), ped.CurrentBlip.Scale, ped.CurrentBlip.IsFriendly);
            }
            foreach (var group in World.HatedGroups)
            {
                Console.WriteLine("Group {0} hates [{1}]", group.Key, string.Join(" ", group.Value));
            }
            // Only sounds that were started and not yet stopped are listed, keyed by sound ID.
            foreach (var sound in Function.PlayingSounds)
            {
                Console.WriteLine("Sound {0} plays {1}", sound.Key, sound.Value);
            }
        }
    }
}
