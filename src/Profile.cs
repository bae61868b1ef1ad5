/*
 * Holds the player's save data as static state: per-level unlock flags and ranks, a ten-slot local
 * highscore table, and an online top-score list. It reads and writes this data through an XNA
 * storage container. SetStorageDevice starts the device selector, and its callback
 * FinalizeStorageDevice opens the container, loads the first saved profile found, reads the config
 * and can start online score syncing. UnlockLevel, LevelComplete and FillLevelData change level
 * data, then open the container, save and close it. A profile is stored as "<name>.esv", and the
 * top scores go to "ohs.bin".
 */
namespace ValviVan
{
    using System;
    using System.IO;
    using DalriNo;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    static class Profile
    {
        /// <summary>
        /// Null whenever no container is open; OpenContainer does nothing while this is set.
        /// </summary>
        public static StorageContainer storageContainer;
        public static string profileName;
        /// <summary>
        /// unlocked and rank always have the same length, one entry per level. Save writes a single
        /// count for both, and Load reads both back with it.
        /// </summary>
        public static bool[] unlocked;
        /// <summary>
        /// A rank above zero marks the level complete and adds that many stars.
        /// </summary>
        public static int[] rank;
        public static TopScoreListContainer topScores;
        /// <summary>
        /// SubmitScore keeps this table in descending score order by inserting a new entry and
        /// shifting the lower ones down.
        /// </summary>
        static HighscoreEntry[] highscores;

        public static bool Complete(int level)
        {
            return rank[level] > 0;
        }

        public static bool IsNew
        {
            // True for a profile made by New, before FillLevelData or Load gives it levels.
            get { return unlocked.Length <= 0; }
        }

        public static bool StoryComplete
        {
            // The story counts as finished once the last level has a positive rank.
            get { return rank.Length > 0 && Complete(rank.Length - 1); }
        }

        public static float CompletePercentage
        {
            get
            {
                int count = 0;

                for (int a = 0; a < rank.Length; ++a)
                    if (Complete(a))
                        ++count;

                // A profile with no levels yet is at 0, not 0 / 0.
                if (rank.Length == 0)
                    return 0;

                // For example, 3 of 4 levels complete gives 0.75.
                return ((float)count / (float)rank.Length);
            }
        }

        public static float StarCount
        {
            get
            {
                int count = 0;

                // Negative ranks add nothing to the star total.
                for (int a = 0; a < rank.Length; ++a)
                    count += Math.Max(0, rank[a]);

                return count;
            }
        }

        public static int LevelCount
        {
            get { return rank.Length; }
        }

        public static int LevelProgress
        {
            get
            {
                int count = 0;

                for (int a = 0; a < rank.Length; ++a)
                    if (Complete(a))
                        ++count;

                return count;
            }
        }

        public static int SubmitScore(TimeSpan time, int kills)
        {
            // The online list gets an entry only when the controlling player is signed in, and it
            // records the kill count as the score.
            if (Gamer.SignedInGamers[Global.controllingPlayer] != null)
            {
                TopScoreEntry entry = new TopScoreEntry(
                    Gamer.SignedInGamers[Global.controllingPlayer].Gamertag,
                    kills
                );

                topScores.addEntry(0, entry, Game1.syncManager);
            }

            // Finds the first slot with a strictly lower score, inserts there and shifts the lower
            // entries down, dropping the last one. With the default table and 950 kills, slot 3
            // (900) is the first lower one, so the new entry lands at index 3 and the 100-kill
            // entry falls off. Returns the slot, or -1 when no entry is beaten.
            for (int a = 0; a < highscores.Length; ++a)
                if (highscores[a].score < HighscoreEntry.Score(time, kills))
                {
                    // "AAA" is the starting name that the character methods then edit.
                    HighscoreEntry carried = new HighscoreEntry("AAA", time, kills);

                    for (int b = a; b < highscores.Length; ++b)
                    {
                        HighscoreEntry displaced = highscores[b];
                        highscores[b] = carried;
                        carried = displaced;
                    }

                    return a;
                }

            return -1;
        }

        public static void HighScoreDecCharacter(int highscore, int character)
        {
            // Moves the chosen character one letter forward, wraps past Z back to A, and writes
            // the name back.
            char[] chars = highscores[highscore].name.ToCharArray();
            ++chars[character];
            if (chars[character] > 'Z') chars[character] = 'A';
            HighScoreSetName(new string(chars), highscore);
        }

        public static void HighScoreIncCharacter(int highscore, int character)
        {
            // Moves the chosen character one letter back, wrapping below A to Z.
            char[] chars = highscores[highscore].name.ToCharArray();
            --chars[character];
            if (chars[character] < 'A') chars[character] = 'Z';
            HighScoreSetName(new string(chars), highscore);
        }

        public static void HighScoreSetName(string name, int highscore)
        {
            // Elements of a struct array are changed in place, so this alters the stored entry
            // itself.
            highscores[highscore].name = name;
        }

        public static int GetHighScore(int index)
        {
            return highscores[index].score;
        }

        public static int GetHighScoreCount()
        {
            return highscores.Length;
        }

        public static string GetHighScoreName(int index)
        {
            return highscores[index].name;
        }

        /// <summary>
        /// Returns at once if a container is already open or if no connected storage device is set.
        /// </summary>
        public static void OpenContainer()
        {
            //Don't open a new one if i've already got one open
            if (storageContainer != null || Global.storageDevice == null || (Global.storageDevice != null && !Global.storageDevice.IsConnected)) return;
            // Cleared first so that only a failure from this attempt leaves it set.
            Global.insufficientPrivileges = false;
            try {
                //Open a storage container
                if (Global.storageDevice.IsConnected)
                {
                    IAsyncResult result = null;

                    // Keeps retrying the open, calling CloseContainer after each
                    // InvalidOperationException, until the call succeeds.
                    while (true)
                        try
                        {
                            result = Global.storageDevice.BeginOpenContainer("Profiles", null, null);
                            break;
                        }
                        catch (InvalidOperationException e) { CloseContainer(); }

                    // Blocks until the asynchronous open completes.
                    result.AsyncWaitHandle.WaitOne();
                    StorageContainer container;

                    // The end call is made once: a device that throws there (removed while
                    // opening) gives no container, as a missing device does.
                    while (true)
                        try
                        {
                            container = Global.storageDevice.EndOpenContainer(result);
                            break;
                        }
                        catch (InvalidOperationException e) { container = null; break; }

                    // Releases the wait handle; the container, or null, is kept in
                    // storageContainer.
                    result.AsyncWaitHandle.Close();

                    storageContainer = container;
                }
                else
                    storageContainer = null;
            }
            catch (GamerPrivilegeException e)
            {
                // Flags the failure for callers, then busy-waits while the Guide is visible.
                Global.insufficientPrivileges = true;
                while (Guide.IsVisible) ;
            }
        }

        public static void CloseContainer()
        {
            //Close the storage container.
            if (storageContainer != null)
            {
                storageContainer.Dispose();
                storageContainer = null;
            }
        }

        public static void EndGamerPrivledgesMsg(IAsyncResult res)
        {
            // Runs as a message box callback. Choosing button index 1 shows the sign-in pane,
            // retried while the Guide is busy or refuses, and then tries to open the container
            // again.
            int? result = Guide.EndShowMessageBox(res);
            if (result.HasValue == true && result == 1)
            {
                while (Guide.IsVisible) ;
                while (true)
                {
                    try
                    {
                        // Shows one sign-in pane, without requiring an online profile.
                        Guide.ShowSignIn(1, false);
                    }
                    catch (GuideAlreadyVisibleException ex)
                    {
                        continue;
                    }
                    catch (InvalidOperationException ex)
                    {
                        continue;
                    }
                    break;
                }
                OpenContainer();
            }
        }

        public static void Load(string profileName, StorageContainer container)
        {
            // Without a container, the in-memory default profile is used and nothing is read.
            if (container == null)
            {
                New("Default");
                return;
            }
            using BinaryReader reader = new BinaryReader(container.OpenFile(profileName + ".esv", FileMode.Open));
            Profile.profileName = profileName;

            //Get the # of unlocked tutorials
            int rankCount = reader.ReadInt32();
            // The file starts with the level count, followed by one bool per level for unlocked
            // and then one int per level for rank, both sized by that count.
            unlocked = new bool[rankCount];

            //Get all the unlocked tutorials
            for (int a = 0; a < rankCount; ++a)
                unlocked[a] = reader.ReadBoolean();

            //Inform the profile that it has rankCount tutorials
            rank = new int[rankCount];

            //Get the ranks of those tutorials
            for (int a = 0; a < rankCount; ++a)
                rank[a] = reader.ReadInt32();

            //Get the highscores
            int highscoreCount = reader.ReadInt32();
            // The table always has ten slots; any slots past the stored count keep default values.
            highscores = new HighscoreEntry[10];

            // Each entry is a name, a time stored as a double of milliseconds and truncated back
            // to int, and a kill count.
            for (int a = 0; a < highscoreCount; ++a)
                highscores[a] = new HighscoreEntry(reader.ReadString(), new TimeSpan(0, 0, 0, 0, (int)reader.ReadDouble()), reader.ReadInt32());
            
            // The top-score list comes from ohs.bin when that file exists; otherwise a new list is
            // made with the same arguments New uses.
            if (container.FileExists("ohs.bin"))
            {
                using BinaryReader scoreReader = new BinaryReader(container.OpenFile("ohs.bin", FileMode.Open));
                topScores = new TopScoreListContainer(scoreReader);
                scoreReader.Close();
            }
            else
                topScores = new TopScoreListContainer(1, 100);

            //Close the file
            reader.Close();
        }

        public static void New(string profileName)
        {
            Profile.profileName = profileName;

            //Inform no tutorials are yet unlocked
            unlocked = new bool[0];

            //Inform no tutorials are complete
            rank = new int[0];

            //Inform no scores have been garnered
            topScores = new TopScoreListContainer(1, 100);

            // The default table is ordered highest first. Because the score is kills alone, the
            // times do not affect this order.
            highscores = new HighscoreEntry[]
            {
                new HighscoreEntry("TCB", TimeSpan.FromMinutes(30), 3000),
                new HighscoreEntry("IRE", TimeSpan.FromMinutes(25), 2000),
                new HighscoreEntry("MES", TimeSpan.FromMinutes(20), 1000),
                new HighscoreEntry("SAT", TimeSpan.FromMinutes(18), 900),
                new HighscoreEntry("CTG", TimeSpan.FromMinutes(16), 800),
                new HighscoreEntry("HEA", TimeSpan.FromMinutes(12), 750),
                new HighscoreEntry("ASM", TimeSpan.FromMinutes(6), 500),
                new HighscoreEntry("FTE", TimeSpan.FromMinutes(5), 300),
                new HighscoreEntry("EHS", TimeSpan.FromMinutes(4), 200),
                new HighscoreEntry("RE!", TimeSpan.FromMinutes(3), 100)
            };
        }

        public static void FillLevelData(int count)
        {
            //Inform the first level is unlocked
            unlocked = new bool[count];
            // Throws when count is zero, so count must be at least one. The new level data is
            // saved immediately.
            unlocked[0] = true;

            //Inform no level is complete
            rank = new int[count];

            OpenContainer();
            Save(storageContainer);
            CloseContainer();
        }

        public static void SetStorageDevice(PlayerIndex player)
        {
            // Resets to a default profile so there is data to use while the selector is open and
            // if no device ends up chosen.
            Profile.New("Default");
            // Waits for the Guide to close, then retries the selector while the Guide still
            // reports itself busy or refuses.
            while (Guide.IsVisible == true) { }
            while (true)
            {
                try
                {
                    StorageDevice.BeginShowSelector(player, FinalizeStorageDevice, null);
                    break;
                }
                catch (GuideAlreadyVisibleException e)
                {
                    continue;
                }
                catch (InvalidOperationException e)
                {
                    continue;
                }
            }
            // Set as soon as the selector has started, before the player has chosen a device.
            Global.storageDeviceSet = true;
        }

        public static void FinalizeStorageDevice(IAsyncResult result)
        {
            // Only a connected device leads to opening the container and loading from it.
            Global.storageDevice = StorageDevice.EndShowSelector(result);
            if (Global.storageDevice != null && Global.storageDevice.IsConnected)
            {
                OpenContainer();
                // Loads the first .esv profile found; the container is still open when this method
                // returns.
                if (GetProfiles(storageContainer).Length > 0)
                    Load(GetProfiles(storageContainer)[0], storageContainer);
                Config.Read();
            }

            // Online syncing starts only in full builds, for a player signed in to Live who is
            // allowed online sessions.
            if (!Global.IsTrial && Gamer.SignedInGamers[Global.controllingPlayer] != null && Gamer.SignedInGamers[Global.controllingPlayer].IsSignedInToLive && Gamer.SignedInGamers[Global.controllingPlayer].Privileges.AllowOnlineSessions)
                Game1.syncManager.start(Gamer.SignedInGamers[Global.controllingPlayer], topScores);

            // Marked as loaded whether or not a device was chosen.
            Global.configLoaded = true;
        }

        public static void EndNoStorageMessage(IAsyncResult res)
        {
            int? result = Guide.EndShowMessageBox(res);
            if (result.HasValue == true)
            {
                // Button index 1 reopens the device selector.
                if (result == 1)
                    SetStorageDevice(Global.controllingPlayer);
            }
        }

        public static string[] GetProfiles(StorageContainer container)
        {
            if (container == null) return new string[0];
            string[] names = container.GetFileNames("*.esv");

			for (int a = 0; a < names.Length; a++)
				names[a] = System.IO.Path.GetFileNameWithoutExtension(names[a]);

			return names;
        }

        public static void Save(StorageContainer container)
        {
            // Writes nothing when there is no container.
            if (container == null) return;
            using BinaryWriter writer1 = new BinaryWriter(storageContainer.OpenFile("ohs.bin", FileMode.Create));
            // The top scores are written through the open storageContainer, ahead of the profile
            // file.
            topScores.save(writer1);
            writer1.Close();
                            
            using BinaryWriter writer = new BinaryWriter(container.OpenFile(profileName + ".esv", FileMode.Create));
            //Write the amount of tutorials
            writer.Write(unlocked.Length);

            //Write which ones are unlocked
            foreach (bool which in unlocked)
                writer.Write(which);

            foreach (int howgood in rank)
                writer.Write(howgood);

            // The layout mirrors Load: level count, unlock flags, ranks, then the highscore count
            // and the entries.
            writer.Write(highscores.Length);
            
            foreach (HighscoreEntry c in highscores)
            {
                writer.Write(c.name);
                // Times are written as a double of milliseconds, which Load truncates back to an
                // int.
                writer.Write(c.time.TotalMilliseconds);
                writer.Write(c.kills);
            }

            //Close the file
            writer.Close();
        }

        public static void UnlockLevel(int level)
        {
            // Out-of-range levels are ignored, but the profile is still saved.
            if (level < unlocked.Length && level >= 0)
                unlocked[level] = true;

            OpenContainer();
            Save(storageContainer);
            CloseContainer();
        }

        public static void LevelComplete(int level, int grank)
        {
            // Keeps the best rank, so a later completion with a lower rank never lowers it.
            if (level < rank.Length && level >= 0)
                rank[level] = Math.Max(rank[level], grank);

            OpenContainer();
            Save(storageContainer);
            CloseContainer();
        }
    }

    struct HighscoreEntry
    {
        public TimeSpan time;
        public int kills;
        public string name;

        public HighscoreEntry(string name, TimeSpan time, int kills)
        {
            this.name = name;
            this.time = time;
            this.kills = kills;
        }

        public static int Score(TimeSpan time, int kills)
        {
            // The score depends on kills alone, so two entries with the same kill count tie
            // whatever their times.
            return kills;
        }

        public int score
        {
            get
            {
                return Score(time, kills);
            }
        }
    }
}
