/*
 * Shows the end image full-screen, plays a high-score sound once when content loads, and exits on
 * menu select or cancel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviVan;

namespace ValviVan.GameScreens
{
	class Win : GameScreen
	{
		private Texture2D bg;

		public Win() : base (){}

		public override void HandleInput(InputState input)
		{
			if(input.IsMenuCancel(ControllingPlayer) || input.IsMenuSelect(ControllingPlayer))
			{
				ExitScreen();
			}
		}

		public override void LoadContent()
		{
			bg = Global.gameProperties.content.Load<Texture2D>("Menu/end");
			// Played from LoadContent rather than Update, so it sounds once per screen instance.
			MusicManager.PlaySound(Global.gameProperties.content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Menu/Audio/HighScore"));
			
		}

		public override void Draw(SpriteBatch batch, GameTime gameTime)
		{
			batch.Draw(bg, Vector2.Zero, Color.White);
		}
	}
}
