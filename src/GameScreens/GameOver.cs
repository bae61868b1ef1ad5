/*
 * Shows a two-option game-over menu over a GameEngine screen. The first option restarts the level;
 * the second buys the game in trial mode or otherwise closes both this screen and the engine.
 * Selections do nothing until the wait passed in has been counted down by Update. If the trial
 * status changes while the screen is open, the whole game restarts.
 */
namespace ValviVan.GameScreens {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    class GameOver : Menu {

        private GameEngine caller;
        private TimeSpan wait;

        private bool wasTrial;

        /// <summary>
        /// Places both options at the horizontal center of the virtual screen, at heights 460 and
        /// 540.
        /// </summary>
        public GameOver(GameEngine caller, TimeSpan wait ) : base(2, "Menu/gameover_notext") {
            choices[0] = new Vector2(Global.gameProperties.virtualWidth / 2, 460);
            choices[1] = new Vector2(Global.gameProperties.virtualWidth / 2, 540);

            // Loads the base menu's sprites and sounds right away, so selectorSprite is ready
            // before the first Draw.
            LoadContent();

            this.wait = wait;
            this.caller = caller;

            // Remembers the trial status so Update can notice when it changes.
            this.wasTrial  = Global.IsTrial;
        }

        public override void LoadContent() {
            base.LoadContent();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime) {
            base.Draw(batch, gameTime);
            Global.gameProperties.gameFont.DrawString(batch, "GAME OVER", new Vector2(Global.gameProperties.virtualWidth / 2 + 80, 200), 1.7f, BitmapFont.Justification.CENTER, Color.White);
            Global.gameProperties.gameFont.DrawString(batch, "YOUR TREE WAS DESTROYED", new Vector2(Global.gameProperties.virtualWidth / 2 + 80, 320), 1.0f, BitmapFont.Justification.CENTER, Color.White);

            Global.gameProperties.gameFont.DrawString(batch, "REPLAY LEVEL", choices[0] + new Vector2(80, 0), 1.0f, BitmapFont.Justification.CENTER, Color.White);

            string text = "RETURN TO MENU";

            // Label priority: trial shows BUY GAME; otherwise a non-infinite run shows level
            // select and an infinite run shows menu. Both non-trial labels lead to the same exit
            // in IsSelection.
            if (!caller.IsInfinite) {
                text = "RETURN TO LEVEL SELECT";
            }

            if (Global.IsTrial) {
                text = "BUY GAME";
            }

            Global.gameProperties.gameFont.DrawString(batch, text, choices[1] + new Vector2(80, 0), 1.0f, BitmapFont.Justification.CENTER, Color.White);

            string currentChoiceText = "";
            if (currentChoice == 0) {
                currentChoiceText = "REPLAY LEVEL";
            }
            if (currentChoice == 1) {
                currentChoiceText = text;
            }

            // Puts the selector just left of the centered label: the option's X, minus the
            // selector width, half the label width and 10, then shifted by the same 80 used for
            // the text and raised 20.
            this.selectorSprite.Draw(batch,
                                     new Vector2(choices[currentChoice].X - this.selectorSprite.Width - Global.gameProperties.gameFont.GetStringWidth(currentChoiceText, 1.0f) / 2 - 10,
                                                choices[currentChoice].Y) + new Vector2(80, -20), Color.White, 0, Vector2.Zero, 1.0f);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (wait > TimeSpan.Zero) {
                wait -= gameTime.ElapsedGameTime;
            }

            // A change of trial status, for example after a purchase, closes this screen and
            // restarts the game.
            if (wasTrial != Global.IsTrial) {
                this.ExitScreen();
                Global.game.Restart();
            }

            wasTrial = Global.IsTrial;
        }

        public override void IsSelection(int selection) {
            // Selections made before the wait runs out are ignored, although Menu still plays the
            // select sound.
            if (wait <= TimeSpan.Zero) {
                switch (selection) {
                    case 0:
                        caller.ResetTrivial();
                        this.ExitScreen();
                        break;
                    case 1:
                        if (Global.IsTrial) {
                            Game1.TryBuy();
                        }
                        else {
                            // Closes the engine screen as well as this one, leaving whatever
                            // screen lies beneath both.
                            caller.ExitScreen();
                            this.ExitScreen();
                        }
                        break;
                }
            }
        }
    }
}
