/*
 * Lets the player size a centred rectangle to the visible part of the display and saves it as the
 * game's title-safe area. HandleInput turns pointing input into a direction for each axis, and
 * Update grows or shrinks the size in that direction at a fixed rate, then clamps it. Draw shows
 * the current rectangle with a red outer frame and a green inner band. Select stores the rectangle
 * and writes the config. Cancel exits only when completion is not forced.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValviVan;

namespace ValviVan.GameScreens
{
	internal class TitleSafeCalibration : GameScreen
	{
		private Vector2 size;
		private Vector2 dir;
		private bool forceCompletion;
		/// <summary>
		/// Resize speed in virtual pixels per second. Holding a direction for half a second changes
		/// that axis by 100.
		/// </summary>
		private float magnitude = 200;
		private int bordersize = 22;
		private int inbordersize = 22;
		/// <summary>
		/// Each axis is clamped between this fraction of the virtual size and the full size. At
		/// 1920×1080 the width stays within 1536–1920 and the height within 864–1080, starting from
		/// 1728×972.
		/// </summary>
		private const float minPercentage = .8f;
		private const float startPercentage = .9f;

		public TitleSafeCalibration(bool forceCompletion)
		{
			this.forceCompletion = forceCompletion;
			size = new Vector2(Global.gameProperties.virtualWidth*startPercentage, Global.gameProperties.virtualHeight*startPercentage);
		}

		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);
			
			// Reset on each call, so the size changes only while a direction is held. Left and up
			// grow the rectangle, and right and down shrink it. If both directions of a pair are
			// held, the later check wins.
			dir = Vector2.Zero;
			if (input.IsPointLeft(ControllingPlayer))
			{
				dir.X = 1;
			}
			if (input.IsPointRight(ControllingPlayer))
			{
				dir.X = -1;
			}
			if (input.IsPointUp(ControllingPlayer))
			{
				dir.Y = 1;
			}
			if (input.IsPointDown(ControllingPlayer))
			{
				dir.Y = -1;
			}
			if (input.IsMenuSelect(ControllingPlayer))
			{
				// The rectangle is centred: a size of 1728×972 gives (96, 54, 1728, 972). The
				// float size is truncated to whole pixels.
				Global.gameProperties.titleSafeArea = new Rectangle((Global.gameProperties.virtualWidth - (int)size.X)/2, (Global.gameProperties.virtualHeight - (int)size.Y)/2,
						(int)size.X, (int)size.Y);
				Config.titleSafeSet = true;
				Config.Write();
				ExitScreen();
			}
			// When forceCompletion is set, select is the only way out, so leaving always stores an
			// area.
			if (input.IsMenuCancel(ControllingPlayer) && !forceCompletion)
			{
				ExitScreen();
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			size = size + dir * (float)gameTime.ElapsedGameTime.TotalSeconds * magnitude;
			if (size.X < Global.gameProperties.virtualWidth*minPercentage)
			{
				size.X = Global.gameProperties.virtualWidth*minPercentage;
			}
			if (size.Y < Global.gameProperties.virtualHeight*minPercentage)
			{
				size.Y = Global.gameProperties.virtualHeight*minPercentage;
			}
			if (size.X > Global.gameProperties.virtualWidth)
			{
				size.X = Global.gameProperties.virtualWidth;
			}
			if (size.Y > Global.gameProperties.virtualHeight)
			{
				size.Y = Global.gameProperties.virtualHeight;
			}
		}

		public override void Draw(SpriteBatch batch, GameTime gameTime)
		{
			base.Draw(batch, gameTime);
			int x = (Global.gameProperties.virtualWidth - (int)size.X)/2;
			int y = (Global.gameProperties.virtualHeight - (int)size.Y)/2;
			batch.Draw(Global.gameProperties.white, new Rectangle(x, y, (int)size.X, (int)size.Y), Color.White);
			// Red strips of width bordersize lie just outside the rectangle and green strips of
			// width inbordersize lie just inside it. The green edge therefore marks the size that
			// will be saved.
			batch.Draw(Global.gameProperties.white, new Rectangle(x-bordersize, y-bordersize, (int)size.X+bordersize*2, bordersize), Color.Red);
			batch.Draw(Global.gameProperties.white, new Rectangle(x-bordersize, y, bordersize, (int)size.Y), Color.Red);
			batch.Draw(Global.gameProperties.white, new Rectangle(x+(int)size.X, y-bordersize, bordersize, (int)size.Y+bordersize*2), Color.Red);
			batch.Draw(Global.gameProperties.white, new Rectangle(x-bordersize, y+(int)size.Y, (int)size.X+bordersize*2, bordersize), Color.Red);
			batch.Draw(Global.gameProperties.white, new Rectangle(x, y, (int)size.X, inbordersize), Color.LightGreen);
			batch.Draw(Global.gameProperties.white, new Rectangle(x, y, inbordersize, (int)size.Y), Color.LightGreen);
			batch.Draw(Global.gameProperties.white, new Rectangle(x+(int)size.X-inbordersize, y, inbordersize, (int)size.Y), Color.LightGreen);
			batch.Draw(Global.gameProperties.white, new Rectangle(x, y+(int)size.Y-inbordersize, (int)size.X, inbordersize), Color.LightGreen);
			Color textCol = Color.Gray;
			Global.gameProperties.damageFont.DrawString(batch, "Adjust the green outline to the", new Vector2(Global.gameProperties.virtualWidth/2, Global.gameProperties.virtualHeight/2 - 80), 1, BitmapFont.Justification.CENTER, textCol);
			Global.gameProperties.damageFont.DrawString(batch, "visible edges of the screen.", new Vector2(Global.gameProperties.virtualWidth/2, Global.gameProperties.virtualHeight/2), 1, BitmapFont.Justification.CENTER, textCol);
			Global.gameProperties.damageFont.DrawString(batch, "Use the left analog stick.", new Vector2(Global.gameProperties.virtualWidth/2, Global.gameProperties.virtualHeight/2 + 120), 1, BitmapFont.Justification.CENTER, textCol);
		}
	}
}
