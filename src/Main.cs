using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using GTA;
using GTA.Native;


namespace PedestrianRiot
{
    public class Main : Script
    {
        /// <summary>
        /// One shared generator for friend rolls, weapon picks and group names, so values differ
        /// between calls in the same tick.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Every hostile relationship group made during this riot, so StopRiot can remove them all
        /// at once.
        /// </summary>
        List<int> riotRelationships = new List<int>();
        List<Ped> riotPeds = new List<Ped>();
        bool isRiot;
        int alarmSoundID;

        /// <summary>
        /// Registers the tick and hotkey handlers. The riot only does work on ticks after the
        /// hotkey has set isRiot.
        /// </summary>
        public Main()
        {
            // Precache alarm sound before use.
            Function.Call(Hash.REQUEST_SCRIPT_AUDIO_BANK, "ALARM_KLAXON_03", 0);

            Tick += new EventHandler(OnTick);
            KeyDown += new KeyEventHandler(OnKeyDown);

        }

        void OnTick(object sender, EventArgs e)
        {
            if (isRiot)
            {
                // Get nearby peds 100 units around player
                var nearbyPeds = World.GetNearbyPeds(Game.Player.Character, 100);

                for (int i = 0; i < nearbyPeds.Length; i++)
                {
                    // If nearby ped isn't actually in the list of riot peds, then...
                    if (!IsPedInList(nearbyPeds[i], riotPeds)) 
                    {
                        // If the ped is currently not dead (doesn't work for script spawned) and the ped is a valid one for riot use, then...
                        if (!nearbyPeds[i].IsDead && CanWeUse(nearbyPeds[i]) && nearbyPeds[i].RelationshipGroup != Game.Player.Character.RelationshipGroup)
                        {
                            // Stays persistent until MarkAsNoLongerNeeded or Delete runs in the
                            // cleanup loop or in StopRiot.
                            nearbyPeds[i].IsPersistent = true;
                            // Make ped violent (they get angry and try to kill you)
                            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, nearbyPeds[i], 46, true);
                            // Give ped random weapon
                            GivePedRandomAvailableConfigWeapon(nearbyPeds[i]);
                            // Clears current tasks first so the fight task starts right away, and
                            // AlwaysKeepTask keeps the ped on it.
                            nearbyPeds[i].Task.ClearAll();
                            nearbyPeds[i].Task.FightAgainstHatedTargets(5000);
                            nearbyPeds[i].AlwaysKeepTask = true;

                            // Roll a percentage from 1 to 100 against the friendly chance from settings
                            int randNum = rand.Next(1, 100 + 1);
                            // If random number is in the acceptable threshold, then...
                            if (randNum <= Settings.friendlyChance)
                            {
                                // Make ped friendly
                                nearbyPeds[i].RelationshipGroup = Game.Player.Character.RelationshipGroup;
                                // Add blip
                                nearbyPeds[i].AddBlip();
                                nearbyPeds[i].CurrentBlip.Scale = 0.7f;
                                nearbyPeds[i].CurrentBlip.IsFriendly = true;
                            }
                            else
                            {
                                // Give ped new relationship
                                GiveRiotRelationship(nearbyPeds[i]);
                            }
                            // Recorded so the same ped is not recruited again on later ticks, and
                            // so cleanup can reach it.
                            riotPeds.Add(nearbyPeds[i]);
                        }
                    }
                }

                // Check if the list of riot peds has a ped that is either dead or whose distance to the player is == or > 150. 
                // This solves the issue with script spawned or Stingray spawned enemies never being dead, while also fixing issue of deleting entities when player is still within riot radius.
                for (int i = 0; i < riotPeds.Count; i ++)
                {
                    // The 150 limit is above the 100 recruit radius, so peds are dropped only well
                    // outside the area where they are picked up.
                    if (riotPeds[i].IsDead)
                    {
                        riotPeds[i].CurrentBlip.Remove();
                        riotPeds[i].MarkAsNoLongerNeeded();
                        // Remove the relationship group from game so it doesn't stay
                        if (riotPeds[i].RelationshipGroup != Game.Player.Character.RelationshipGroup)
                            World.RemoveRelationshipGroup(riotPeds[i].RelationshipGroup);
                        riotPeds.RemoveAt(i);
                        i--;
                    }
                    else if (Game.Player.Character.Position.DistanceTo(riotPeds[i].Position) >= 150)
                    {
                        // Remove relationship group from game so it doesn't stay
                        if (riotPeds[i].RelationshipGroup != Game.Player.Character.RelationshipGroup)
                            World.RemoveRelationshipGroup(riotPeds[i].RelationshipGroup);
                        riotPeds[i].CurrentBlip.Remove();
                        riotPeds[i].Delete();
                        riotPeds.RemoveAt(i);
                        i--;
                    }
                }

                // For ambient reasons, set the player's wanted level to 0 so when they attack the player they don't get a wanted level (just in case)
                Game.Player.WantedLevel = 0;
            }
            
        }

        void StartRiot()
        {
            // alarmSoundID is only assigned here. StopRiot uses it only under the same setting.
            if (Settings.playAlarmSound)
            {
                // Get new alarm ID and store to use when stopping alarm
                alarmSoundID = Function.Call<int>(Hash.GET_SOUND_ID);
                // Play riot alarm sound
                Function.Call(Hash.PLAY_SOUND_FROM_ENTITY, alarmSoundID, "ALARMS_KLAXON_03_FAR", Game.Player.Character, 0, 0, 0);
            }
            
            // Set wanted multiplier so the player doesn't get attacked by police, this allows them to riot in safety
            Game.WantedMultiplier = 0;
            // Set the player to be ignored by the cops
            Game.Player.IgnoredByPolice = true;
            GTA.UI.ShowSubtitle("Pedestrian Riot enabled.", 2500);

            // Update riot state to be in riot
            isRiot = true;
        }

        void StopRiot()
        {
            if (Settings.playAlarmSound)
            {
                // Stop the current playing alarm sound, using the supplied ID stored by a variable so we don't blow up everyone's eardrums
                Function.Call(Hash.STOP_SOUND, alarmSoundID);
                // Release the ID, as StartRiot gets a new one each time
                Function.Call(Hash.RELEASE_SOUND_ID, alarmSoundID);
            }

            // Reset wanted level/police behavior
            Game.WantedMultiplier = 1;
            Game.Player.IgnoredByPolice = false;
            GTA.UI.ShowSubtitle("Pedestrian Riot disabled.", 2500);

            // Loop through riot relationships and remove them, allowing peds back into players relationship group or the game's default
            foreach (int i in riotRelationships)
            {
                World.RemoveRelationshipGroup(i);
            }

            // Loop through riot peds, remove weapons and blips, stop current task, and "release control" of ped (no more AlwaysKeepTask)
            foreach (Ped p in riotPeds)
            {
                p.Weapons.RemoveAll();
                p.CurrentBlip.Remove();
                p.Task.ClearAll();

                // Frees up script to write and use new natives if necessary, so in this case, we no longer need the natives from this script, so free it up if possible
                p.MarkAsNoLongerNeeded();
            }

            // Clear lists, so practically all references can be freed up
            riotPeds.Clear();
            riotRelationships.Clear();

            // Update riot state to be not in riot
            isRiot = false;
        }

        // Helpers
        WeaponHash GetRandomWeaponHash()
        {
            Array values = Enum.GetValues(typeof(WeaponHash));
            return (WeaponHash)values.GetValue(rand.Next(0, values.Length));
        }

        /// <summary>
        /// Picks one line of the weapon config by index and hashes it as a weapon name. An empty
        /// list makes Next(0, 0) return 0, and indexing an empty list throws.
        /// </summary>
        void GivePedRandomAvailableConfigWeapon(Ped ped)
        {
            ped.Weapons.Give((WeaponHash)Function.Call<int>(Hash.GET_HASH_KEY, Settings.availableWeapons[rand.Next(0, Settings.availableWeapons.Count)]), 100, true, true);
        }

        bool CanWeUse(Entity entity)
        {
            if (entity != null && entity.Exists())
                return true;

            return false;
        }

        /// <summary>
        /// Compares by Handle because different Ped objects can wrap the same game entity.
        /// </summary>
        bool IsPedInList(Ped ped, List<Ped> list)
        {
            foreach (Ped current in list)
            {
                if (current.Handle == ped.Handle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each hostile ped gets its own group, so hostile peds hate each other as well as the
        /// player.
        /// </summary>
        void GiveRiotRelationship(Ped ped)
        {
            // Create random name for relationship group
            int relationshipIndex = World.AddRelationshipGroup(RandomString());
            ped.RelationshipGroup = relationshipIndex;
            riotRelationships.Add(relationshipIndex);

            // Loop through existing riot relationships, then create hate relationships with player group and new one
            foreach (int i in riotRelationships)
            {
                World.SetRelationshipBetweenGroups(Relationship.Hate, relationshipIndex, i);
                World.SetRelationshipBetweenGroups(Relationship.Hate, i, relationshipIndex);
            }

            // The hate is set in both directions, so the player's group and the rioter attack each
            // other.
            World.SetRelationshipBetweenGroups(Relationship.Hate, Game.Player.Character.RelationshipGroup, relationshipIndex);
            World.SetRelationshipBetweenGroups(Relationship.Hate, relationshipIndex, Game.Player.Character.RelationshipGroup);
        }

        /// <summary>
        /// Builds 5 uppercase letters. 26 * NextDouble() + 65 floors to 65..90, which is 'A' to
        /// 'Z'.
        /// </summary>
        string RandomString()
        {
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 1; i < 6; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * rand.NextDouble() + 65)));

                builder.Append(ch);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The same key toggles the riot, so each press flips between StartRiot and StopRiot.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Settings.toggleKey)
            {
                if (!isRiot)
                {
                    StartRiot();
                }
                else
                {
                    StopRiot();
                }
            }
        }
        
    }
}
