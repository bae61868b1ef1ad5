/*
 * Shows two instruction images in turn. Select moves from the first image to the second and leaves
 * after the second, while cancel leaves at any time. The slide counter starts at 0 and picks which
 * texture Draw puts at the top-left corner.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace ValviVan.GameScreens
{
    class HelpScreen : GameScreen
    {
        Texture2D instructions;
        Texture2D instructions2;
        int slide;

        public HelpScreen()
            : base()
        {
        }

        public override void LoadContent()
        {
            instructions = Global.gameProperties.content.Load<Texture2D>("Menu/general");
            instructions2 = Global.gameProperties.content.Load<Texture2D>("Menu/general2");
        }

        public override void HandleInput(InputState input)
        {
            //switch to normal
            if (input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }
            if (input.IsMenuSelect(ControllingPlayer))
            {
                // Slide 0 becomes 1 and shows the second image; a second select makes it 2, which
                // exits, and Draw then matches no slide and draws nothing.
                slide++;
                if (slide > 1)
                {
                    ExitScreen();
                }
            }
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            if (slide == 0)
            {
                batch.Draw(instructions, Vector2.Zero, Color.White);
            }
            else if (slide == 1)
            {
                batch.Draw(instructions2, Vector2.Zero, Color.White);
            }
        }
    }
}
