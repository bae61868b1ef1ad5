/*
 * Drives the main menu, the title, help, credits and high score screens with simulated key
 * presses, and checks which screen ends up last in the screen manager's list. Choose builds a
 * fresh main menu after game.Reset, moves down to an entry and selects it. Loading then follows
 * the loader until the engine it started has a score. Every test runs inside game.Run and works on
 * static state such as Guide.SimulateTrialMode, Global.konami, Profile.topScores and the engine
 * reference. The tests that change such state put it back in finally blocks.
 */
using System;
using System.Linq;
using System.Reflection;
using DalriNo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// A fresh main menu over the title: moves down to the entry, selects it and returns the
        /// top screen.
        /// </summary>
        GameScreen Choose(int entry, bool trial, out MainMenu menu)
        {
            // The order is reset, then trial mode, then a new menu: each call starts from a reset
            // game, and the mode is already set when the menu is built.
            game.Reset();
            Guide.SimulateTrialMode = trial;
            menu = new MainMenu();
            Global.gameProperties.screenManager.AddScreen(menu, PlayerIndex.One);
            // One frame runs before any input reaches the new menu.
            game.Frames(1);
            for (int i = 0; i < entry; i++)
            {
                // playTime is set to zero before every Down press, as the Pause and Options
                // helpers do before their presses.
                menu.playTime = TimeSpan.Zero;
                menu.HandleInput(GameFixture.Press(Keys.Down));
            }
            menu.HandleInput(GameFixture.Press(Keys.Enter));
            // The result is whatever is last in the screen list: a new screen if the entry opened
            // one, otherwise the menu itself.
            return GameFixture.Screens.Last();
        }

        /// <summary>
        /// Asserts that the entry put a LoaderScreen on top, takes the GameEngine from the list,
        /// and runs frames until that engine reports HasScore.
        /// </summary>
        GameEngine Loading(GameScreen top)
        {
            Assert.IsType<LoaderScreen>(top);
            GameEngine engine = GameFixture.Top<GameEngine>();
            game.FramesUntil(() => engine.HasScore);
            return engine;
        }

        [Fact]
        public void TrialMenuEntriesOpenTheirScreensAndExitOffersTheBuyScreen()
        {
            game.Run(() =>
            {
                MainMenu menu;
                // In trial mode, entry 0 loads level 0 through the loader, and entry 1 opens
                // nothing, so the menu itself stays on top.
                Assert.Equal(0, Loading(Choose(0, true, out menu)).currentLevel);
                GameScreen top = Choose(1, true, out menu);
                Assert.Same(menu, top);
                Assert.IsType<HighScores>(Choose(2, true, out menu));
                Assert.IsType<OptionsMenu>(Choose(3, true, out menu));
                Assert.IsType<CreditsScreen>(Choose(4, true, out menu));
                Assert.IsType<HelpScreen>(Choose(5, true, out menu));
                // In trial mode, entry 6 both shows the buy screen and starts the menu's exit.
                Assert.IsType<BuyScreen>(Choose(6, true, out menu));
                Assert.True(menu.IsExiting);
            });
        }

        [Fact]
        public void FullGameMenuOpensTheStoryMenuPlaysInfiniteAndExitsThroughTheSyncStop()
        {
            game.Run(() =>
            {
                try
                {
                    // The story menu saves the new profile's level data: keep the save folder.
                    using (new SavedState(game))
                    {
                        MainMenu menu;
                        // In full mode, entry 0 opens the story menu and entry 1 loads an infinite
                        // run.
                        Assert.IsType<StoryMenu>(Choose(0, false, out menu));
                        Assert.True(Loading(Choose(1, false, out menu)).IsInfinite);

                        // _shouldExit is a private field of the framework's Game class, read by
                        // reflection. In full mode, entry 6 sets it and leaves the menu itself not
                        // exiting, unlike the buy screen path in trial mode.
                        FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
                        Assert.False((bool)shouldExit.GetValue(game.Game));
                        Choose(6, false, out menu);
                        Assert.True((bool)shouldExit.GetValue(game.Game));
                        Assert.False(menu.IsExiting);
                    }
                }
                finally
                {
                    // Trial mode is switched back on even when an assertion throws, since Guide's
                    // setting is static and outlives this test.
                    Guide.SimulateTrialMode = true;
                }
            });
        }

        [Fact]
        public void KonamiCodeAtTheTitleGivesTheNextLevelSixteenPaths()
        {
            game.Run(() =>
            {
                try
                {
                    game.Reset();
                    // Before the code is entered, a level built from the Rain song has 8 paths;
                    // the same constructor gives 16 afterwards.
                    Assert.Equal(8, new GameEngine("Song/Rain/Rain", 0).map.PathCount);
                    // The splash is removed and the title is waited on until it is Active, and
                    // only then does it get the keys.
                    Global.gameProperties.screenManager.RemoveScreen(GameFixture.Top<Splash>());
                    TitleScreen title = GameFixture.Top<TitleScreen>();
                    game.FramesUntil(() => title.ScreenState == ScreenState.Active);
                    // The ten-key sequence goes in first; the Enter after it moves on to the main
                    // menu with the flag already set.
                    foreach (Keys key in new[] { Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.B, Keys.A })
                        title.HandleInput(GameFixture.Press(key));
                    title.HandleInput(GameFixture.Press(Keys.Enter));

                    Assert.True(Global.konami);
                    Assert.IsType<MainMenu>(GameFixture.Screens.Last());
                    Assert.Equal(16, new GameEngine("Song/Rain/Rain", 0).map.PathCount);
                }
                finally
                {
                    // Both globals are cleared even on failure, so later tests start without the
                    // code and with no engine reference.
                    Global.konami = false;
                    Global.gameProperties.engineReference = null;
                }
            });
        }

        [Fact]
        public void HelpClosesAfterItsSecondSlideAndCreditsOnEnter()
        {
            game.Run(() =>
            {
                game.Reset();
                HelpScreen help = new HelpScreen();
                Global.gameProperties.screenManager.AddScreen(help, PlayerIndex.One);
                // The first Enter, sent before any frame has run, only turns to the second slide,
                // so help stays on top. The second Enter removes it.
                help.HandleInput(GameFixture.Press(Keys.Enter));
                game.Frames(1);
                Assert.Same(help, GameFixture.Screens.Last());
                help.HandleInput(GameFixture.Press(Keys.Enter));
                Assert.DoesNotContain(help, GameFixture.Screens);

                CreditsScreen credits = new CreditsScreen();
                Global.gameProperties.screenManager.AddScreen(credits, PlayerIndex.One);
                game.Frames(1);
                // Credits closes on a single Enter after one frame.
                credits.HandleInput(GameFixture.Press(Keys.Enter));
                Assert.DoesNotContain(credits, GameFixture.Screens);
            });
        }

        [Fact]
        public void HighScoresShowsTheLocalTableThenYourRankGlobalAndFriendsPages()
        {
            game.Run(() =>
            {
                game.Reset();
                // The real table is kept here and restored in finally, whatever the test does to
                // Profile.topScores.
                TopScoreListContainer saved = Profile.topScores;
                try
                {
                    string me = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
                    // P0 to P14 score 1000 down to 986, and the signed-in gamer scores 10, so that
                    // gamer ranks 16th of 16.
                    Profile.topScores = new TopScoreListContainer(1, 100);
                    for (int i = 0; i < 15; i++)
                        Profile.topScores.addEntry(0, new TopScoreEntry("P" + i, 1000 - i), Game1.syncManager);
                    Profile.topScores.addEntry(0, new TopScoreEntry(me, 10), Game1.syncManager);

                    HighScores screen = new HighScores();
                    Global.gameProperties.screenManager.AddScreen(screen, PlayerIndex.One);
                    FieldInfo field = typeof(HighScores).GetField("topScores", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Each page costs one key press, one frame and a reflection read of the
                    // screen's private topScores array.
                    Func<Keys, TopScoreEntry[]> page = key =>
                    {
                        screen.HandleInput(GameFixture.Press(key));
                        game.Frames(1);
                        return (TopScoreEntry[])field.GetValue(screen);
                    };

                    // Pressing no key just shows the first page: the local table, whose names and
                    // scores come from Profile and whose tenth row has rank 10.
                    TopScoreEntry[] local = page(Keys.None);
                    Assert.Equal(Profile.GetHighScoreName(0), local[0].Gamertag);
                    Assert.Equal(Profile.GetHighScore(9), local[9].Score);
                    Assert.Equal(10, local[9].RankAtLastPageFill);

                    // Right shows the player's rank page: ranks 11 to 16 with the gamer sixth, at
                    // index 5 with rank 16, and the slot after it empty.
                    TopScoreEntry[] rank = page(Keys.Right);
                    Assert.Equal(new[] { 11, 12, 13, 14, 15, 16 }, rank.Take(6).Select(e => e.RankAtLastPageFill));
                    Assert.Equal(me, rank[5].Gamertag);
                    Assert.Null(rank[6]);

                    // The global page lists the top ten of the new table, P0 to P9.
                    TopScoreEntry[] global = page(Keys.Right);
                    Assert.Equal("P0", global[0].Gamertag);
                    Assert.Equal("P9", global[9].Gamertag);

                    // The friends page holds only the signed-in gamer, ranked 1.
                    TopScoreEntry[] friends = page(Keys.Right);
                    Assert.Equal(me, friends[0].Gamertag);
                    Assert.Equal(1, friends[0].RankAtLastPageFill);
                    Assert.Null(friends[1]);

                    // One more Right wraps back to the local table, and Left from there returns to
                    // the friends page.
                    Assert.Equal(Profile.GetHighScoreName(0), page(Keys.Right)[0].Gamertag);
                    Assert.Equal(me, page(Keys.Left)[0].Gamertag);
                }
                finally
                {
                    Profile.topScores = saved;
                }
            });
        }
    }
}
