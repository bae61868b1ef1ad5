/*
 * A call-and-response screen. Prepare picks one random input per beat of the time signature.
 * ReportBeat, given positions within the measure, walks a stage counter that advances each time
 * the measure's end is reached. During stage 1 the notes play one per beat as enemy notes and
 * their icons pulse. Once stage 3 begins, the first return to the starting position hands the
 * input results to the map, resumes the engine and exits. Prepare must run before Update or Draw,
 * since both read the notes list it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;
namespace ValviVan.GameScreens
{
    class AncientCall : GameScreen
    {
        private class AncientCallAction {
            public Keys key;
            public Buttons button;
            public string keyGraphicName;
            public string buttonGraphicName;
            public Texture2D keyGraphic;
            public Texture2D buttonGraphic;
            /// <summary>
            /// Static and shared by every action; each constructor call resets it to 300 ms, and
            /// Note.Play copies it to start a pulse.
            /// </summary>
            public static TimeSpan buttonAnimationTimeTotal;

            public AncientCallAction(Keys key, Buttons button, string keyGraphic, string buttonGraphic) {
                this.key = key;
                this.button = button;
                this.keyGraphicName = keyGraphic;
                this.buttonGraphicName = buttonGraphic;
                buttonAnimationTimeTotal = new TimeSpan(0, 0, 0, 0, 300);
                LoadContent();
            }

            public void LoadContent() {
                keyGraphic = Global.gameProperties.content.Load<Texture2D>(keyGraphicName);
                buttonGraphic = Global.gameProperties.content.Load<Texture2D>(buttonGraphicName);

            }

            /// <summary>
            /// Draws the icon twice, the second copy enlarged by the fraction of pulse left: with
            /// 150 of 300 ms remaining at scale 1 it is drawn at 1.5, and at zero it coincides with
            /// the first.
            /// </summary>
            public void Draw(SpriteBatch batch, TimeSpan buttonAnimationTime, Vector2 position, float scale, bool isXbox) {
                Texture2D g = keyGraphic;
                if (isXbox) g = buttonGraphic;
                batch.Draw(g, position, null, Color.White, 0f, new Vector2(g.Width / 2, g.Height / 2), scale, SpriteEffects.None, 0f);
                batch.Draw(g, position, null, Color.White, 0f, new Vector2(g.Width / 2, g.Height / 2), scale + (float)(buttonAnimationTime.TotalMilliseconds / buttonAnimationTimeTotal.TotalMilliseconds), SpriteEffects.None, 0f);
            }
        }

        private class Note {
            AncientCallAction action;
            /// <summary>
            /// Position of the chosen action in the actions array, passed on to EnemyNoteAC.
            /// </summary>
            public int index;
            public TimeSpan buttonAnimationTime;
            public Note(int index, AncientCallAction action) {
                this.action = action;
                this.index = index;
            }

            public void Play() {
                buttonAnimationTime = AncientCallAction.buttonAnimationTimeTotal;
            }

            /// <summary>
            /// Counts the pulse down by elapsed time and clamps at zero, so the second icon never
            /// shrinks below base scale.
            /// </summary>
            public void Update(GameTime gameTime) {
                if (buttonAnimationTime > TimeSpan.Zero) {
                    buttonAnimationTime -= gameTime.ElapsedGameTime;
                    if (buttonAnimationTime < TimeSpan.Zero) buttonAnimationTime = TimeSpan.Zero;
                }
            }

            public void Draw(SpriteBatch batch, Vector2 position, float scale, bool isXbox) {
                action.Draw(batch, buttonAnimationTime, position, scale, isXbox);
            }
        }
        Texture2D background;
        AncientCallAction[] actions;
        List<Note> notes;
        public GameEngine engineReference;
        public int stage;
        public int measureStart;
        

        public AncientCall(GameEngine engineReference) {
            this.engineReference = engineReference;
            actions = new AncientCallAction[]{
                new AncientCallAction(Keys.A, Buttons.DPadLeft, @"Generic/akey", @"Generic/left"),
                new AncientCallAction(Keys.W, Buttons.DPadUp, @"Generic/wkey", @"Generic/up"),
                new AncientCallAction(Keys.D, Buttons.DPadRight, @"Generic/dkey", @"Generic/right"),
                new AncientCallAction(Keys.X, Buttons.DPadDown, @"Generic/xkey", @"Generic/down"),
                new AncientCallAction(Keys.J, Buttons.X, @"Generic/jkey", @"Generic/x"),
                new AncientCallAction(Keys.I, Buttons.Y, @"Generic/ikey", @"Generic/y"),
                new AncientCallAction(Keys.L, Buttons.B, @"Generic/lkey", @"Generic/b"),
                new AncientCallAction(Keys.K, Buttons.A, @"Generic/kkey", @"Generic/a"),
            };
        }

        public void Prepare(TimeSignature sig) {
            notes = new List<Note>();
            for (int i = 0; i < sig.beats; i++) {
                // Next with the array length yields 0 to 7, so the same action may repeat.
                int n = Global.gameProperties.random.Next(actions.Length);
                notes.Add(new Note(n, actions[n]));
            }
            
            stage = 0;
            // -1 marks the start as unknown until the first ReportBeat records it.
            measureStart = -1;
        }

        public override void LoadContent() {
            background = Global.gameProperties.content.Load<Texture2D>(@"AncientCall/background");
        }

        public override void HandleInput(InputState input)
        {
            engineReference.input.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            engineReference.input.Update(gameTime);
            engineReference.rhythm.Update(gameTime, this);
            foreach (Note n in notes) {
                n.Update(gameTime);
            }
        }

        public void ReportBeat(int measurePos, int noteValue, TimeSignature timeSignature) {
            // The test on measurePos - 1 fires at 1, 1 + stride, and so on: with measureSize 16
            // and 4 beats the stride is 4, so positions 1, 5, 9 and 13 play notes 0 to 3, e.g.
            // position 5 gives (5 - 1) / 4 = 1.
            int stride = engineReference.rhythm.measureSize / timeSignature.beats;
            if (measureStart == -1)
                measureStart = measurePos;
            if (stage == 1 && (measurePos - 1) % stride == 0) {
                engineReference.rhythm.EnemyNoteAC(notes[(measurePos - 1) / stride].index);
                notes[(measurePos - 1) / stride].Play();
            }
            // Advancing only at the measure's last position makes stages 1 and 2 each one full
            // measure long.
            if (measurePos == engineReference.rhythm.measureSize) {
                if (stage == 0) stage = 1;
                else if (stage == 1) stage = 2;
                else if (stage == 2) stage = 3;
            }
            // Checked after the advance, so if the starting position was the measure's last, the
            // screen ends in the same call that enters stage 3.
            if (stage == 3 && measurePos == measureStart) {
                engineReference.map.AncientCallResults(engineReference.input.EndAncientCall());
                engineReference.Resume();
                ExitScreen();
            }
        }

        /// <summary>
        /// noteIndex indexes the notes list, not the actions array; values outside the list throw.
        /// </summary>
        public void Activate(int noteIndex) {
            engineReference.rhythm.EnemyNoteAC(notes[noteIndex].index);
            notes[noteIndex].Play();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            batch.Draw(background, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), Color.White);

            for (int i = 0; i < notes.Count; i++) {
                // Notes sit 80 units apart from x 880 at y 510, and false selects the keyboard
                // icons.
                notes[i].Draw(batch, new Vector2(880 + 80*i, 510), 1f, false);
            }
        }
    }
}
