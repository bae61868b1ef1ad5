/*
 * Base for vertical menus whose options a subclass places in choices. Hidden options are skipped
 * by up/down movement. Disabled options can hold the cursor but cannot be selected. After each
 * move, playTime is set to totalDelayTime and counted down by Update, which throttles movement.
 * Subclasses implement IsSelection and may override IsMoveOnto. LoadContent must run before input
 * or drawing, since the selector sprite and sounds are created there.
 */
namespace ValviVan.GameScreens {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;

    /// <summary>
    /// Base class for menus
    /// </summary>
    abstract class Menu : GameScreen
    {
        protected Texture2D background;
        private SpriteSheet menuSheet;
        private Sprite menu;
        private SpriteSheet selector;
        protected Sprite selectorSprite;
        private String backgroundPath;

        private SoundEffect menuMove1;
        private SoundEffect menuMove2;
        private SoundEffect menuSelect;

        protected Vector2[] choices;
        protected bool[] enabled;
        protected bool[] shown;
        /// <summary>
        /// Index into choices, enabled and shown; movement never moves it past either end of the
        /// list.
        /// </summary>
        protected int currentChoice;
        public TimeSpan playTime;
        public TimeSpan totalDelayTime;

        /// <summary>
        /// Movement is allowed only once the delay from the last move has fully run out; playTime
        /// may go below zero.
        /// </summary>
        private bool CanMove {
            get {
                return playTime <= TimeSpan.Zero;
            }
        }

        public Menu(int optionCount, String backgroundPath) {
            this.backgroundPath = backgroundPath;
            choices = new Vector2[optionCount];
            enabled = new bool[optionCount];
            for (int i = 0; i < enabled.Length; i++) {
                enabled[i] = true;
            }
            shown = new bool[optionCount];
            for (int i = 0; i < shown.Length; i++) {
                shown[i] = true;
            }
            // A 100 ms pause between cursor moves.
            totalDelayTime = new TimeSpan(0, 0, 0, 0, 100);
            playTime = TimeSpan.Zero;
            currentChoice = 0;
        }

        /// <summary>
        /// Disabling keeps an option reachable but blocks selecting it and skips IsMoveOnto on it;
        /// hiding, below, removes it from movement altogether.
        /// </summary>
        public void DisableOption(int i) {
            enabled[i] = false;
        }

        public void EnableOption(int i) {
            enabled[i] = true;
        }

        public void HideOptions(int i) {
            shown[i] = false;
        }

        public void ShowOptions(int i) {
            shown[i] = true;
        }

        public override void LoadContent() {
            this.menuSheet = Global.gameProperties.content.Load<SpriteSheet>("Menu/menu_frames");
            this.menu = new Sprite(menuSheet);
            this.menu.PlayAnimation("play");
            this.menu.Loop();
            
            this.selector = Global.gameProperties.content.Load<SpriteSheet>("Menu/selector_frames");
            this.selectorSprite = new Sprite(selector);

            menuMove1 = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/MenuHover_1");
            menuMove2 = menuMove1;
            menuSelect = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/MenuSelect_1");
        }

        /// <summary>
        /// Down is checked before up; a down move sets playTime, so an up press on the same frame
        /// is ignored.
        /// </summary>
        public override void HandleInput(InputState input) {
            if (input.IsMenuDown(ControllingPlayer) && CanMove) {
                if (NextValidSpot != null) {
                    MusicManager.PlaySound(menuMove1);
                    playTime = totalDelayTime;
                    selectorSprite.PlayAnimation("move");
                    currentChoice = (int)NextValidSpot;
                    if (enabled[currentChoice]) {
                        IsMoveOnto(currentChoice);
                    }
                }
            }
            if (input.IsMenuUp(ControllingPlayer) && CanMove) {
                if (PreviousValidSpot != null) {
                    MusicManager.PlaySound(menuMove2);
                    playTime = totalDelayTime;
                    selectorSprite.PlayAnimation("move");
                    currentChoice = (int)PreviousValidSpot;
                    if (enabled[currentChoice]) {
                        IsMoveOnto(currentChoice);
                    }
                }
            }
            // Selection is not throttled by CanMove and fires on any frame where the current
            // option is enabled.
            if (input.IsMenuSelect(ControllingPlayer) && enabled[currentChoice]) {
                MusicManager.PlaySound(menuSelect);
                IsSelection(currentChoice);
            }
        }

        /// <summary>
        /// Nearest shown option after the cursor, or null at the bottom, so movement stops there
        /// instead of wrapping.
        /// </summary>
        private int? NextValidSpot {
            get {
                for (int i = currentChoice+1; i < choices.Length; i++) {
                    if (shown[i]) {
                        return i;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Nearest shown option before the cursor, or null when none is shown above it.
        /// </summary>
        private int? PreviousValidSpot {
            get {
                for (int i = currentChoice-1; i >= 0; i--) {
                    if (shown[i]) {
                        return i;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps counting playTime down every frame, even when no move is pending.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            playTime -= gameTime.ElapsedGameTime;
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime) {
            // The looping menu animation is drawn only when a background path was given;
            // subclasses draw their own text and selector on top of it.
            if (this.backgroundPath != null) {
                this.menu.Draw(batch, Vector2.Zero, Color.White, 0.0f, Vector2.Zero, 1.0f);
            }
        }

        public abstract void IsSelection(int selection);

        /// <summary>
        /// Called after moving onto an enabled option; does nothing unless overridden.
        /// </summary>
        public virtual void IsMoveOnto(int selection) {

        }
    }
}
