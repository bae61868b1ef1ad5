using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValviVan
{
    /// <summary>
    /// One layer of the ScreenManager's stack. A screen fades on over TransitionOnTime, fades off
    /// over TransitionOffTime while a non-popup screen covers it, and comes back when uncovered.
    /// </summary>
    public abstract class GameScreen
    {
        /// <summary>
        /// 1 is fully off and 0 fully on; a new screen starts fully off and transitions on.
        /// </summary>
        float transitionPosition = 1;

        public ScreenState ScreenState { get; set; }
        public bool IsPopup { get; protected set; }
        public bool IsExiting { get; set; }
        public PlayerIndex? ControllingPlayer { get; set; }
        public ScreenManager ScreenManager { get; set; }
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 1 when the screen is fully on, 0 when it is fully off.
        /// </summary>
        public float TransitionAlpha { get { return 1f - transitionPosition; } }

        protected GameScreen()
        {
            ScreenState = ScreenState.TransitionOn;
        }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                // The screen leaves the manager once its transition off has ended.
                if (!StepTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = StepTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = StepTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves the transition position towards 1 (direction 1) or 0 (direction -1); a zero time
        /// jumps there at once. Returns true while the transition is still under way.
        /// </summary>
        bool StepTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float step = time == TimeSpan.Zero ? 1f : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            transitionPosition = MathHelper.Clamp(transitionPosition + step * direction, 0, 1);
            return direction > 0 ? transitionPosition < 1 : transitionPosition > 0;
        }

        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(SpriteBatch batch, GameTime gameTime) { }

        /// <summary>
        /// Removes the screen at once when it has no transition off; otherwise Update removes it
        /// when the transition ends.
        /// </summary>
        public virtual void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
