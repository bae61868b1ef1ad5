/*
 * Starts a run from the main menu, then walks through the level's instruction pages and every
 * choice of the in-game pause menu. Choose opens the pause menu by sending Escape to the engine,
 * moves down the given number of rows and selects. The same Pause object stays in use for the
 * options, help and quit checks at the end, so its current row carries over between them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class PauseTests
    {
        readonly GameFixture game;

        public PauseTests(GameFixture game)
        {
            this.game = game;
        }

        static Pause Choose(GameEngine engine, int downs)
        {
            engine.HandleInput(GameFixture.Press(Keys.Escape));
            Pause pause = Assert.IsType<Pause>(GameFixture.Screens.Last());
            for (int i = 0; i < downs; i++)
            {
                pause.playTime = TimeSpan.Zero;
                pause.HandleInput(GameFixture.Press(Keys.Down));
            }
            pause.HandleInput(GameFixture.Press(Keys.Enter));
            return pause;
        }

        [Fact]
        public void InstructionPagesTurnAndSlideAwayAndEveryPauseChoiceWorks()
        {
            game.Run(() =>
            {
                game.Reset();
                MainMenu menu = new MainMenu();
                Global.gameProperties.screenManager.AddScreen(menu, PlayerIndex.One);
                menu.HandleInput(GameFixture.Press(Keys.Enter));
                // Entry 0 of the fresh menu leads to the level's instructions, which appear as a
                // Pause screen.
                game.FramesUntil(() => GameFixture.Top<Pause>() != null);

                // Two pages: right, left, select stays on page two; left, right, select slides away.
                Pause pages = GameFixture.Top<Pause>();
                foreach (Keys key in new[] { Keys.Right, Keys.Left, Keys.Enter })
                    pages.HandleInput(GameFixture.Press(key));
                game.Frames(10);
                Assert.Same(pages, GameFixture.Top<Pause>());
                foreach (Keys key in new[] { Keys.Left, Keys.Right, Keys.Enter })
                    pages.HandleInput(GameFixture.Press(key));
                // Allows up to 120 frames for both the instructions and the loader to leave.
                game.FramesUntil(() => GameFixture.Top<Pause>() == null && GameFixture.Top<LoaderScreen>() == null, 120);

                GameEngine e = Global.gameProperties.engineReference;
                // Row 0 resumes: no pause is on top and the engine is not paused.
                Choose(e, 0);
                Assert.Null(GameFixture.Top<Pause>());
                Assert.False(e.isPaused);

                // An earth enemy at spot 8, moved four spots, reaches the tree and takes 50
                // health. Row 1 then brings health back to 1000.
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.N, 8);
                e.map.Advance(4, e.rhythm.timeSignature);
                Assert.Equal(950, e.tikiHealth);
                Choose(e, 1);
                Assert.Null(GameFixture.Top<Pause>());
                Assert.Equal(1000, e.tikiHealth);

                Pause pause = Choose(e, 2);
                OptionsMenu options = Assert.IsType<OptionsMenu>(GameFixture.Screens.Last());
                // Escape is sent on every frame until the options menu is gone, for up to 120
                // frames.
                game.FramesUntil(() =>
                {
                    options.HandleInput(GameFixture.Press(Keys.Escape));
                    return GameFixture.Top<OptionsMenu>() == null;
                }, 120);
                // The pause is still on row 2, so one Down reaches help; later, another Down
                // reaches the row that quits to the menu and drops the engine reference.
                pause.playTime = TimeSpan.Zero;
                pause.HandleInput(GameFixture.Press(Keys.Down));
                pause.HandleInput(GameFixture.Press(Keys.Enter));
                Assert.IsType<HelpScreen>(GameFixture.Screens.Last()).HandleInput(GameFixture.Press(Keys.Escape));
                Assert.Same(pause, GameFixture.Screens.Last());

                pause.playTime = TimeSpan.Zero;
                pause.HandleInput(GameFixture.Press(Keys.Down));
                pause.HandleInput(GameFixture.Press(Keys.Enter));
                Assert.Same(menu, GameFixture.Screens.Last());
                Assert.Null(Global.gameProperties.engineReference);
            });
        }
    }
}
