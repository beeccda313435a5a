/*
 * Drives the Settings and Main scripts the way the script host would, through Press and Tick, then
 * checks the world, the sound table and the captured console text. World, player, sounds and
 * settings sit in static state that every test shares. So the constructor, which xUnit runs before
 * each test, deletes every other ped, returns the player to the origin, clears the weapon list and
 * redirects the console before it builds fresh scripts. Tests in one class run one at a time,
 * which this shared state relies on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using Xunit;

namespace PedestrianRiot.Tests
{
    public class RiotTests
    {
        Script[] scripts;
        StringWriter console = new StringWriter();
        Ped player = Game.Player.Character;

        public RiotTests()
        {
            // As the script host: the game folder, a street with the player alone, then both scripts.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Console.SetOut(console);
            // Dead peds are returned too, so every ped but the player is removed, and Exists turns
            // false for each of them.
            foreach (Ped ped in World.GetNearbyPeds(player, float.MaxValue))
            {
                ped.Delete();
            }
            player.Position = new Vector3();
            // Cleared before a new Settings is built, so weapon names from an earlier test don't
            // stay in the static list.
            Settings.availableWeapons.Clear();
            scripts = new Script[] { new Settings(), new Main() };
        }

        void Press(Keys key)
        {
            Array.ForEach(scripts, script => script.RaiseKeyDown(key));
        }

        void Tick()
        {
            Array.ForEach(scripts, script => script.RaiseTick());
        }

        /// <summary>
        /// The chance is set before the tick so that it applies to that tick's recruiting: per the
        /// assertions below, 100 makes friends in the player's group and 0 makes foes.
        /// </summary>
        Ped Recruit(float x, float y, int friendlyChance)
        {
            Ped ped = World.CreatePed(new Vector3(x, y, 0));
            Settings.friendlyChance = friendlyChance;
            Tick();
            return ped;
        }

        [Fact]
        public void SettingsReadsTheIniAndTheWeaponList()
        {
            // A fresh random folder with a scripts subfolder becomes the game folder, so the
            // relative scripts/ paths reach only the files written here.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "scripts")).Parent.FullName);
            File.WriteAllText("scripts/PedestrianRiot.ini", "[Keys]\nToggleKey = K\n[Settings]\nFriendChance = 10\nPlayAlarmSound = false\n");
            File.WriteAllText("scripts/PedestrianRiotWeaponsConfig.cfg", "WEAPON_BAT\nWEAPON_KNIFE\n");
            Settings.availableWeapons.Clear();

            new Settings();

            Assert.Equal(Keys.K, Settings.toggleKey);
            Assert.Equal(10, Settings.friendlyChance);
            Assert.False(Settings.playAlarmSound);
            Assert.Equal(new[] { "WEAPON_BAT", "WEAPON_KNIFE" }, Settings.availableWeapons);
        }

        [Fact]
        public void ToggleKeyStartsTheRiot()
        {
            Press(Keys.J);

            Assert.Contains("ALARMS_KLAXON_03_FAR", Function.PlayingSounds.Values);
            Assert.Equal(0, Game.WantedMultiplier);
            Assert.True(Game.Player.IgnoredByPolice);
            Assert.Contains("Pedestrian Riot enabled.", console.ToString());
        }

        [Fact]
        public void TickRecruitsArmedFriendsAndFoes()
        {
            Press(Keys.J);
            // Set before the ticks, so the last assertion shows that the ticks bring it back to 0.
            Game.Player.WantedLevel = 3;
            Ped friend = Recruit(10, 0, 100);
            // The first Recruit ticks with chance 100 before this ped exists, so only the friend
            // joins then. The rival's tick runs with chance 0 and takes both this ped and the
            // rival as foes, each in a group of its own.
            Ped foe = World.CreatePed(new Vector3(0, 20, 0));
            Ped rival = Recruit(0, -30, 0);

            foreach (Ped ped in new[] { friend, foe, rival })
            {
                Assert.True(ped.IsPersistent && ped.Task.IsFighting && ped.AlwaysKeepTask);
                Assert.True(ped.CombatAttributes[46]);
                Assert.Contains(Settings.availableWeapons, name => (int)ped.Weapons.Current == Function.Call<int>(Hash.GET_HASH_KEY, name));
            }
            Assert.Equal(player.RelationshipGroup, friend.RelationshipGroup);
            Assert.True(friend.CurrentBlip.Exists() && friend.CurrentBlip.IsFriendly && friend.CurrentBlip.Scale == 0.7f);
            Assert.NotEqual(foe.RelationshipGroup, rival.RelationshipGroup);
            foreach (var (one, other) in new[] { (foe.RelationshipGroup, rival.RelationshipGroup), (foe.RelationshipGroup, player.RelationshipGroup), (rival.RelationshipGroup, player.RelationshipGroup) })
            {
                Assert.Contains(other, World.HatedGroups[one]);
                Assert.Contains(one, World.HatedGroups[other]);
            }
            Assert.Equal(0, Game.Player.WantedLevel);
        }

        [Fact]
        public void ToggleKeyAgainStopsTheRiotAndLetsThePedsGo()
        {
            Press(Keys.J);
            // Sound IDs only grow, so the highest playing ID is the alarm the toggle just started.
            int alarm = Function.PlayingSounds.Keys.Max();
            Ped friend = Recruit(10, 0, 100);
            Ped foe = Recruit(0, 20, 0);

            Press(Keys.J);

            Assert.False(Function.PlayingSounds.ContainsKey(alarm));
            Assert.Equal(1, Game.WantedMultiplier);
            Assert.False(Game.Player.IgnoredByPolice);
            Assert.Contains("Pedestrian Riot disabled.", console.ToString());
            Assert.False(World.HatedGroups.ContainsKey(foe.RelationshipGroup));
            foreach (Ped ped in new[] { friend, foe })
            {
                Assert.Null(ped.Weapons.Current);
                Assert.False(ped.CurrentBlip.Exists() || ped.Task.IsFighting || ped.IsPersistent);
            }
        }

        [Fact]
        public void OtherKeysDoNothing()
        {
            Press(Keys.K);

            // With the riot off, a tick leaves the ped alone, and nothing writes a subtitle or a
            // sound line.
            Assert.False(Recruit(10, 0, 0).IsPersistent);
            Assert.Equal("", console.ToString());
        }

        [Fact]
        public void OnlyLivingNearbyStrangersAreRecruitedOnce()
        {
            Press(Keys.J);
            Ped dead = World.CreatePed(new Vector3(10, 0, 0));
            dead.Kill();
            Ped far = World.CreatePed(new Vector3(120, 0, 0));
            Ped inPlayerGroup = World.CreatePed(new Vector3(0, 10, 0));
            inPlayerGroup.RelationshipGroup = player.RelationshipGroup;
            // The dead ped, the one 120 away and the one already in the player's group are passed
            // over, and the second tick leaves the foe's group unchanged.
            Ped foe = Recruit(0, 20, 0);
            int group = foe.RelationshipGroup;

            Tick();

            Assert.False(dead.Task.IsFighting || far.Task.IsFighting || inPlayerGroup.Task.IsFighting);
            Assert.Equal(group, foe.RelationshipGroup);
        }

        [Fact]
        public void DeadRiotPedsAreLetGoAndFarOnesDeleted()
        {
            Press(Keys.J);
            Ped[] friends = { Recruit(0, 5, 100), Recruit(-60, 5, 100) };
            Ped dying = World.CreatePed(new Vector3(0, 10, 0));
            Ped left = World.CreatePed(new Vector3(-60, 0, 0));
            // This tick, with the player at the origin and chance 0, also takes dying (10 away)
            // and left (60 away) as foes.
            Ped near = Recruit(0, -60, 0);
            int[] groups = { dying.RelationshipGroup, left.RelationshipGroup };

            dying.Kill();
            friends[0].Kill();
            // From (100, 0, 0), left is 160 away and is deleted, while near is about 116.6 away
            // and stays persistent. The dead ped is let go but kept, and both their groups leave
            // HatedGroups.
            player.Position = new Vector3(100, 0, 0);
            Tick();

            Assert.True(dying.Exists() && !dying.IsPersistent);
            Assert.False(left.Exists());
            Assert.True(near.Exists() && near.IsPersistent);
            Assert.DoesNotContain(groups, World.HatedGroups.ContainsKey);
            Assert.True(World.HatedGroups.ContainsKey(player.RelationshipGroup));
        }

        [Fact]
        public void FriendChanceIsThePercentageOfFriends()
        {
            Press(Keys.J);
            Settings.friendlyChance = 50;
            Ped[] peds = Enumerable.Range(1, 40).Select(x => World.CreatePed(new Vector3(x, 0, 0))).ToArray();

            Tick();

            // The expected count is 20 of 40, and the wide 5 to 35 range keeps the random draw
            // from failing the test except rarely.
            Assert.InRange(peds.Count(ped => ped.RelationshipGroup == player.RelationshipGroup), 5, 35);
        }

        [Fact]
        public void NoAlarmWhenPlayAlarmSoundIsOff()
        {
            // Set after the constructor, overriding whatever Settings loaded; neither press may
            // print a sound line.
            Settings.playAlarmSound = false;

            Press(Keys.J);
            Press(Keys.J);

            Assert.DoesNotContain("Sound", console.ToString());
        }
    }
}
