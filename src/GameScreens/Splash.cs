/*
 * Plays a logo splash with a sound sting and exits on its own after 4.5 seconds, or when any
 * player presses Start. Update advances ticker by game time and plays the sound once. It starts
 * the timed exit only while the screen is Active. Draw layers a black background, the scaled logo
 * and a black overlay, with alphas that follow TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace ValviVan.GameScreens
{
internal class Splash : GameScreen
{
    Texture2D logo;

    SoundEffect sound;

    TimeSpan ticker,
        tickerMax,
        soundPlay;

    bool soundPlayed;

    public Splash()
        : base()
    {
        // The screen exits once ticker passes 4.5 s; the sound threshold is zero, so the sound
        // fires on the first Update. Transitions take 1 s on and 1.5 s off.
        tickerMax = new TimeSpan(0, 0, 0, 4, 500);
        soundPlay = new TimeSpan(0, 0, 0);

        ticker = TimeSpan.Zero;

        TransitionOnTime = new TimeSpan(0, 0, 0, 1);
        TransitionOffTime = new TimeSpan(0, 0, 0, 1, 500);
    }

    public override void LoadContent()
    {
        logo = Global.gameProperties.content.Load<Texture2D>("talmevik");

        sound = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/TalmevikLogo_TempStinger");
    }

    public override void HandleInput(InputState input)
    {
        PlayerIndex playerIndex;
        // Passing null accepts Start from any player.
        if (input.IsButtonPress(Buttons.Start, null, out playerIndex))
        {
            this.ExitScreen();
        }
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        ticker += gameTime.ElapsedGameTime;

        if (ticker >= soundPlay && !soundPlayed)
        {
            MusicManager.PlaySound(sound);
            soundPlayed = true;
        }

        //  keep playing the splash so the game can load, but don't take focus from them
        if (ticker >= tickerMax && ScreenState == ScreenState.Active)
        {
            this.ExitScreen();
        }
    }

    public override void Draw(SpriteBatch batch, GameTime gameTime)
    {
        Color fadeColor = Color.Black;
        if (this.ScreenState == ScreenState.TransitionOff)
        {
            // During TransitionOff the background alpha is TransitionAlpha doubled and capped at
            // 1, so 0.4 gives 0.8 and 0.75 gives 1.
            fadeColor = new Color(0, 0, 0, Math.Min(1, (TransitionAlpha * 2)));
        }

        batch.Draw(Global.gameProperties.white, new Rectangle(0, 0,
            Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), fadeColor);

        // The logo is centered on screen by using its own center as origin and is drawn at 2.5
        // times its size.
        if (this.ScreenState != ScreenState.TransitionOff || TransitionAlpha > 0.5f)
        {
            batch.Draw(logo, new Vector2(
                Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2),
                null, Color.White, 0f, new Vector2(logo.Width / 2, logo.Height / 2), 2.5f, SpriteEffects.None, 0f);
        }

        // No overlay is drawn during TransitionOn. In TransitionOff its alpha is doubled so it
        // reaches 1 at TransitionAlpha 0.5, where the logo stops being drawn; for example, 0.6
        // gives (1 - 0.6) * 2 = 0.8.
        if (this.ScreenState == ScreenState.Active || (this.ScreenState == ScreenState.TransitionOff && TransitionAlpha > 0.5f))
        {
            Color fadeOutCol = new Color(0f, 0f, 0f, 1 - TransitionAlpha);
            if (this.ScreenState == ScreenState.TransitionOff)
                fadeOutCol = new Color(0f, 0f, 0f, (1 - TransitionAlpha) * 2);

            batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth,
                                                       Global.gameProperties.virtualHeight), fadeOutCol);
        }
    }
}
}
