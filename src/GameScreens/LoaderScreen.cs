using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using System;
using ValviVan.Engine;

namespace ValviVan.GameScreens
{
    class LoaderScreen : GameScreen
    {
        /// <summary>
        /// Volatile because SetProgress may be called from a loading thread while Update reads it
        /// on the game thread.
        /// </summary>
        private volatile float progress = 0f;   //Progress of loading process
        private SpriteSheet loadingAnimation;   //Sprite Sheet of loading animation
        private Sprite loadingAnimDraw;         //Graphic of loading animation

        private TimeSpan loadTime = TimeSpan.Zero;  //Time elapsed since load
        private TimeSpan timeToShow = new TimeSpan(0, 0, 0, 0, 500);    //Time to wait <before/after> anything happens
        /// <summary>
        /// Starts at zero so a load that finishes within timeToShow exits at once, without the
        /// screen lingering.
        /// </summary>
        private TimeSpan minimumLoadTime = TimeSpan.Zero;               //<Ignore timeToShow if you can load that fast

        WiggleText loading;                                                         //Text that wiggles
        TimeSpan totalLoadingAnimTime = new TimeSpan(0, 0, 2);                      //Time to complete loading animation
        TimeSpan currentLoadingAnimTime;

        bool canExit = false;                   //Can we go to the next screen?

        /// <summary>
        /// Loading screen snake thing
        /// </summary>
        public LoaderScreen()
        {
            TransitionOnTime = new TimeSpan(0, 0, 0, 0, 500);           //Fade in
            currentLoadingAnimTime = totalLoadingAnimTime;

            loadingAnimation = Global.gameProperties.content.Load<SpriteSheet>("Menu/Loading/loading_frames");
            loadingAnimDraw = new Sprite(loadingAnimation);

            loading = new WiggleText(Global.gameProperties.damageFont, "LOADING...", 
                new TimeSpan(0,0,0,0,150), new TimeSpan(0,0,0,0,50));
        }

        /// <summary>
        /// Updates the loading animation
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            currentLoadingAnimTime -= gameTime.ElapsedGameTime;
            if (currentLoadingAnimTime <= TimeSpan.Zero)
                currentLoadingAnimTime = totalLoadingAnimTime;

            loading.Update(gameTime);

            loadTime += gameTime.ElapsedGameTime;
            // Progress is expected in 0..1 and maps to frames 0..FrameCount-1. Example: 10 frames
            // at 0.5 gives frame 4.
            loadingAnimDraw.SetFrame("load", 
                (int)((loadingAnimation.FrameCount("load")-1)*progress));       //Set the frame

            //What should we do about timeToShow?
            if (loadTime > timeToShow)
                minimumLoadTime = new TimeSpan(0, 0, 0, 1, 500);               //Once shown, stay on screen a while

            //Let's exit if we should
            if (canExit && loadTime >= minimumLoadTime)
            {
                ExitScreen();
            }
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            // A full black rectangle clears whatever screen lies underneath before the animation
            // and text are drawn.
            batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), Color.Black);

            loading.Draw(batch, new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2 + (loadingAnimation.Height / 2 + 20)),
                1.0f, BitmapFont.Justification.CENTER, Color.White);

            loadingAnimDraw.Draw(batch, new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2), Color.White, 0f,
                new Vector2(loadingAnimation.Width / 2, loadingAnimation.Height / 2), 1f);
        }

        /// <summary>
        /// Next screen can be loaded at convenience
        /// </summary>
        public void CanExit()
        {
            canExit = true;
        }

        public void SetProgress(float progress)
        {
            this.progress = progress;
        }

    }
}
