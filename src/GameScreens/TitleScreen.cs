/*
 * Runs the title screen: an animated logo, a PRESS START prompt that bounces now and then, and the
 * main menu music, which starts once. Start on any pad or the Enter key makes the pressing player
 * the controlling player, adds MainMenu for that player and exits. Meanwhile HandleInput tracks a
 * ten-step sequence of pad or keyboard presses. Completing it before Start sets Global.konami and
 * plays a different accept sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using ValviVan;


namespace ValviVan.GameScreens
{
	internal class TitleScreen : GameScreen
	{
		SpriteSheet nlogo, tlogo;
		Sprite logosprite;
		BitmapFontAnimation pressStart;

		SoundEffect accept, kaccept;
		/// <summary>
		/// Static, so it outlives this screen. Once a title screen has been left, later title
		/// screens skip the 1.5 second fade-in.
		/// </summary>
		static bool fromMenu = false;

		TimeSpan bounceWaitTime;
		TimeSpan nextBounce;

		/// <summary>
		/// Parallel sequences: step n accepts konamiXBox[n] on a pad or konamiKeyboard[n] on the
		/// keyboard. konamiPosition counts the steps matched so far and stops at 10.
		/// </summary>
		Buttons[] konamiXBox;
		Keys[] konamiKeyboard;
		int konamiPosition;

		bool played = false;

		public TitleScreen()
		{
			if (!fromMenu) TransitionOnTime = new TimeSpan(0,0,0,1,500);
			pressStart = new BounceText(Global.gameProperties.gameFont, "PRESS START", new TimeSpan(0,0,0,0,120), new TimeSpan(0,0,0,0,50));

			// PRESS START bounces once every three seconds of game time.
			bounceWaitTime = new TimeSpan(0,0,3);
			nextBounce = bounceWaitTime;

			konamiXBox = new Buttons[10];
			konamiXBox[0] = Buttons.DPadUp;
			konamiXBox[1] = Buttons.DPadUp;
			konamiXBox[2] = Buttons.DPadDown;
			konamiXBox[3] = Buttons.DPadDown;
			konamiXBox[4] = Buttons.DPadLeft;
			konamiXBox[5] = Buttons.DPadRight;
			konamiXBox[6] = Buttons.DPadLeft;
			konamiXBox[7] = Buttons.DPadRight;
			konamiXBox[8] = Buttons.B;
			konamiXBox[9] = Buttons.A;

			konamiKeyboard = new Keys[10];
			konamiKeyboard[0] = Keys.Up;
			konamiKeyboard[1] = Keys.Up;
			konamiKeyboard[2] = Keys.Down;
			konamiKeyboard[3] = Keys.Down;
			konamiKeyboard[4] = Keys.Left;
			konamiKeyboard[5] = Keys.Right;
			konamiKeyboard[6] = Keys.Left;
			konamiKeyboard[7] = Keys.Right;
			konamiKeyboard[8] = Keys.B;
			konamiKeyboard[9] = Keys.A;
		}

		public override void LoadContent()
		{
			tlogo = Global.gameProperties.content.Load<SpriteSheet>("Menu/trial_logo_frames");
			nlogo = Global.gameProperties.content.Load<SpriteSheet>("Menu/logo_frames");
			logosprite = new Sprite(nlogo);
			logosprite.PlayAnimation("play");
			logosprite.Loop();

			accept = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/MenuSelect_1");
			kaccept = Global.gameProperties.content.Load<SoundEffect>("AncientCall/AncientCall_2");
		}
		

		public override void HandleInput(InputState input)
		{
			// Input is ignored during the fade-in, so neither Start nor the sequence registers
			// until it finishes.
			if (ScreenState == ScreenState.TransitionOn) return;

			PlayerIndex pi;
			if (input.IsButtonPress(Buttons.Start, null, out pi) || input.IsKeyPress(Keys.Enter, null, out pi))
			{
				Global.controllingPlayer = pi;
				// Only a fully matched sequence counts. A partial one falls through to the normal
				// accept.
				if (konamiPosition >= konamiXBox.Length)
				{
					Global.konami = true;
					MusicManager.PlaySound(kaccept);
				}
				else
				{
					Global.konami = false;
					MusicManager.PlaySound(accept);
				}
				Global.gameProperties.screenManager.AddScreen(new MainMenu(), pi);
				// Cleared so that storage and config setup run again for the new controlling
				// player.
				Global.storageDeviceSet = false;
				Global.configLoaded = false;

				fromMenu = true;
				ExitScreen();
			}
			
			// Progress moves only when the next expected button is newly pressed, by any pad, or
			// the next expected key on the keyboard. Other buttons and keys do not reset it.
			if (konamiPosition < konamiXBox.Length && konamiPosition >= 0)
			{
				if (input.IsNewButtonPress(konamiXBox[konamiPosition], null, out pi) ||
					input.IsNewKeyPress(konamiKeyboard[konamiPosition], null, out pi))
				{
					konamiPosition++;
				}
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			Global.forcequit = false;

			pressStart.Update(gameTime);
			nextBounce -= gameTime.ElapsedGameTime;
			if (nextBounce <= TimeSpan.Zero)
			{
				pressStart.Animate();
				nextBounce = bounceWaitTime;
			}
			// Checked every frame, so the logo switches between the trial sheet and the normal
			// sheet if the trial state changes while the screen is open.
			if (Global.IsTrial) logosprite.SetSpriteSheet(tlogo);
			else logosprite.SetSpriteSheet(nlogo);

			// The played flag keeps the music from restarting. It starts on the first frame the
			// screen is uncovered while MusicManager reports nothing playing.
			if (!played && !coveredByOtherScreen && !MusicManager.IsPlaying(gameTime))
			{
				played = true;
				MusicManager.PlayMusic(ValviVan.GameScreens.MainMenu.mainMenuMusic);
			}
				
		}

		public override void Draw(SpriteBatch batch, GameTime gameTime)
		{
			logosprite.Draw(batch, Vector2.Zero, Color.White, 0, Vector2.Zero, 1);
			// The prompt is hidden as soon as the screen starts leaving.
			if (ScreenState != ScreenState.TransitionOff)
			{
				pressStart.Draw(batch, new Vector2(Global.gameProperties.virtualWidth/2, Global.gameProperties.virtualHeight - 300), 1.3f, BitmapFont.Justification.CENTER, Color.White);
			}
			// Drawn through the whole fade-in. The overlay alpha is 1 - TransitionAlpha, e.g. 0.2
			// at 0.8.
			if (ScreenState == ScreenState.TransitionOn)
			{
				Color fadeToBlack = new Color(0f, 0f, 0f, 1f - TransitionAlpha);
				if (ScreenState == ScreenState.TransitionOff)
				{
					fadeToBlack = new Color(0f, 0f, 0f, (1-TransitionAlpha)*2);
				}
				batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), fadeToBlack);
			}
		}
	}
}
