/*
 * A pause popup over the running game. It shows either a five-row menu or, when showInstructions
 * is set, a page-through sequence of instruction textures that slide in from above. Every Update
 * pauses the music, and each exit goes through ExitScreen, which resumes the engine first. The
 * instruction textures and their vertical position are static, so all Pause instances share them,
 * and SetInstructions must run before a Pause with instructions is shown. A special pause draws
 * nothing, ignores selections and closes on the first Update in which the game is active and, on
 * Xbox, the controlling gamepad is connected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace ValviVan.GameScreens
{
    class Pause : Menu
    {
        public static List<Texture2D> instructions { get; private set; }//if a transparent texture, it will not wipe the background

        /// <summary>
        /// Replaces the shared texture list and, when it is not null, parks the slide position half
        /// the first page's height above the top, so that page's bottom edge sits at y 0. Height/2
        /// is integer division: a 301 px page gives -150.
        /// </summary>
        public static void SetInstructions(List<Texture2D> instructions)
        {
            Pause.instructions = instructions;

            if (instructions != null)
                instructionPos = -instructions[0].Height / 2;
        }

        /// <summary>
        /// At 60 frames per second one frame moves the page about 16.7 px.
        /// </summary>
        private const float instructionSpeed = 1000f;//pixels per second
        
        private const int RESUME = 0;
        private const int RESTART = 1;
        private const int OPTIONS = 2;
        private const int HELP = 3;
        private const int MAINMENU = 4;
        public BitmapFontAnimation[] options;

        private bool isSpecialPause;
        public bool showInstructions;
        /// <summary>
        /// Screen y of the current page's centre. It is static, so a new Pause starts from wherever
        /// the last slide-out stopped.
        /// </summary>
        static float instructionPos;
        /// <summary>
        /// Set when the player leaves the instructions; Update then slides the page up and exits
        /// once it is off-screen.
        /// </summary>
        bool instructionOff;
        int currentInstruction;
        SoundEffect instructAdvance;

        /// <summary>
        /// Popup with five rows and a null background argument; rows are centred horizontally, 120
        /// px apart from y 250.
        /// </summary>
        public Pause(bool isSpecialPause, bool showInstructions) : base(5, null)
        {
            IsPopup = true;
            this.isSpecialPause = isSpecialPause;
            this.showInstructions = showInstructions;
            currentInstruction = 0;

            choices[0] = new Vector2(Global.gameProperties.virtualWidth / 2, 250);
            choices[1] = new Vector2(Global.gameProperties.virtualWidth / 2, 370);
            choices[2] = new Vector2(Global.gameProperties.virtualWidth / 2, 490);
            choices[3] = new Vector2(Global.gameProperties.virtualWidth / 2, 610);
            choices[4] = new Vector2(Global.gameProperties.virtualWidth / 2, 730);

            options = new BitmapFontAnimation[choices.Length];
            options[RESUME] = new WiggleText(Global.gameProperties.gameFont, "RESUME", new System.TimeSpan(0, 0, 0, 0, 140), new System.TimeSpan(0, 0, 0, 0, 40));
            options[RESTART] = new WiggleText(Global.gameProperties.gameFont, "RESTART LEVEL", new System.TimeSpan(0, 0, 0, 0, 140), new System.TimeSpan(0, 0, 0, 0, 40));
            options[OPTIONS] = new WiggleText(Global.gameProperties.gameFont, "OPTIONS", new System.TimeSpan(0, 0, 0, 0, 140), new System.TimeSpan(0, 0, 0, 0, 40));
            options[HELP] = new WiggleText(Global.gameProperties.gameFont, "HELP", new System.TimeSpan(0, 0, 0, 0, 140), new System.TimeSpan(0, 0, 0, 0, 40));
            options[MAINMENU] = new WiggleText(Global.gameProperties.gameFont, "MAIN MENU", new System.TimeSpan(0, 0, 0, 0, 140), new System.TimeSpan(0, 0, 0, 0, 40));
        }

        public override void LoadContent()
        {
            instructAdvance = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/InstructionsAdvance");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Runs on every Update, not just once, for as long as this screen is updated.
            MusicManager.PauseMusic();

            if (showInstructions)
            {
                if (instructionOff)
                {
                    // Slide-out moves the page up and exits once its centre is more than half the
                    // current page's height above the top, so the whole page is off-screen.
                    instructionPos -= instructionSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (instructionPos < -instructions[currentInstruction].Height / 2)
                        ExitScreen();
                }
                else
                {
                    // Slide-in moves the page down until its centre reaches mid-screen, clamped so
                    // it stops exactly there; with a virtual height of 1080 that is y 540.
                    if (instructionPos < Global.gameProperties.virtualHeight / 2)
                    {
                        instructionPos += instructionSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (instructionPos > Global.gameProperties.virtualHeight / 2)
                            instructionPos = Global.gameProperties.virtualHeight / 2;
                    }
                }
            }

            for (int i = 0; i < options.Length; i++)
                if (options[i] != null) options[i].Update(gameTime);

            // Normal pauses do nothing here; only isSpecialPause leads to ExitScreen.
            if (Global.game.IsActive && (!Global.IsXBox || GamePad.GetState(Global.controllingPlayer).IsConnected))
            {

                if (isSpecialPause && (!Global.IsXBox || GamePad.GetState(Global.controllingPlayer).IsConnected))
                    ExitScreen();
            }
        }

        public override void ExitScreen()
        {
            // Resumes the engine before the base removes the screen, so every way out of the
            // pause, including RESTART and MAINMENU, resumes it.
            Global.gameProperties.engineReference.Resume();
            base.ExitScreen();
        }

        public override void HandleInput(InputState input)
        {
            // With instructions showing, base menu navigation and selection are bypassed;
            // left/right and select page through the textures instead.
            if (!showInstructions)
                base.HandleInput(input);
            else
            {
                if (input.IsMenuLeft(ControllingPlayer))
                {
                    // Paging stops at the first and last pages, and the advance sound plays only
                    // when the page actually changes.
                    currentInstruction--;
                    if (currentInstruction < 0)
                        currentInstruction = 0;
                    else
                        MusicManager.PlaySound(instructAdvance);
                }
                if (input.IsMenuRight(ControllingPlayer))
                {
                    currentInstruction++;
                    if (currentInstruction >= instructions.Count)
                        currentInstruction = instructions.Count - 1;
                    else
                        MusicManager.PlaySound(instructAdvance);
                }
                // Select moves forward like right, but on the last page it starts the slide-out
                // instead of staying put.
                if (input.IsMenuSelect(ControllingPlayer))
                {
                    currentInstruction++;
                    if (currentInstruction >= instructions.Count)
                    {
                        currentInstruction = instructions.Count - 1;
                        instructionOff = true;
                    }
                    else
                        MusicManager.PlaySound(instructAdvance);
                }
            }

            // Pause or cancel closes the instructions by starting the slide-out, which exits later
            // in Update; without instructions it exits at once.
            if (input.IsPauseGame(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer))
            {
                if (showInstructions)
                    instructionOff = true;
                else
                    ExitScreen();
            }
        }

        public override void IsSelection(int selection)
        {
            // A special pause ignores every selection.
            if (!isSpecialPause)
            {
                if (selection == RESUME)
                {
                    ExitScreen();
                }
                else if (selection == RESTART)
                {
                    // ExitScreen runs first, resuming the engine, and then the level is reset
                    // through ResetTrivial.
                    ExitScreen();
                    Global.gameProperties.engineReference.ResetTrivial();
                }
                else if (selection == OPTIONS)
                {
                    Global.gameProperties.screenManager.AddScreen(new OptionsMenu(true), ControllingPlayer);
                }
                else if (selection == MAINMENU)
                {
                    // forcequit is set only outside infinite mode and trial; then both the pause
                    // and the engine's own screen exit.
                    if (!Global.gameProperties.engineReference.IsInfinite && !Global.IsTrial)
                        Global.forcequit = true;
                    ExitScreen();
                    Global.gameProperties.engineReference.ExitScreen();
                }
                else if (selection == HELP)
                {
                    Global.gameProperties.screenManager.AddScreen(new HelpScreen(), ControllingPlayer);
                }
            }
        }

        public override void IsMoveOnto(int selection)
        {
            options[selection].Animate();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            if (isSpecialPause)
                return;

            // Half-transparent black over the whole virtual screen, drawn beneath the selector and
            // the menu.
            batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), new Color(0f, 0f, 0f, .5f));

            // The selector sits left of the centred label by half the label's width at scale 1,
            // plus 180 px, plus the sprite's own width. It is drawn even while instructions show.
            selectorSprite.Draw(batch, new Vector2(choices[currentChoice].X - selectorSprite.Width - Global.gameProperties.gameFont.GetStringWidth(options[currentChoice].text, 1) / 2 - 180, choices[currentChoice].Y - selectorSprite.Height / 2), Color.White, 0f, Vector2.Zero, 1f);

            // The instruction page replaces the menu, centred horizontally with its centre at
            // instructionPos.
            if (showInstructions)
                batch.Draw(instructions[currentInstruction], new Vector2(Global.gameProperties.virtualWidth / 2, instructionPos) - new Vector2(instructions[currentInstruction].Width / 2, instructions[currentInstruction].Height / 2), Color.White);
            else
            {
                base.Draw(batch, gameTime);
                for (int i = 0; i < options.Length; i++)
                    if (shown[i])
                        DrawOption(batch, i);
            }
        }

        private void DrawOption(SpriteBatch batch, int index)
        {
            // Labels are drawn at 1.5 scale, centre-justified on the row's x and raised by half
            // the font height.
            float titleScale = 1.5f;

            Color color = Color.White;
            // Disabled rows are drawn at 60% alpha.
            if (!enabled[index])
                color = new Color(1f, 1f, 1f, .6f);

            options[index].Draw(batch, choices[index] + new Vector2(0, -Global.gameProperties.gameFont.Height / 2), titleScale, BitmapFont.Justification.CENTER, color);
        }
    }
}
