/*
 * Reads the player's controller and keyboard input for a rhythm-timed game engine. It turns
 * presses into spell casts, penalties and ancient-call hits. HandleInput stores each frame's
 * InputState and fires the ancient call when every condition allows it; the timed handlers read
 * that stored state, so HandleInput must run first. HandleInputTimed latches an element and a
 * direction inside the window around big notes and casts once per window. Wind casts spend charges
 * that Update refills over time. ReportKill spawns hit effects, which Update prunes and Draw
 * renders, and LoadContent must run before ReportKill.
 */
namespace ValviVan.Engine {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;
    using ValviVan.GameScreens;

    /// <summary>
    /// Holds Input and Input-Related variables for the GameEngine
    /// 
    /// Some Logic does reside here
    /// </summary>
    class Input {

        /// <summary>
        /// One timed press expected during an ancient call, with the key or button that counts and
        /// whether it has already been credited.
        /// </summary>
        private class AncientCallAction {
            public Keys key;
            public Buttons button;
            /// <summary>
            /// Window in measure positions; when inputStartsAt is greater than inputEndsAt the
            /// window wraps past the end of the measure.
            /// </summary>
            public int inputStartsAt;
            public int inputEndsAt;
            public int noteIndex;
            /// <summary>
            /// Set once the press lands in the window, so each action is credited at most once
            /// toward EndAncientCall's ratio.
            /// </summary>
            public bool success;

            public AncientCallAction(Keys key, Buttons button, int start, int end, int noteIndex) {
                this.key = key;
                this.button = button;
                this.inputStartsAt = start;
                this.inputEndsAt = end;
                this.noteIndex = noteIndex;
            }
        }

        private const int STARTWINDCHARGES = 3;
        /// <summary>
        /// Fraction of BigNoteTime on each side of a big note during which timed input is accepted.
        /// </summary>
        public const float noteValueLeewayPerc = 0.3f;
        private const int MAXWINDCHARGES = 3;

        private GameEngine engineReference;

        public int windCharges { get; private set; }
        public bool ancientCallAllowed = true;
        
        /// <summary>
        /// True near a big note: if BigNoteTime is 500, input counts while the next big note is at
        /// most 150 away or the last one was at most 150 ago.
        /// </summary>
        public bool TakingInput {
            get {
                return (engineReference.rhythm.CTimeToNextBig <= engineReference.rhythm.BigNoteTime * noteValueLeewayPerc ||
                        engineReference.rhythm.CTimeFromLastBig <= engineReference.rhythm.BigNoteTime * noteValueLeewayPerc);
            }
        }

        public SoundEffect ancientcallSound;
        /// <summary>
        /// windRechargeTime runs only while a recharge cycle is active; chargeRegistered is the
        /// earliest timer value at which the next charge may be added.
        /// </summary>
        private TimeSpan windRechargeTime;
        private TimeSpan chargeRegistered;
        private int chargeTimeSeconds = 5;

        string[] spellTargetFilenames;
        SpriteSheet[] spellTargets;
        List<Sprite> effects;

        /// <summary>
        /// Pending ancient-call presses, filled by AddAncientCallTaker and emptied by
        /// EndAncientCall.
        /// </summary>
        private List<AncientCallAction> acQueue;
        
        /// <summary>
        /// Element and direction latched separately, so they may be pressed on different frames
        /// within one input window.
        /// </summary>
        private Element? element;
        private Direction? direction;
        /// <summary>
        /// Set after a cast so that a window allows only one cast; cleared once the window has
        /// passed.
        /// </summary>
        private bool hasCast;

        /// <summary>
        /// Latest state passed to HandleInput, read later by the timed handlers.
        /// </summary>
        private InputState currentInput;

        /// <summary>
        /// Constructs a new Input object
        /// </summary>
        /// <param name="engine">A reference to the GameEngine using this object</param>
        public Input(GameEngine engine)
        {
            engineReference = engine;
            acQueue = new List<AncientCallAction>();
            // Indexed by each Element's int value, which is also how spellTargets and ReportKill
            // look up sprite sheets.
            spellTargetFilenames = new string[Global.spellCount];

            spellTargetFilenames[(int)Element.EARTH] = "Engine/Spell/target_earth_frames";
            spellTargetFilenames[(int)Element.FIRE] = "Engine/Spell/target_fire_frames";
            spellTargetFilenames[(int)Element.WATER] = "Engine/Spell/target_water_frames";
            spellTargetFilenames[(int)Element.WIND] = "Engine/Spell/target_wind_frames";

            effects = new List<Sprite>();

            Reset();
        }

        /// <summary>
        /// Refills wind charges, stops the recharge timer, drops any latched element or direction
        /// and stops every live hit effect.
        /// </summary>
        public void Reset() {
            windCharges = STARTWINDCHARGES;
            windRechargeTime = TimeSpan.Zero;
            element = null;
            direction = null;

            for (int i = 0; i < effects.Count; i++) {
                effects[i].Stop();
            }
            effects.Clear();
        }

        /// <summary>
        /// Loads all necessary Content
        /// </summary>
        public void LoadContent() {
            ancientcallSound = Global.gameProperties.content.Load<SoundEffect>("AncientCall/AncientCall_2");
            // Loads one sprite sheet per filename, keeping the same Element index.
            spellTargets = new SpriteSheet[spellTargetFilenames.Length];
            for (int i = 0; i < spellTargetFilenames.Length; i++) {
                spellTargets[i] = Global.gameProperties.content.Load<SpriteSheet>(spellTargetFilenames[i]);
            }
        }

        public float EndAncientCall() {
            // Fraction of queued presses that were hit, so 3 hits out of 4 gives 0.75; clearing
            // the queue lets the next ancient call start empty.
            int successes = acQueue.Where((action) => action.success).Count();
            int total = acQueue.Count;
            acQueue.Clear();
            return (float)successes / (float)total;
        }

        public void AddAncientCallTaker(int startPos, int endPos, Keys key, Buttons button, int noteIndex) {
            acQueue.Add(new AncientCallAction(key, button, startPos, endPos, noteIndex));
        }

        /// <summary>
        /// Handles input from the passed InputState.
        /// Checks for the ancient call.
        /// </summary>
        /// <param name="input">The InputState to check</param>
        public void HandleInput(InputState input) {
            currentInput = input;
            // The ancient call fires only when requested, available, allowed, and the engine is
            // running in PLAY mode; every enemy removed from the map is then reported as a win.
            if (input.IsAncientCall(Global.controllingPlayer) && engineReference.ancientCallAvailable &&
                    ancientCallAllowed && engineReference.isRunning && engineReference.runMode == GameEngine.RunMode.PLAY) {
                MusicManager.PlaySound(ancientcallSound);
                engineReference.UseAncientCall();
                engineReference.ReportWin(engineReference.map.RemoveAll());
            }
        }


        /// <summary>
        /// Handles the player's input during a normal run of the song
        /// </summary>
        /// <param name="measurePos">The measure's position</param>
        public void HandleInputTimed(int measurePos) {
            // Stays null when HandleInput has not yet supplied a state, so nothing is pressed.
            Element? elem = null;
            Direction? dir = null;
            if (currentInput != null) {
                elem = currentInput.GetElementPressed(engineReference.ControllingPlayer);
                dir = currentInput.GetDirectionPressed(engineReference.ControllingPlayer);
            }

            // Inside the window, presses are latched and a cast fires once both are set. Outside
            // it, pressing an element and a direction on the same frame is a miss, unless the
            // element is wind and wind spells are not allowed.
            if (TakingInput) {
                if (!hasCast) {
                    if (!element.HasValue && elem.HasValue && engineReference.spellsAllowed[(int)elem.Value]) {
                        element = elem;
                    }
                    if (!direction.HasValue && dir.HasValue && engineReference.pathsAllowed[(int)dir.Value]) {
                        direction = dir;
                    }

                    if (direction.HasValue && element.HasValue) {
                        Cast(element.Value, direction.Value);
                        element = null; direction = null;
                        hasCast = true;
                    }
                }
                // Returning here keeps the latches and hasCast for the rest of the window; the
                // reset below runs only outside it.
                return;
            }
            else if( (dir != null && elem != null) &&
                     (engineReference.spellsAllowed[(int)Element.WIND] || elem != Element.WIND) ) {
                //player has failed
                engineReference.ReportLoss();
                engineReference.MissDamage();
                engineReference.ui.AvatarPlayAnimation("damage");
            }
            // Outside the window every latch is cleared, re-arming the next window for one new
            // cast.
            hasCast = false;
            elem = null; dir = null;
            element = null; direction = null;
        }

        /// <summary>
        /// Handles a player's input during an ancient call
        /// </summary>
        /// <param name="measurePos">The measure's position</param>
        /// <param name="ancientcall">The ancient call sequence</param>
        public void HandleInputTimedAC(int measurePos, AncientCall ancientcall) {
            //cycle through the targets to find hits
            foreach (AncientCallAction targ in acQueue) {
                // Matches either a normal window or a wrapped one; for start 14 and end 2,
                // positions 14 and up and 0 through 2 all count.
                if ((measurePos >= targ.inputStartsAt && measurePos <= targ.inputEndsAt) ||
                    (targ.inputStartsAt > targ.inputEndsAt && (measurePos >= targ.inputStartsAt || measurePos <= targ.inputEndsAt))) {
                    PlayerIndex somePlayer;
                    // Reads currentInput without a null check, unlike HandleInputTimed, so
                    // HandleInput must have run before this.
                    if (currentInput.IsNewButtonPress(targ.button, Global.controllingPlayer, out somePlayer) ||
                        currentInput.IsNewKeyPress(targ.key, Global.controllingPlayer, out somePlayer)) {
                        // Only the first hit in a window activates its note.
                        if (!targ.success) {
                            ancientcall.Activate(targ.noteIndex);
                            targ.success = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Things to do on the beat
        /// </summary>
        /// <param name="measurePos">The position in the measure</param>
        /// <param name="timeSig">The measure's time signature</param>
        /// <param name="ancientCall">The ancient call sequence</param>
        public void OnBeat(int measurePos, TimeSignature timeSig, AncientCall ancientCall) {
        }


        /// <summary>
        /// Casts a spell of the given element down the given path and shows the cast animation, or
        /// applies the miss penalty when the map returns null.
        /// </summary>
        public void Cast(Element elem, Direction dir) {



            // With no wind charges left the cast is dropped silently, with no penalty; otherwise a
            // charge is spent before the map is asked, even if the cast then fails.
            if( elem == Element.WIND) {
                if( windCharges <= 0) {
                    return;
                }
                windCharges--;
            }

            if (engineReference.map.CastSpell(elem, (int)dir) != null) {
                engineReference.ui.AvatarPlayAnimation("cast");
            }
            else {
                //player has failed
                engineReference.ReportLoss();
                engineReference.MissDamage();
                engineReference.ui.AvatarPlayAnimation("damage");
            }
        }

        public void ReportKill(Element elem, Direction dir, int beat) {
            Vector2 pos = engineReference.map.GetBeatSpot((int)dir, beat);
            // Places the element's target sprite at the map spot for that path and beat and plays
            // its hit animation.
            Sprite effect = new Sprite(spellTargets[(int)elem], pos);
            effect.PlayAnimation("hit");
            effects.Add(effect);
        }

        public void Update(GameTime gameTime) {
            // Recharge cycle: a cycle starts on the first frame with fewer than MAXWINDCHARGES. On
            // the cycle timer, charge i+1 is added once the timer reaches 5*(i+1) seconds while
            // the count equals i. Starting from 0 charges gives charges at 5, 10 and 15 seconds;
            // starting from 2 charges, the third arrives only at 15 seconds.
            if (windRechargeTime == TimeSpan.Zero) {
                if (windCharges < MAXWINDCHARGES) {
                    windRechargeTime += gameTime.ElapsedGameTime;
                    chargeRegistered = new TimeSpan(0, 0, chargeTimeSeconds);
                }
            }
            else {
                windRechargeTime += gameTime.ElapsedGameTime;
                for (int i = 0; i < MAXWINDCHARGES; i++) {
                    if (windCharges == i && windRechargeTime >= new TimeSpan(0, 0, chargeTimeSeconds * (i + 1)) && windRechargeTime >= chargeRegistered) {
                        windCharges++;
                        chargeRegistered = new TimeSpan(0, 0, chargeTimeSeconds * (i + 2)); 
                        break;
                    }
                }
                // Once the timer passes 15 seconds the cycle ends, and the next frame starts a new
                // one if charges are still below the maximum.
                if (windRechargeTime > new TimeSpan(0, 0, chargeTimeSeconds * MAXWINDCHARGES)) {
                    windRechargeTime = TimeSpan.Zero;
                    chargeRegistered = TimeSpan.Zero;
                }
            }
            // Walks backwards so that RemoveAt does not shift effects not yet checked.
            for (int i = effects.Count - 1; i >= 0; i--) {
                if (!effects[i].isPlaying) {
                    effects.RemoveAt(i);
                }
            }
        }

        public void Draw(SpriteBatch batch, GameTime gameTime) {
            foreach (Sprite s in effects) {
                // Draws into ScreenManager.alphabatch rather than the batch argument, with the
                // origin at the sprite's center, so the beat spot marks the effect's middle.
                s.Draw(ScreenManager.alphabatch, Color.White, 0, new Vector2(s.Width/2, s.Height/2), 1.0f);
            }
        }

    }
}
