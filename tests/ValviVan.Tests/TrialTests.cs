/*
 * Follows the trial from level 0 to the buy screen. At 45 s of infiniteTime, level 0 gives way to
 * level 1 with every path allowed and a Pause showing instructions. The end of level 1 starts
 * level 2, and the end of level 2 shows the BuyScreen with no engine left. Enter on the buy screen
 * rebuilds the start, a new TitleScreen under a Splash, and the game is still a trial.
 */
using System;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class TrialTests
    {
        readonly GameFixture game;

        public TrialTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheTrialTurnsLevelZeroIntoLevelOneAt45SecondsGoesOnToLevelTwoAndEndsOnTheBuyScreen()
        {
            game.Run(() =>
            {
                game.Reset();
                GameScreen title = GameFixture.Screens[0];
                StoryMenu.PlayLevel(0);
                GameEngine e = Play.Loaded(game);
                // At 44 s, one second short of the switch, a frame leaves the level at 0.
                e.infiniteTime = TimeSpan.FromSeconds(44);
                game.Frames(1);
                Assert.Equal(0, e.currentLevel);
                e.infiniteTime = TimeSpan.FromSeconds(45);
                game.Frames(1);
                Assert.Equal(1, e.currentLevel);
                Assert.True(e.AllPathsAllowed);
                Assert.True(GameFixture.Top<Pause>().showInstructions);

                // Ends level 1 once it has loaded, and the next Play.Loaded gives the engine now
                // on level 2.
                Play.Loaded(game);
                Play.EndSong(game, e);
                e = Play.Loaded(game);
                Assert.Equal(2, e.currentLevel);
                Play.EndSong(game, e);
                BuyScreen buy = GameFixture.Top<BuyScreen>();
                Assert.NotNull(buy);
                Assert.Null(Global.gameProperties.engineReference);

                buy.HandleInput(GameFixture.Press(Keys.Enter));
                game.Frames(1);
                Assert.Equal(2, GameFixture.Screens.Length);
                Assert.IsType<TitleScreen>(GameFixture.Screens[0]);
                // Screens[0] is a new TitleScreen, not the one present at the start.
                Assert.NotSame(title, GameFixture.Screens[0]);
                Assert.IsType<Splash>(GameFixture.Screens[1]);
                Assert.True(Global.IsTrial);
            });
        }
    }
}
