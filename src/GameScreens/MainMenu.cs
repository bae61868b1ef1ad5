/*
 * A seven-entry main menu built on Menu. The constructor lays out the choice positions and one
 * wiggling label per entry. Update handles per-frame state: storage device, one-time title-safe
 * calibration, forced quit, the trial lock on INFINITE and menu music. IsSelection turns the
 * chosen index into a new screen or an exit. The played flag is set when the music starts and
 * cleared whenever a game is launched and the music stopped, so the loop restarts once the menu is
 * uncovered again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Media;
using ValviVan.Engine;


namespace ValviVan.GameScreens
{
    class MainMenu : Menu
    {
        /// <summary>
        /// These index into choices, options and enabled, so they must stay 0 to 6 to match the
        /// count 7 passed to the base.
        /// </summary>
        private const int STORY = 0;
        private const int INFINITE = 1;
        private const int HIGHSCORES = 2;
        private const int OPTIONS = 3;
        private const int CREDITS = 4;
        private const int HELP = 5;
        private const int EXIT = 6;
        public static Song mainMenuMusic;

        public BitmapFontAnimation[] options;

        public MainMenu()
            : base(7, "Menu/bg")
        {
            TransitionOffTime = new TimeSpan(0, 0, 0, 0, 500);

            // Entries stand 120 units apart, from y 200 to 920, at x 980.
            choices[0] = new Vector2(980, 200);
            choices[1] = new Vector2(980, 320);
            choices[2] = new Vector2(980, 440);
            choices[3] = new Vector2(980, 560);
            choices[4] = new Vector2(980, 680);
            choices[5] = new Vector2(980, 800);
            choices[6] = new Vector2(980, 920);
            options = new BitmapFontAnimation[choices.Length];
            // Every label shares the same font and the same pair of timings.
            options[0] = new WiggleText(Global.gameProperties.gameFont, "STORY", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[1] = new WiggleText(Global.gameProperties.gameFont, "INFINITE", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[2] = new WiggleText(Global.gameProperties.gameFont, "HIGH SCORES", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[3] = new WiggleText(Global.gameProperties.gameFont, "OPTIONS", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[4] = new WiggleText(Global.gameProperties.gameFont, "CREDITS", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[5] = new WiggleText(Global.gameProperties.gameFont, "HELP", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[6] = new WiggleText(Global.gameProperties.gameFont, "EXIT", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
        }

        /// <summary>
        /// Runs on first use of the type, so Global.gameProperties.content must already hold the
        /// content manager, which Game1.Initialize assigns.
        /// </summary>
        static MainMenu()
        {
            mainMenuMusic = Global.gameProperties.content.Load<Song>("Menu/Audio/MainMenuLoop");
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }
        bool played = false;
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!Global.storageDeviceSet) Profile.SetStorageDevice(ControllingPlayer.Value);
            // titleSafeSet is raised before the screen is added, so calibration is pushed only
            // once, and only after config has loaded and while this screen has focus.
            if (!otherScreenHasFocus && Global.configLoaded && !Config.titleSafeSet)
            {
                Config.titleSafeSet = true;
                Global.gameProperties.screenManager.AddScreen(new TitleSafeCalibration(true), ControllingPlayer);
            }
            // The flag is cleared first so the return to the title screen happens once; the loop
            // waits for any stop in progress before starting a new one.
            if (Global.forcequit)
            {
                Global.forcequit = false;
                this.ExitScreen();
                while (Game1.syncManager.isStopping());
                Game1.syncManager.stop(null, false);
                Global.gameProperties.screenManager.AddScreen(new TitleScreen(), null);
            }
            for (int i = 0; i < options.Length; i++)
            {
                options[i].Update(gameTime);
            }
            // Re-evaluated every frame from Guide.IsTrialMode, so INFINITE unlocks as soon as
            // trial mode ends.
            if (Global.IsTrial)
            {
                this.DisableOption(INFINITE);
            }
            else
            {
                this.EnableOption(INFINITE);
            }
            // Starts the music once while uncovered; played stays true until a game launch clears
            // it.
            if (!played && !coveredByOtherScreen)
            {
                played = true;
                MusicManager.PlayMusic(mainMenuMusic);
            }

        }

        /// <summary>
        /// Handles input for thet exit button.
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Unlike the forced-quit path, stop is called here without waiting for a stop in
            // progress.
            if (input.IsMenuCancel(ControllingPlayer))
            {
                this.ExitScreen();
                Game1.syncManager.stop(null, false);
                Global.gameProperties.screenManager.AddScreen(new TitleScreen(), null);
            }
        }

        /// <summary>
        /// Does what it says. The meat.
        /// </summary>
        /// <param name="selection"></param>
        public override void IsSelection(int selection)
        {
            switch (selection)
            {
                case STORY:
                    // Trial mode bypasses the story menu and starts level 0 directly.
                    if (Global.IsTrial)
                    {
                        StoryMenu.PlayLevel(0);
                        MusicManager.Stop();
                        played = false;
                    }
                    else
                    {
                        Global.gameProperties.screenManager.AddScreen(new StoryMenu(), ControllingPlayer);
                    }
                    break;

                case INFINITE:
                    LoaderScreen loader = new LoaderScreen();
                    GameEngine ge = new GameEngine(Config.playSong);
                    ge.loaderScreen = loader;
                    // The 1 and 8 are passed to SetEnemies as given.
                    ge.SetEnemies(Config.toggleEnemyStates, 1, 8);
                    ge.SetPaths(Config.togglePathStates);
                    ge.SetSpells(Config.toggleSpellStates);
                    Global.gameProperties.screenManager.AddScreen(ge, ControllingPlayer);
                    // The loader is added after the engine so it is the screen Peek returns;
                    // Game1.Update skips sprite updates while a LoaderScreen is on top.
                    Global.gameProperties.screenManager.AddScreen(loader, ControllingPlayer);
                    MusicManager.Stop();
                    played = false;
                    break;

                case HIGHSCORES:
                    Global.gameProperties.screenManager.AddScreen(new HighScores(), ControllingPlayer);
                    break;

                case OPTIONS:
                    Global.gameProperties.screenManager.AddScreen(new OptionsMenu(false), ControllingPlayer);
                    break;

                case CREDITS:
                    //show credits screen
                    Global.gameProperties.screenManager.AddScreen(new CreditsScreen(), ControllingPlayer);
                    break;
                case HELP:
                    Global.gameProperties.screenManager.AddScreen(new HelpScreen(), ControllingPlayer);
                    break;
                // In trial mode EXIT replaces the menu with a buy screen; otherwise the game exits
                // through the delegate passed to stop.
                case EXIT:
                    if (Global.IsTrial)
                    {
                        this.ExitScreen();
                        Global.gameProperties.screenManager.AddScreen(new BuyScreen(true), ControllingPlayer);
                    }
                    else
                    {
                        while (Game1.syncManager.isStopping());
                        Game1.syncManager.stop(new DalriNo.AfterStopDelegate(Global.game.Exit), true);
                    }
                    break;
            }
        }

        public override void IsMoveOnto(int selection)
        {
            options[selection].Animate();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            base.Draw(batch, gameTime);

            // The selector sits 30 units left of the option plus its own width, raised by a
            // quarter of its height.
            selectorSprite.Draw(batch, new Vector2(choices[currentChoice].X - selectorSprite.Width - 30, choices[currentChoice].Y - selectorSprite.Height / 4), Color.White, 
                0, Vector2.Zero, 1f);
            for(int i = 0; i < options.Length; i++){
                DrawOption(batch, i);
            }

            if (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.TransitionOff)
            {
                // While fading, a black overlay with alpha 1 - TransitionAlpha covers the screen:
                // a TransitionAlpha of 0.25 gives 0.75 black.
                batch.Draw(Global.gameProperties.white,
                           new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight),
                           new Color(0, 0, 0, 1 - TransitionAlpha));
            }
            string warn = "";
            // Only one warning shows, in priority order: missing privileges, then no signed-in
            // gamer, then no gamer with Live access.
            if (Global.insufficientPrivileges)
            {
                warn = "WARNING: INSUFFICIENT GAMER PRIVILEGES. CANNOT SAVE DATA OR SUBMIT SCORES.";
            }
            else
            {
                if (Gamer.SignedInGamers.Count == 0)
                {
                    warn = "WARNING: NO GAMER SIGNED IN. CANNOT SUBMIT SCORES.";
                }
                else
                {
                    bool isSignedIn = false;
                    for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                        if (Gamer.SignedInGamers[i].IsSignedInToLive)
                            isSignedIn = true;
                    if (!isSignedIn)
                        warn = "WARNING: NO SIGNED-IN GAMER HAS LIVE ACCESS. CANNOT SUBMIT SCORES.";
                }
            }
            // An empty string means no warning; the text is centred at y 100 at half scale.
            if (warn != "")
            {
                Global.gameProperties.gameFont.DrawString(batch, warn,
                        new Vector2(Global.gameProperties.virtualWidth / 2, 100),
                        0.5f, BitmapFont.Justification.CENTER, Color.White);
            }
        }

        private void DrawOption(SpriteBatch batch, int index)
        {
            float scl = 1.7f;
            
            Color color = Color.White;

            if (!enabled[index])
            {
                // Disabled entries, such as INFINITE in trial mode, draw at 0.6 alpha.
                color = new Color(1f, 1f, 1f, 0.6f);
            }
            // Shifted 10 units right of the choice point and up by half the font height, which
            // centres the line on the choice's Y.
            options[index].Draw(batch, choices[index] + new Vector2(10, -(Global.gameProperties.gameFont.Height / 2)),
                scl, BitmapFont.Justification.LEFT, color);
        }
    }
}
