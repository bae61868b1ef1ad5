/*
 * Plays one whole Infinite run through the real menus on the game thread: the second main-menu
 * entry starts Rain, a stretch of measures raises the minimum enemy count, the song's end leads
 * into Storm, and draining the run leads to the level summary, the name entry and the global table
 * before the menu is shown again. Trial mode is turned off for the run, since Infinite is not
 * reached in a trial, and turned back on in finally because Reset sets it and every test in the
 * collection shares the one game.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using Xunit;
using RunMode = ValviVan.GameScreens.GameEngine.RunMode;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class InfiniteTests
    {
        readonly GameFixture game;

        public InfiniteTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void InfinitePlaysTheSongFoldersInTurnAndEndsWithSummaryNameEntryAndGlobalRank()
        {
            game.Run(() =>
            {
                game.Reset();
                Guide.SimulateTrialMode = false;
                try
                {
                    MainMenu menu = new MainMenu();
                    Global.gameProperties.screenManager.AddScreen(menu, PlayerIndex.One);
                    game.Frames(1);
                    // Down then Enter picks the entry below the first one, and that entry must
                    // start an Infinite engine.
                    menu.HandleInput(GameFixture.Press(Keys.Down));
                    menu.HandleInput(GameFixture.Press(Keys.Enter));
                    GameEngine e = Play.Running(game, Global.gameProperties.engineReference);
                    Assert.True(e.IsInfinite);
                    Assert.Equal("Rain", e.rhythm.currentSong.name);
                    // Three minutes into Rain, still playing, the game gets harder.
                    Assert.Equal(1, e.minenemies);
                    // Each pass moves the song on one measure and gives Update a GameTime whose
                    // elapsed time is one measure, so 45 passes stand in for the three minutes.
                    for (int i = 0; i < 45; i++)
                    {
                        e.rhythm.currentSong.PlayNext();
                        e.rhythm.Update(new GameTime(TimeSpan.Zero, e.rhythm.currentSong.MeasureDuration));
                    }
                    Assert.Equal(2, e.minenemies);
                    Assert.False(e.rhythm.currentSong.SongIsOver);
                    Play.EndSong(game, e);
                    Assert.Equal("Storm", e.rhythm.currentSong.name);
                    Assert.Equal(RunMode.PLAY, e.runMode);

                    Play.Drain(e);
                    Assert.Equal(RunMode.LEVELSUMMARY, e.runMode);
                    Assert.Null(GameFixture.Top<GameOver>());
                    // 5000 notes is the score that must come out as the first row of the
                    // high-score table at the end.
                    e.notes = 5000;
                    e.HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.Equal(RunMode.LEVELSUMMARY, e.runMode);
                    // One Enter does not leave the summary, so Enter is pressed again before each
                    // of up to 200 frames until the name entry opens.
                    game.FramesUntil(() =>
                    {
                        e.HandleInput(GameFixture.Press(Keys.Enter));
                        return e.runMode == RunMode.HIGHSCORES;
                    }, 200);

                    // Up steps the first letter back from A to Z; select moves on letter by letter.
                    e.HandleInput(GameFixture.Press(Keys.Up));
                    // Three selects confirm the three letters, Z then the two untouched As, and
                    // the third one also moves on to the global table.
                    for (int i = 0; i < 3; i++)
                        e.HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.Equal(RunMode.GLOBALHIGHSCORES, e.runMode);
                    Assert.Equal("ZAA", Profile.GetHighScoreName(0));
                    Assert.Equal(5000, Profile.GetHighScore(0));
                    // The global table takes Enter only after a frame, and that Enter returns to
                    // the same menu object that began the run.
                    game.Frames(1);
                    e.HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.Same(menu, GameFixture.Screens.Last());
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }
    }
}
