/*
 * Shows a four-page high-score screen. Menu left and right change the page, wrapping at either
 * end, and select or cancel leaves it. Draw does all the data work each frame: it refills the
 * shared topScores array for the current page, empties it on online pages when no gamer is signed
 * in, then lays out the non-null entries as columns of rank, name and score.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviVan;

namespace ValviVan.GameScreens
{
	class HighScores : GameScreen
	{
		private const int screenCount = 4;
		
		SpriteSheet menuSheet;
		Sprite menu;

		int screen;
		string[] screens = new String[screenCount];
		SpriteSheet arrow;
		Sprite arrowLeft, arrowRight;
		/// <summary>
		/// Added to every drawn position except the BACK prompt, so the title, arrows and table all
		/// shift 300 pixels right.
		/// </summary>
		static Vector2 offset = new Vector2(300, 0);

		// TopScoreEntry is used in place of LeaderboardEntry.
		private DalriNo.TopScoreEntry[] topScores = new DalriNo.TopScoreEntry[Profile.GetHighScoreCount()];

		public HighScores()
		{
			screen = 0;
			screens[0] = "LOCAL LEADERBOARDS";
			screens[1] = "YOUR GLOBAL RANK";
			screens[2] = "GLOBAL LEADERBOARDS";
			screens[3] = "FRIEND LEADERBOARDS";
		}

		public override void LoadContent()
		{
			menuSheet = Global.gameProperties.content.Load<SpriteSheet>("Menu/menu_frames");
			menu = new Sprite(menuSheet);
			menu.PlayAnimation("play"); menu.Loop();

			arrow = Global.gameProperties.content.Load<SpriteSheet>("Menu/story_arrow_frames");
			arrowLeft = new Sprite(arrow);
			arrowRight = new Sprite(arrow);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
		}

		public override void HandleInput(InputState input)
		{
			if (input.IsMenuLeft(ControllingPlayer))
			{
				arrowLeft.PlayAnimation("shine");
				screen--;
				// Wraps around, so pressing left on page 0 shows page 3.
				if (screen < 0) screen = screenCount - 1;
			}
			if (input.IsMenuRight(ControllingPlayer))
			{
				arrowRight.PlayAnimation("shine");
				screen++;
				if (screen >= screenCount) screen = 0;
			}
			if (input.IsMenuSelect(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer))
			{
				ExitScreen();
			}
		}

		public override void Draw(SpriteBatch batch, GameTime gameTime)
		{
			menu.Draw(batch, Color.White, 0, Vector2.Zero, 1);
			// On a 1920-wide virtual screen the arrows sit at 960 - 450 + 300 = 810 and 960 + 450
			// + 300 = 1710, each centred on its own width. The right arrow reuses the same sheet,
			// mirrored.
			arrowLeft.Draw(batch, new Vector2(Global.gameProperties.virtualWidth/2 - 450, 70) + offset, Color.White, 0, new Vector2(arrowLeft.Width / 2, 0), 1);
			arrowRight.Draw(batch, new Vector2(Global.gameProperties.virtualWidth/2 + 450, 70) + offset, Color.White, 0, new Vector2(arrowRight.Width / 2, 0), 1, SpriteEffects.FlipHorizontally);
			Global.gameProperties.gameFont.DrawString(batch, screens[screen], new Vector2(Global.gameProperties.virtualWidth/2, 70) + offset, 1.2f, BitmapFont.Justification.CENTER, Color.White);

			if (screen == 0)
			{
				int c;
				// Rebuilt every frame while the local page is shown, with ranks counted from 1 in
				// Profile order.
				for (c = 0; c < Profile.GetHighScoreCount(); c++)
				{
					topScores[c] = new DalriNo.TopScoreEntry(Profile.GetHighScoreName(c), Profile.GetHighScore(c));
					topScores[c].RankAtLastPageFill = c + 1;
				}
			}

			// The online pages need a gamer signed in on Global.controllingPlayer. Without one the
			// array is emptied, so those pages list nothing.
			if (Gamer.SignedInGamers[Global.controllingPlayer] != null)
			{
				if (screen == 1) // Your Global Rank
				{
					Profile.topScores.fillPageThatContainsGamertagFromFullList(0, topScores, Gamer.SignedInGamers[Global.controllingPlayer].Gamertag);
				}

				if (screen == 2) // Global Leaderboards
				{
					Profile.topScores.fillPageFromFullList(0, 0, topScores);
				}

				if (screen == 3) // Friend Leaderboards
				{
					Profile.topScores.fillPageFromFilteredList(0, 0, topScores, Gamer.SignedInGamers[Global.controllingPlayer]);
				}

			}
			else if (screen != 0)
			{
				for (int i = 0; i < topScores.Length; i++)
				{
					topScores[i] = null;
				}
			}
			
			// The widest upper-cased name sets the column split, so ranks and scores line up
			// around it.
			int maxWidth = 0;
			foreach (var l in topScores)
			{
				if (l != null)
				{
					int width = Global.gameProperties.gameFont.GetStringWidth(l.Gamertag.ToUpper(), 1);
					if (width > maxWidth) maxWidth = width;
				}
			}
			for (int i = 0; i < topScores.Length; i++)
			{
				if (topScores[i] != null)
				{
					// Ranks end where names start. For example, maxWidth 300 gives X = 960 - 10 -
					// 300 = 650, and scores start at 650 + 20 + 300 = 970, both before the offset.
					// Row i sits at Y = 185 + i*70.
					Vector2 here = new Vector2(Global.gameProperties.virtualWidth/2 - 10 - maxWidth, 185 + i*70);
					Global.gameProperties.gameFont.DrawString(batch, topScores[i].RankAtLastPageFill + ". ", here + offset, 1, BitmapFont.Justification.RIGHT, Color.White);
					Global.gameProperties.gameFont.DrawString(batch, topScores[i].Gamertag.ToUpper(), here + offset, 1, BitmapFont.Justification.LEFT, Color.White);
					Global.gameProperties.gameFont.DrawString(batch, topScores[i].Score.ToString(), new Vector2(here.X + 20f + maxWidth, here.Y) + offset, 1, BitmapFont.Justification.LEFT, Color.White);
				}
			}
			String text = "`" + " BACK";
			// Right-justified 90 pixels from the right edge, with no offset applied.
			Global.gameProperties.gameFont.DrawString(batch, text, new Vector2(Global.gameProperties.virtualWidth - 90, Global.gameProperties.virtualHeight - 20 - Global.gameProperties.gameFont.Height), 0.8f, BitmapFont.Justification.RIGHT, Color.White);
		}
	}
}
