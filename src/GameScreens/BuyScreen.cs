/*
 * Shows a purchase prompt over a full-screen image. The select button calls Game1.TryBuy, and the
 * cancel button exits the whole game. The result of TryBuy is kept in tryExiting. Update then
 * waits until the system Guide overlay has closed before it restarts the game, clears the trial
 * flag and removes this screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;


namespace ValviVan.GameScreens
{
    class BuyScreen : GameScreen
    {
        Texture2D bg;

        Song music;

        bool tryExiting = false;
        bool doQuit;
        public BuyScreen(bool doQuit)
        {
            this.doQuit = doQuit;
        }

        public override void LoadContent()
        {
            bg = Global.gameProperties.content.Load<Texture2D>("buyScreen");
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            // TryBuy's return value is stored rather than acted on here, and a false result leaves
            // the screen open for another try.
            if (input.IsMenuSelect(ControllingPlayer))
                tryExiting = Game1.TryBuy();
            else if (input.IsMenuCancel(ControllingPlayer))
                Global.game.Exit();

            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Checking Guide.IsVisible holds off the restart while the Guide is on screen, so the
            // restart runs on the first Update after it closes.
            if (tryExiting && !Guide.IsVisible)
            {
                Global.game.Restart();
                Global.mIsTrial = false;
                this.ExitScreen();
            }
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            batch.Draw(bg, Vector2.Zero, Color.White);

            Global.gameProperties.gameFont.DrawString(batch, '_' + ": BUY NOW     " + '`' +
                ": QUIT", new Vector2(165, 900), 1f, BitmapFont.Justification.LEFT, Color.White);

            base.Draw(batch, gameTime);
        }
    }
}
