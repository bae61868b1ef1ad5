/*
 * Walks the game from launch to the main menu. After Reset the title screen sits under the splash;
 * a pad Start press removes the splash, and the title becomes active. Enter on the title adds
 * MainMenu on top with Global.konami still off. The test then checks that a frame keeps the same
 * ScreenManager.alphabatch and that FadeBackBufferToBlack at full strength turns a white target
 * black.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void SplashCoversTheTitleAndTheTitleOpensTheMainMenuOnEnter()
        {
            game.Run(() =>
            {
                game.Reset();
                Assert.IsType<TitleScreen>(GameFixture.Screens[0]);
                Assert.IsType<Splash>(GameFixture.Screens[1]);

                // Start on a pad skips the splash; the title then fades on and takes Enter.
                InputState start = new InputState();
                // Only the first pad's state is set; the keyboard state is left as InputState
                // builds it.
                start.CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start);
                GameFixture.Top<Splash>().HandleInput(start);
                // Waits until the splash is gone and the title screen has finished fading on.
                game.FramesUntil(() => GameFixture.Screens.Length == 1 && GameFixture.Screens[0].ScreenState == ScreenState.Active);

                GameFixture.Top<TitleScreen>().HandleInput(GameFixture.Press(Keys.Enter));
                Assert.IsType<MainMenu>(GameFixture.Screens.Last());
                Assert.False(Global.konami);

                // Every frame draws with the same batches, and the fade helper darkens what it covers.
                SpriteBatch batch = ScreenManager.alphabatch;
                game.Frames(1);
                Assert.Same(batch, ScreenManager.alphabatch);
                // On a 4 by 4 white target, index 5 is row 1, column 1, an inner pixel the fade
                // covers.
                Color[] faded = GameFixture.Render(4, 4, Color.White, unused => Global.gameProperties.screenManager.FadeBackBufferToBlack(1));
                Assert.Equal(Color.Black, faded[5]);
            });
        }
    }
}
