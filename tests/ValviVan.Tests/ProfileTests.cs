/*
 * Tests the saved profile: level progress, ranks, the local high score table with its three-letter
 * names, and the top scores list. SavedState moves the profile folder's files into memory and
 * empties the folder, and records the options a test might change. Its Dispose deletes what the
 * test wrote, rewrites the saved bytes and options, and reloads the profile through
 * SetStorageDevice. The first test saves with OpenContainer, Save and CloseContainer in that order
 * and reloads with SetStorageDevice; the second also ends with SetStorageDevice, so the stored
 * profile replaces its in-memory changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalriNo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace ValviVan.Tests
{
    /// <summary>
    /// Sets the saved files aside (the test starts with an empty save folder) and keeps the
    /// options a test changes; disposing puts both back and reloads the profile.
    /// </summary>
    sealed class SavedState : IDisposable
    {
        readonly string dir;
        readonly Dictionary<string, byte[]> files;
        /// <summary>
        /// Field initialisers capture these option values when the SavedState is built, before the
        /// test changes any of them.
        /// </summary>
        readonly float music = MusicManager.MusicVolume, sound = MusicManager.SoundVolume;
        readonly bool colorBlind = Config.colorBlind, healthBar = Global.gameProperties.showHealthBar, fullscreen = Global.fullscreen;
        readonly Rectangle titleSafe = Global.gameProperties.titleSafeArea;
        readonly int offset = Config.displayOffsetMs;

        public SavedState(GameFixture game)
        {
            dir = Path.Combine(game.SaveDir, "Profiles");
            Directory.CreateDirectory(dir);
            // Keeps each file's bytes keyed by its full path before deleting it, so Dispose can
            // rewrite each one where it was; subfolders are neither kept nor cleared.
            files = Directory.GetFiles(dir).ToDictionary(f => f, File.ReadAllBytes);
            foreach (string file in files.Keys)
                File.Delete(file);
        }

        public string OptionsFile { get { return Path.Combine(dir, "options.ini"); } }

        public void Dispose()
        {
            // Clears what the test saved first, so a file that did not exist before the test is
            // gone after it.
            foreach (string file in Directory.GetFiles(dir))
                File.Delete(file);
            foreach (KeyValuePair<string, byte[]> file in files)
                File.WriteAllBytes(file.Key, file.Value);
            MusicManager.MusicVolume = music;
            MusicManager.SoundVolume = sound;
            Config.colorBlind = colorBlind;
            Global.gameProperties.showHealthBar = healthBar;
            Global.fullscreen = fullscreen;
            Global.gameProperties.titleSafeArea = titleSafe;
            Config.displayOffsetMs = offset;
            // Reloading comes after the files are back, so the profile is read from the restored
            // folder.
            Profile.SetStorageDevice(PlayerIndex.One);
            Config.titleSafeSet = true;
        }
    }

    [Collection("Game")]
    public class ProfileTests
    {
        readonly GameFixture game;

        public ProfileTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void ChoosingTheStorageDeviceLoadsTheSavedProgressRanksAndScores()
        {
            game.Run(() =>
            {
                game.Reset();
                using (new SavedState(game))
                {
                    // The signed-in gamer's tag is expected later as the name on the submitted
                    // score in the top scores list.
                    string me = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
                    Profile.New("Default");
                    Profile.FillLevelData(3);
                    Profile.UnlockLevel(1);
                    Profile.LevelComplete(0, 2);
                    // 950 goes in below 1000 and above 900, at index 3, which pushes 900 down to
                    // index 4.
                    Assert.Equal(3, Profile.SubmitScore(TimeSpan.FromMinutes(2), 950));
                    // Dec moves a letter forward through the alphabet, so the new entry's AAA
                    // becomes ABA; the other test shows Inc taking A to Z.
                    Profile.HighScoreDecCharacter(3, 1);
                    // A higher score on page 0, which the reloaded page must list first.
                    Profile.topScores.addEntry(0, new TopScoreEntry("RIVAL", 5000), Game1.syncManager);
                    Profile.OpenContainer();
                    Profile.Save(Profile.storageContainer);
                    Profile.CloseContainer();

                    // Reloading from the storage device replaces the in-memory profile with what
                    // was just saved, so every assertion below checks the saved data.
                    Profile.SetStorageDevice(PlayerIndex.One);

                    // Levels 0 and 1 are open and level 2 is locked, and level 0 keeps the rank 2
                    // from LevelComplete(0, 2).
                    Assert.Equal(new[] { true, true, false }, Profile.unlocked);
                    Assert.Equal(new[] { 2, 0, 0 }, Profile.rank);
                    Assert.Equal("ABA", Profile.GetHighScoreName(3));
                    Assert.Equal(950, Profile.GetHighScore(3));
                    Assert.Equal(900, Profile.GetHighScore(4));
                    TopScoreEntry[] page = new TopScoreEntry[3];
                    Profile.topScores.fillPageFromFullList(0, 0, page);
                    Assert.Equal(new[] { "RIVAL", me }, page.Take(2).Select(e => e.Gamertag));
                    Assert.Equal(new[] { 5000, 950 }, page.Take(2).Select(e => e.Score));
                    // Only two entries exist, so the third slot of the page stays null.
                    Assert.Null(page[2]);
                }
            });
        }

        [Fact]
        public void ScoresPlaceAboveTheFirstLowerEntryAndNamesStepThroughTheLetters()
        {
            game.Run(() =>
            {
                game.Reset();
                try
                {
                    Profile.New("Default");
                    TimeSpan time = TimeSpan.FromMinutes(1);
                    // A new score goes in front of the first strictly lower one: the first 850
                    // lands at 4 ahead of 800, and the second at 5, behind the equal one.
                    Assert.Equal(4, Profile.SubmitScore(time, 850));
                    Assert.Equal(5, Profile.SubmitScore(time, 850));
                    // 100 is below every score kept, so it is not placed and -1 is returned.
                    Assert.Equal(-1, Profile.SubmitScore(time, 100));
                    // 3001 tops the list and shifts the rest down one, and the table stays at ten
                    // entries.
                    Assert.Equal(0, Profile.SubmitScore(time, 3001));
                    Assert.Equal(10, Profile.GetHighScoreCount());
                    Assert.Equal(new[] { 3001, 3000, 2000, 1000, 900, 850, 850, 800, 750, 500 },
                        Enumerable.Range(0, 10).Select(Profile.GetHighScore));
                    // After that shift, index 5 holds the first 850 with its new-entry name AAA,
                    // and index 4 holds the 900 entry with its own name.
                    Assert.Equal("AAA", Profile.GetHighScoreName(5));
                    Assert.Equal("SAT", Profile.GetHighScoreName(4));

                    // Inc steps a letter backwards and wraps A to Z, so AAA becomes ZZA.
                    Profile.HighScoreIncCharacter(5, 0);
                    Profile.HighScoreIncCharacter(5, 1);
                    Assert.Equal("ZZA", Profile.GetHighScoreName(5));
                    // Dec wraps letter 0 from Z to A, letter 1 goes Z to Y and back to Z, and Dec
                    // takes letter 2 from A to B.
                    Profile.HighScoreDecCharacter(5, 0);
                    Profile.HighScoreIncCharacter(5, 1);
                    Profile.HighScoreDecCharacter(5, 1);
                    Profile.HighScoreDecCharacter(5, 2);
                    Assert.Equal("AZB", Profile.GetHighScoreName(5));
                }
                finally
                {
                    // The test saved nothing, so reloading from the device drops the entries it
                    // made in memory.
                    Profile.SetStorageDevice(PlayerIndex.One);
                }
            });
        }
    }
}
