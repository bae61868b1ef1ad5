/*
 * Runs one play session of the rhythm game as a screen: it owns the background, input, map, rhythm
 * and UI components, passes them the screen's input, update and draw calls, and keeps the shared
 * score, health, chain and timer state they report into through public methods. LoadContent starts
 * a worker thread that loads sounds, textures and each component; Update notices when that thread
 * has stopped, resets the session and runs a countdown before the song plays. While playing, enemy
 * hits and misses drain health and kills feed a star rank. When a story song ends the level is
 * completed and progress saved; in infinite mode songs follow one another until health runs out,
 * then a summary, local high-score entry and global leaderboard follow before the screen exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using ValviVan.Engine;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Audio;

namespace ValviVan.GameScreens
{
    class GameEngine : GameScreen
    {
        /// <summary>
        /// Health that ResetTrivial restores; Damage subtracts from it and ends the run at zero.
        /// MISSDAMAGE is what each counted miss costs.
        /// </summary>
        public const int TIKIHEALTHSTART = 1000;
        public const int TIKIHEALTHMAX = 1000;
        public const int MISSDAMAGE = 25;

        /// <summary>
        /// Screen phases. Story play moves from PLAY to LEVELCOMPLETE when the song ends; infinite
        /// play moves to LEVELSUMMARY when health reaches zero, then to HIGHSCORES if the run
        /// placed in the local table or straight to GLOBALHIGHSCORES, from which a menu press
        /// exits.
        /// </summary>
        public enum RunMode
        {
            PLAY,
            LEVELCOMPLETE,
            LEVELSUMMARY,
            HIGHSCORES,
            GLOBALHIGHSCORES
        };
        public RunMode runMode = RunMode.PLAY;

        public bool isPaused;
        /// <summary>
        /// True only once the countdown has started the song and no pause is active; Stop clears
        /// the pause flag without clearing isStarted, so this stays true after a level ends and
        /// lets the end-of-level timers keep running.
        /// </summary>
        public bool isRunning { get { return !isPaused && isStarted; } }

        public Background background { get; private set; }
        public Input input { get; private set; }
        public Map map { get; private set; }
        public Rhythm rhythm { get; private set; }
        public Ui ui { get; private set; }

        /// <summary>
        /// Delay after the level ends before the overlays, sounds and continue input apply (2 s),
        /// and, for story levels, before the screen exits on its own (5 s).
        /// </summary>
        TimeSpan timeToShowText = new TimeSpan(0, 0, 0, 2);
        TimeSpan timeToQuitStory = new TimeSpan(0, 0, 0, 5);
        /// <summary>
        /// Counted up by Update in any mode other than PLAY; zeroed by ResetTrivial.
        /// </summary>
        TimeSpan timeSinceLevelEnd = new TimeSpan(0);
        Thread loaderThread;
        /// <summary>
        /// Indexed by countdown: 3 shows nothing, 2 "READY?", 1 "SET...", 0 "GO!"; values outside
        /// the array draw no text.
        /// </summary>
        String[] countdownText = new String[] { "GO!", "SET...", "READY?", "" };
        /// <summary>
        /// Must be assigned before LoadContent, since the loader thread reports progress to it
        /// without a null check; Update checks it for null only when telling it the load is done.
        /// </summary>
        public LoaderScreen loaderScreen;
        /// <summary>
        /// When true, Update treats the load as finished even if no loader thread has stopped; it
        /// is cleared there.
        /// </summary>
        bool justLoaded;
        /// <summary>
        /// Set by ShowInstructions so the first Update after loading opens a pause showing the
        /// instructions.
        /// </summary>
        bool doInstruction;
        /// <summary>
        /// Gates HandleInput, Draw and most of Update until the loader thread has finished.
        /// </summary>
        bool loaderDone;

        SoundEffect damage1, damage2, damage3;
        SoundEffect selfDamage1, selfDamage2, selfDamage3, selfDamage4;
        SoundEffect enemySpread;
        SoundEffect highscoreSound, levelComplete, levelFail;

        SoundEffect highscoreSound2;

        Texture2D star, nostar;

        /// <summary>
        /// Null means infinite mode; otherwise a story level number.
        /// </summary>
        public int? currentLevel;
        public bool IsInfinite { get { return currentLevel == null; } }

        /// <summary>
        /// Set by a menu press on the level-complete overlay so Update exits without waiting out
        /// timeToQuitStory.
        /// </summary>
        bool endLevelOverride = false;

        /// <summary>
        /// Session tallies reset by ResetTrivial: kills from ReportWin, hits from EnemyDamage,
        /// flubs from MissDamage; notes is read for the infinite-mode score but not counted in this
        /// class.
        /// </summary>
        public int kills, notes, flubs, hits;

        // 0 = no stars... level is failed
        // 1 = 1 star
        // 2 = 2 stars
        // 3 = 3 stars
        public int Rank
        {
            get
            {
                // Kills minus flubs as a percentage of kills plus hits. Example: 8 kills, 2 hits
                // and 1 flub give value 10 and 80 − 10 = 70, so 2 stars. Flubs are not in the
                // divisor, so enough misses push the percentage below zero. With no kills and no
                // hits the divisor is zero, value is infinite and the percentage NaN, so every
                // comparison fails and the rank is 0.
                float value = 100f / (kills + hits);
                float percentage = (kills * value) - (flubs * value);
                if (percentage >= 75)
                    return 3;
                if (percentage > 50)
                    return 2;
                if (percentage > 25)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Null until ResetTrivial sets it to zero, which happens once loading finishes.
        /// </summary>
        public int? score { get; private set; }

        public bool HasScore { get { return score != null; } }
        public void Score(int points)
        {
            // Only gains are scaled by the multiplier and cast down to an int: 15 points at 1.5
            // gives 22. Penalties apply unscaled.
            if (points > 0)
                points = (int)(points * multiplier);

            // While score is still null the addition leaves it null. A result below zero is
            // clamped, so a 10-point penalty on a score of 4 leaves 0.
            score += points;
            if (score < 0)
                score = 0;
        }

        public float multiplier { get; private set; }
        public TimeSpan multiplierRemaining { get; private set; }

        /// <summary>
        /// Update counts persist down while in PLAY mode and restores the multiplier to 1 when it
        /// runs out; a zero or negative duration is never counted down, so the value stays until
        /// ResetTrivial sets it back to 1.
        /// </summary>
        public void Multiplier(float value, TimeSpan persist)
        {
            multiplier = value;
            multiplierRemaining = persist;
        }

        public int tempoAdjustment { get; private set; }
        public TimeSpan tempoRemaining { get; private set; }

        /// <summary>
        /// Same scheme as Multiplier: Update counts persist down and resets the adjustment to 0 at
        /// the end; a zero or negative duration leaves it in place, and ResetTrivial does not clear
        /// it.
        /// </summary>
        public void ModTempo(int value, TimeSpan persist)
        {
            tempoAdjustment = value;
            tempoRemaining = persist;
        }

        public String objective { get; private set; }

        public bool HasObjective { get { return objective != null; } }

        /// <summary>
        /// Starts at TIKIHEALTHSTART via ResetTrivial; Damage lowers it and clamps it at zero.
        /// </summary>
        public int tikiHealth { get; private set; }
        /// <summary>
        /// Null while no ancient call is recharging; UseAncientCall starts it at zero and Update
        /// adds elapsed time until it reaches ancientCallRegenTime.
        /// </summary>
        public TimeSpan? ancientCallTicker = null;
        public bool ancientCallAvailable { get; private set; }
        /// <summary>
        /// Recharge delay of one minute, restored by ResetTrivial.
        /// </summary>
        public TimeSpan ancientCallRegenTime = new TimeSpan(0, 1, 0);

        /// <summary>
        /// Blink state for the letter being edited on the high-score entry: Update flips
        /// hsflashstate every hsflashTotal (500 ms), and Draw hides the edited letter while it is
        /// false.
        /// </summary>
        bool hsflashstate;
        TimeSpan hsflashTicker;
        TimeSpan hsflashTotal = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// Row of the local high-score table the run landed in, as returned by Profile.SubmitScore,
        /// and the letter position 0 to 2 being edited in that row's name.
        /// </summary>
        int thisHighscore;
        int thisHighscoreChar;
        /// <summary>
        /// Keeps the level-complete sound to one play per level; cleared by ResetTrivial.
        /// </summary>
        bool completePlayed = false;

        /// <summary>
        /// Holds one page of the global leaderboard, sized to the local table's row count and
        /// refilled on every Draw in GLOBALHIGHSCORES.
        /// </summary>
        DalriNo.TopScoreEntry[] topScores = new DalriNo.TopScoreEntry[Profile.GetHighScoreCount()];

        public GameEngine(String song, int? currentLevel = null)
        {
            this.currentLevel = currentLevel;

            // Stops current music and registers this engine as the global engine reference, which
            // ExitScreen clears; each component is then built with a back reference to this
            // engine.
            MusicManager.Stop();
            Global.gameProperties.engineReference = this;
            background = new Background(this);
            map = new Map(this);
            input = new Input(this);
            rhythm = new Rhythm(this, song);
            ui = new Ui(this);

            runMode = RunMode.PLAY;

            // Every path, enemy type and spell starts allowed; the SetPaths, SetEnemies and
            // SetSpells overloads narrow these later.
            pathsAllowed = new bool[Global.pathCount];
            enemiesAllowed = new bool[Global.enemyCount];
            spellsAllowed = new bool[Global.spellCount];

            for (int i = 0; i < pathsAllowed.Length; i++)
            {
                pathsAllowed[i] = true;
            }

            for (int i = 0; i < enemiesAllowed.Length; i++)
            {
                enemiesAllowed[i] = true;
            }

            for (int i = 0; i < spellsAllowed.Length; i++)
            {
                spellsAllowed[i] = true;
            }
        }

        public void NoCountdown()
        {
            // Places countdown at the array length, an index Draw skips; Update still lowers it by
            // one each second from there, and ResetTrivial sets it back to 3.
            countdown = countdownText.Length;
        }

        public void Pause(bool instructions, bool isSpecialPause)
        {
            // Marks the engine paused, which halts most of Update, pushes a Pause screen for the
            // controlling player and pauses the song.
            isPaused = true;
            Global.gameProperties.screenManager.AddScreen(new Pause(isSpecialPause,instructions), ControllingPlayer);
            rhythm.Pause();
        }
        public void Stop()
        {
            // Clearing the pause flag here leaves isStarted untouched, so a stopped engine still
            // counts as running.
            isPaused = false;
            rhythm.Stop();
        }
        public void Resume()
        {
            isPaused = false;
            // The song resumes only if the countdown has already started it and the session is
            // still in PLAY mode; otherwise only the pause flag is cleared.
            if (isRunning && runMode == RunMode.PLAY)
                rhythm.Resume();
        }
        public void Play()
        {
            isPaused = false;
            rhythm.Play();
        }

        public void EnemyDamage()
        {
            EnemyDamage(1);
        }

        public void EnemyDamage(int times)
        {
            // In god mode the hit is ignored entirely: no sound, no hit count and no damage.
            if (!Global.godMode)
            {
                Random rand = Global.gameProperties.random;
                // Next(3) yields 0, 1 or 2, so exactly one of the three hit sounds plays.
                int D = rand.Next(3);
                if (D == 0)
                    MusicManager.PlaySound(damage1);
                else if (D == 1)
                    MusicManager.PlaySound(damage2);
                else if (D == 2)
                    MusicManager.PlaySound(damage3);

                hits += times;

                // Each enemy hit costs ENEMYDAMAGE (50) health, twice MISSDAMAGE; at TIKIHEALTHSTART
                // of 1000 that is 20 hits, or 40 misses, before health runs out.
                Damage(EnemyManager.ENEMYDAMAGE * times);
            }
        }

        public void MissDamage()
        {
            // Misses inside song sections marked 'I' cost nothing and make no sound.
            if (rhythm.currentSong.CurrentSection() != 'I')
            {
                Random rand = Global.gameProperties.random;
                int D = rand.Next(3);
                if (D == 0)
                    MusicManager.PlaySound(selfDamage1);
                else if (D == 1)
                    MusicManager.PlaySound(selfDamage2);
                else if (D == 2)
                    MusicManager.PlaySound(selfDamage4);

                flubs++;

                Damage(MISSDAMAGE);
            }
        }

        void Damage(int damage)
        {
            // Once health reaches zero the song stops; infinite mode switches to the summary
            // phase, while a story level plays the fail sound and adds a GameOver screen given a
            // 500 ms span. The UI is told of the damage and the new health in either case.
            tikiHealth -= damage;
            if (tikiHealth <= 0)
            {
                tikiHealth = 0;
                Stop();
                if (IsInfinite)
                {
                    // end level
                    runMode = RunMode.LEVELSUMMARY;
                    Stop();
                }
                else
                {
                    MusicManager.PlaySound(levelFail);
                    Global.gameProperties.screenManager.AddScreen(new GameOver(this, new TimeSpan(0, 0, 0, 0, 500)), ControllingPlayer);
                }
            }
            ui.Damage(damage);
            ui.UpdateHealth();
        }
        
        public void AwardAncientCall()
        {
            // Availability copies input.ancientCallAllowed, so after DisableAncientCall later
            // awards leave the call unavailable even though the UI is still notified.
            ui.AwardAncientCall();
            ancientCallAvailable = input.ancientCallAllowed;
        }

        public void UseAncientCall()
        {
            // Spending the call starts the recharge ticker at zero; Update awards a new one after
            // ancientCallRegenTime of PLAY time.
            ancientCallAvailable = false;
            ancientCallTicker = new TimeSpan(0);
            ui.DoAncientCall();
        }

        /// <summary>
        /// Consecutive kills: ReportWin adds to it and ReportLoss sets it back to zero.
        /// </summary>
        public int currentChain { get; private set; }

        public void ReportWin() { ReportWin(1); }

        public void ReportWin(int count)
        {
            // Each win both extends the chain and counts toward kills, which Rank uses.
            currentChain += count;
            kills += count;
        }

        public void ReportLoss()
        {
            // As with misses, losses inside 'I' sections keep the chain.
            if (rhythm.currentSong.CurrentSection() != 'I')
                currentChain = 0;
        }
        public void ReportFail()
        {
            ReportLoss();
            // A failed enemy breaks the chain like a loss and also plays the spread sound, passing
            // 0.7 to MusicManager.
            MusicManager.PlaySound(enemySpread, .7f);
        }

        /// <summary>
        /// Puts the session back to its starting state; Update calls it once loading finishes. It
        /// stops the song and clears isStarted, and sets countdown to 3 with countdownNext at zero,
        /// so the next running Update drops straight to 2 ("READY?"), then to 1 and 0 a second
        /// apart, where the song starts.
        /// </summary>
        public void ResetTrivial()
        {
            runMode = RunMode.PLAY;

            summaryPlayedSound = false;

            score = 0;
            tikiHealth = TIKIHEALTHSTART;
            // Song length, counted down by Update while running and clamped at zero.
            timeLeft = rhythm.currentSong.Length;
            infiniteTime = TimeSpan.Zero;

            timeSinceLevelEnd = TimeSpan.Zero;
            // Grants a fresh ancient call at the start, subject to input's current
            // ancientCallAllowed.
            AwardAncientCall();
            ancientCallRegenTime = new TimeSpan(0, 1, 0);

            isPaused = false;
            completePlayed = false;

            Stop();
            multiplier = 1;
            isStarted = false;

            countdown = 3;
            countdownNext = TimeSpan.Zero;
            map.Reset();
            ui.Reset();
            input.Reset();
            ui.UpdateHealth();
            notes = 0;
            kills = 0;
            flubs = 0;
            hits = 0;
        }

        /// <summary>
        /// Remaining song time. infiniteTime counts up PLAY time in both modes and feeds the
        /// infinite-mode score and the trial time check.
        /// </summary>
        public TimeSpan? timeLeft;
        public TimeSpan infiniteTime = TimeSpan.Zero;

        public void Prepare()
        {
            // Called once the countdown reaches zero, just before Play: rewinds the rhythm and
            // restarts the stopwatch.
            rhythm.Reset();
            stopwatch = Stopwatch.StartNew();
        }

        public override void LoadContent()
        {
            // Loading runs on a worker thread so this returns at once; Update polls the thread's
            // state and treats Stopped as loaded. The thread is named after it has started.
            loaderThread = new Thread(LoadContentThread);
            loaderThread.Start();
            loaderThread.Name = "enginecontentloader";
        }

        void LoadContentThread()
        {
            // Loads the engine's own sounds and textures, then each component's content, reporting
            // progress from 0 to 1 to the loader screen. Draw, HandleInput and the per-frame
            // component updates wait for loaderDone, which Update sets only after this thread
            // stops.
            loaderScreen.SetProgress(0.0f);

            damage1 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerHit_1_Lower");
            damage2 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerHit_2_Lower");
            damage3 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerHit_3_Lower");

            loaderScreen.SetProgress(0.1f);

            selfDamage1 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerMiss_1");
            selfDamage2 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerMiss_2");
            selfDamage4 = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/PlayerMiss_4_Lower");

            enemySpread = Global.gameProperties.content.Load<SoundEffect>("Engine/Ui/DamageSounds/EnemySpread_1");

            loaderScreen.SetProgress(0.2f);

            star = Global.gameProperties.content.Load<Texture2D>("Menu/story_star");
            nostar = Global.gameProperties.content.Load<Texture2D>("Menu/story_nostar");
            highscoreSound = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/HighScore");
            levelComplete = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/Level_Complete");
            levelFail = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/Level_Fail");
            highscoreSound2 = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/WinMelody_Fade");

            loaderScreen.SetProgress(0.3f);

            background.LoadContent();
            
            loaderScreen.SetProgress(0.4f);

            ui.LoadContent();

            loaderScreen.SetProgress(0.5f);

            map.LoadContent();

            loaderScreen.SetProgress(0.6f);

            rhythm.LoadContent();

            loaderScreen.SetProgress(0.9f);
            
            input.LoadContent();

            loaderScreen.SetProgress(1.0f);
        }

        public override void ExitScreen()
        {
            // Stops the song and drops the global engine reference before the base screen exits;
            // the instructions held by Pause are cleared afterwards so the next session starts
            // without them.
            Stop();

            Global.gameProperties.engineReference = null;
            base.ExitScreen();
            Thread.Sleep(10);
            ValviVan.GameScreens.Pause.SetInstructions(null);
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored until loading is done. Each component sees the input first, then
            // the engine applies its own phase-specific handling below.
            if (loaderDone)
            {
                background.HandleInput(input);
                this.input.HandleInput(input);
                map.HandleInput(input);
                rhythm.HandleInput(input);
                ui.HandleInput(input);

                // Pausing is only possible during PLAY, and not while justLoaded is set.
                if (input.IsPauseGame(ControllingPlayer) && runMode == RunMode.PLAY)
                {
                    if (!justLoaded)
                        Pause(false, false);
                }

                // Skips the rest of the level-complete wait; only accepted once the overlay is
                // showing.
                if (input.IsMenuSelect(ControllingPlayer) && timeSinceLevelEnd > timeToShowText && runMode == RunMode.LEVELCOMPLETE)
                {
                    endLevelOverride = true;
                }

                if (Global.IsTrial && input.IsBuyGame(ControllingPlayer))
                {
                    Game1.TryBuy();
                }

                // The level-complete sound is triggered from input handling once the overlay delay
                // has passed, and completePlayed keeps it to a single play.
                if (timeSinceLevelEnd > timeToShowText && runMode == RunMode.LEVELCOMPLETE && !completePlayed)
                {
                    MusicManager.PlaySound(levelComplete);
                    completePlayed = true;
                }

                if (runMode == RunMode.GLOBALHIGHSCORES)
                {
                    if (input.IsMenuCancel(ControllingPlayer) || input.IsMenuSelect(ControllingPlayer))
                    {
                        ExitScreen();
                    }
                }

                if (runMode == RunMode.HIGHSCORES)
                {
                    // Left and right move the edit cursor across the three name letters, clamped
                    // to 0..2.
                    if (input.IsMenuLeft(ControllingPlayer))
                    {
                        thisHighscoreChar--;
                        if (thisHighscoreChar < 0)
                            thisHighscoreChar = 0;
                    }
                    if (input.IsMenuRight(ControllingPlayer))
                    {
                        thisHighscoreChar++;
                        if (thisHighscoreChar > 2)
                            thisHighscoreChar = 2;
                    }
                    // Select also advances; moving past the third letter saves the profile and
                    // shows the global leaderboard.
                    if (input.IsMenuSelect(ControllingPlayer))
                    {
                        thisHighscoreChar++;
                        if (thisHighscoreChar > 2)
                        {
                            Profile.OpenContainer();
                            Profile.Save(Profile.storageContainer);
                            Profile.CloseContainer();

                            runMode = RunMode.GLOBALHIGHSCORES;
                        }
                    }

                    // Up and down change the current letter through Profile and force it visible
                    // for a full blink period, so the change shows at once.
                    if (input.IsMenuUp(ControllingPlayer))
                    {
                        Profile.HighScoreIncCharacter(thisHighscore, thisHighscoreChar);
                        hsflashstate = true;
                        hsflashTicker = hsflashTotal;
                    }

                    if (input.IsMenuDown(ControllingPlayer))
                    {
                        Profile.HighScoreDecCharacter(thisHighscore, thisHighscoreChar);
                        hsflashstate = true;
                        hsflashTicker = hsflashTotal;
                    }
                }

                // Infinite-mode summary: after the overlay delay, Select submits the run's time
                // and notes. A non-negative result is the run's row in the local table and opens
                // name entry with a fanfare; a negative one goes straight to the global
                // leaderboard. The profile is saved in both cases.
                if (runMode == RunMode.LEVELSUMMARY && timeSinceLevelEnd >= timeToShowText && input.IsMenuSelect(ControllingPlayer))
                {
                    thisHighscore = Profile.SubmitScore(infiniteTime, notes);
                    thisHighscoreChar = 0;
                    if (thisHighscore >= 0)
                    {
                        runMode = RunMode.HIGHSCORES;
                        MusicManager.PlaySound(highscoreSound2);
                    }
                    else
                        runMode = RunMode.GLOBALHIGHSCORES;

                    Profile.OpenContainer();
                    Profile.Save(Profile.storageContainer);
                    Profile.CloseContainer();
                }
            }
        }

        public void ShowInstructions(List<Texture2D> instructions)
        {
            // Pause holds the pictures statically; doInstruction makes the first Update after
            // loading open a pause that shows them.
            ValviVan.GameScreens.Pause.SetInstructions(instructions);
            doInstruction = true;
        }

        /// <summary>
        /// Countdown step shown by Draw and the one-second timer to the next step; both are reset
        /// by ResetTrivial.
        /// </summary>
        int countdown;
        TimeSpan countdownNext;

        Stopwatch stopwatch;
        /// <summary>
        /// isStarted is set when the countdown first reaches zero and the song starts; ResetTrivial
        /// clears it. summaryPlayedSound keeps the summary sound to one play.
        /// </summary>
        bool isStarted;
        bool summaryPlayedSound;
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The load counts as finished once the worker thread has stopped, or when justLoaded
            // is set. Dropping the thread reference and clearing justLoaded makes this run once
            // per load; it releases the loader screen, resets the session and opens the
            // instruction pause if instructions were given.
            if ((loaderThread != null && loaderThread.ThreadState == System.Threading.ThreadState.Stopped) || justLoaded)
            {
                loaderDone = true;
                justLoaded = false;
                loaderThread = null;
                if (loaderScreen != null)
                    loaderScreen.CanExit();

                ResetTrivial();

                if (doInstruction)
                    Pause(doInstruction, false);
            }

            // Leaves the global leaderboard if the controlling player is no longer signed in,
            // matching the check Draw makes before showing it.
            if (runMode == RunMode.GLOBALHIGHSCORES && Gamer.SignedInGamers[Global.controllingPlayer] == null)
            {
                ExitScreen();
            }

            // isRunning needs isStarted, so this stops music on every frame before the countdown
            // has started the song.
            if (!isStarted && !isRunning)
                MusicManager.Stop();

            // Detects a trial turning into a full game: when the trial flag is clear after being
            // set on the previous frame and the Guide is closed, the screen exits and the game
            // restarts. wasTrial is then updated for the next frame's check.
            if (!Global.IsTrial && Global.wasTrial && !Guide.IsVisible)
            {
                ExitScreen();
                Global.game.Restart();
                return;
            }

            Global.wasTrial = Global.IsTrial;

            if (loaderDone && !isPaused)
            {
                // Blinks the letter under edit by flipping hsflashstate each time the 500 ms
                // ticker runs out.
                if (runMode == RunMode.HIGHSCORES)
                {
                    hsflashTicker -= gameTime.ElapsedGameTime;
                    if (hsflashTicker <= TimeSpan.Zero)
                    {
                        hsflashstate = !hsflashstate;
                        hsflashTicker = hsflashTotal;
                    }
                }
                
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                // Everything below runs only while this screen is uncovered and unpaused.
                if (!coveredByOtherScreen && !isPaused)
                {
                    // Steps the countdown once a second; at zero the rhythm is prepared and
                    // played. countdown keeps falling after that, and Draw shows nothing for
                    // negative values.
                    countdownNext -= gameTime.ElapsedGameTime;
                    if (countdownNext <= TimeSpan.Zero)
                    {
                        countdown--;
                        countdownNext = new TimeSpan(0, 0, 1);
                        if (countdown == 0 && !isStarted)
                        {
                            Prepare();
                            Play();
                            isStarted = true;
                        }
                    }

                    // In a trial, once 45 seconds of play time have passed on level 0,
                    // StoryMenu.TrialAdjustFormat is called; the check repeats on every frame
                    // after that.
                    if (Global.IsTrial && infiniteTime >= new TimeSpan(0, 0, 45))
                    {
                        if (currentLevel == 0)
                        {
                            StoryMenu.TrialAdjustFormat(this, 1);
                        }
                    }

                    // Losing window focus, or on Xbox a disconnected controller, opens the special
                    // pause; because Pause sets isPaused, this check stops running until play
                    // resumes.
                    if (!Global.game.IsActive || (Global.IsXBox && !GamePad.GetState(Global.controllingPlayer).IsConnected))
                        Pause(false, true);

                    if (runMode == RunMode.PLAY)
                    {
                        // Recharge runs only in PLAY mode; when the ticker reaches
                        // ancientCallRegenTime a call is awarded and the ticker cleared until the
                        // next use.
                        if (ancientCallTicker != null)
                        {
                            ancientCallTicker+=gameTime.ElapsedGameTime;
                            if (ancientCallTicker>=ancientCallRegenTime)
                            {
                                AwardAncientCall();
                                ancientCallTicker = null;
                            }
                        }

                        // A ring's multiplier and tempo change last only as long as the ring says.
                        if (multiplierRemaining > TimeSpan.Zero)
                        {
                            multiplierRemaining -= gameTime.ElapsedGameTime;
                            if (multiplierRemaining <= TimeSpan.Zero)
                                multiplier = 1;
                        }
                        if (tempoRemaining > TimeSpan.Zero)
                        {
                            tempoRemaining -= gameTime.ElapsedGameTime;
                            if (tempoRemaining <= TimeSpan.Zero)
                                tempoAdjustment = 0;
                        }

                        if (rhythm.SongIsOver)
                        {
                            // Trial sessions end here: with currentLevel 0 or 1 the engine jumps
                            // to level 2; otherwise, including infinite mode where null <= 1 is
                            // false, it shows the buy screen.
                            if (Global.IsTrial)
                            {
                                if (currentLevel <= 1)
                                {
                                    ExitScreen();
                                    StoryMenu.PlayLevel(2, true);
                                    return;
                                }
                                else
                                {
                                    ExitScreen();
                                    Global.gameProperties.screenManager.AddScreen(new BuyScreen(false), ControllingPlayer);
                                    return;
                                }
                            }

                            if (!IsInfinite)
                            {
                                // Story level done: enemies still on the map are removed and each
                                // one is counted as a win, so they raise kills and the rank.
                                runMode = RunMode.LEVELCOMPLETE;
                                Stop();
                                int removed = map.RemoveAll();
                                for (int i = 0; i < removed; i++)
                                    ReportWin();

                                // Progress is saved once those enemies count, so the stars stored
                                // are the ones shown; a failed level (no star) opens no next one.
                                if (currentLevel.HasValue)
                                {
                                    Profile.LevelComplete(currentLevel.Value, Rank);
                                    if (Rank > 0)
                                        Profile.UnlockLevel(currentLevel.Value + 1);
                                }
                            }
                            else
                            {
                                while (!rhythm.SongLoadDone) ;

                                // Reached after waiting until rhythm.SongLoadDone: the next song
                                // is prepared, the rhythm rewound and played, and loading of the
                                // song after it begins, so infinite play never leaves PLAY mode
                                // here.
                                rhythm.PrepareSong();

                                rhythm.Reset();
                                rhythm.Play();
                                rhythm.LoadNextSong();
                            }
                        }
                    }

                    if (isRunning)
                    {
                        // Only a non-null timeLeft is counted down, and it is clamped at zero.
                        if (timeLeft != null)
                        {
                            timeLeft -= gameTime.ElapsedGameTime;
                            if (timeLeft < TimeSpan.Zero)
                                timeLeft = TimeSpan.Zero;
                        }

                        // PLAY time grows infiniteTime; in any other mode the time goes to
                        // timeSinceLevelEnd, which drives the overlay and exit delays. Components
                        // other than the rhythm keep updating after the level ends.
                        if (runMode == RunMode.PLAY)
                            infiniteTime += gameTime.ElapsedGameTime;
                        else
                            timeSinceLevelEnd += gameTime.ElapsedGameTime;

                        background.Update(gameTime);
                        input.Update(gameTime);
                        map.Update(gameTime);
                        if (runMode == RunMode.PLAY)
                            rhythm.Update(gameTime);
                    }

                    // The UI updates whenever the screen is uncovered and unpaused, even before
                    // the countdown has started the song.
                    ui.Update(gameTime);

                    // A story level exits after timeToQuitStory or at once after a Select press;
                    // the final level (LevelCount − 1) first adds the Win screen.
                    if ((timeSinceLevelEnd >= timeToQuitStory && runMode == RunMode.LEVELCOMPLETE) || endLevelOverride)
                    {
                        if (currentLevel == StoryMenu.LevelCount - 1)
                        {
                            Global.gameProperties.screenManager.AddScreen(new Win(), ControllingPlayer);
                        }
                        ExitScreen();
                    }
                }
            }
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            // Nothing is drawn until loading finishes; components draw in a fixed order, followed
            // by the countdown text and the overlay for the current phase.
            if (loaderDone)
            {
                background.Draw(batch, gameTime);
                map.Draw(batch, gameTime);
                rhythm.Draw(batch, gameTime);
                input.Draw(batch, gameTime);
                ui.Draw(batch, gameTime);

                // countdown values 0 to 3 select a word; negative values once play has begun, or
                // larger ones, draw nothing.
                if (countdown >= 0 && countdown < countdownText.Length)
                    Global.gameProperties.gameFont.DrawString(batch, countdownText[countdown], new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight/2), 1f, BitmapFont.Justification.CENTER, Color.White);

                if (runMode == RunMode.LEVELCOMPLETE && timeSinceLevelEnd >= timeToShowText)
                {
                    batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), new Color(0, 0, 0, 0.5f));
                    Global.gameProperties.gameFont.DrawString(batch, "LEVEL COMPLETE!", new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2), 1.5f, BitmapFont.Justification.CENTER, Color.White);

                    // The three star slots are centred as one row: with a 64-pixel star the row is
                    // 192 wide and starts 96 left of centre. Slots below Rank get the filled star,
                    // and Rank is recomputed each frame.
                    int width = star.Width * 3;
                    for (int i = 0; i < 3; i++)
                    {
                        Texture2D tex = star;
                        if (i >= Rank)
                            tex = nostar;

                        batch.Draw(tex, new Vector2(Global.gameProperties.virtualWidth / 2 - width / 2 + (i * star.Width), Global.gameProperties.virtualHeight / 2 +160), null, Color.White, 0, new Vector2(0, star.Height / 2), 1, SpriteEffects.None, 0 );
                    }
                }
                if (runMode == RunMode.LEVELSUMMARY && timeSinceLevelEnd >= timeToShowText)
                {
                    // summaryPlayedSound keeps the sound to one play; ResetTrivial clears it.
                    if (!summaryPlayedSound)
                    {
                        summaryPlayedSound = true;
                        MusicManager.PlaySound(highscoreSound);
                    }
                    batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), new Color(0, 0, 0, 0.5f));
                    Global.gameProperties.gameFont.DrawString(batch, "FINISH!", new Vector2(Global.gameProperties.virtualWidth / 2,200), 1.5f, BitmapFont.Justification.CENTER, Color.White);
                    Global.gameProperties.gameFont.DrawString(batch, "NOTES: "+notes, new Vector2(Global.gameProperties.virtualWidth / 2, 330), 1f, BitmapFont.Justification.CENTER, Color.White);
                    Global.gameProperties.gameFont.DrawString(batch, "TIME: " + BitmapFont.FormatTime(infiniteTime.ToString()), new Vector2(Global.gameProperties.virtualWidth / 2, 410), 1f, BitmapFont.Justification.CENTER, Color.White);
                    // The shown score comes from the same time and note count that
                    // Profile.SubmitScore receives on Select.
                    Global.gameProperties.gameFont.DrawString(batch, "SCORE: " + HighscoreEntry.Score(infiniteTime, notes), new Vector2(Global.gameProperties.virtualWidth / 2, 500), 1.2f, BitmapFont.Justification.CENTER, Color.White);

                    Global.gameProperties.gameFont.DrawString(batch, "PRESS A TO CONTINUE", new Vector2(Global.gameProperties.virtualWidth / 2, 700), 1, BitmapFont.Justification.CENTER, Color.White);
                }
                if (runMode == RunMode.HIGHSCORES)
                {
                    batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), new Color(0, 0, 0, 0.5f));
                    Global.gameProperties.gameFont.DrawString(batch, "NEW HIGH SCORE!", new Vector2(Global.gameProperties.virtualWidth / 2, 150), 1.5f, BitmapFont.Justification.CENTER, Color.White);

                    // Each name is drawn letter by letter, 50 pixels apart, with rows 70 apart;
                    // the letter under edit in this run's row is skipped while hsflashstate is
                    // false, which makes it blink. Substring(i, 1) needs every name to be at least
                    // three characters long.
                    for (int j = 0; j < Profile.GetHighScoreCount(); j++)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            if (i != thisHighscoreChar || hsflashstate || j != thisHighscore)
                                Global.gameProperties.gameFont.DrawString(batch, Profile.GetHighScoreName(j).Substring(i, 1), new Vector2(Global.gameProperties.virtualWidth / 2 - 380 + i * 50, 260 + j * 70), 1, BitmapFont.Justification.LEFT, Color.White);
                        }
                        Global.gameProperties.gameFont.DrawString(batch, Profile.GetHighScore(j).ToString(), new Vector2(Global.gameProperties.virtualWidth / 2 + 50, 260 + j * 70), 1, BitmapFont.Justification.LEFT, Color.White);
                    }
                }

                // Draws only while the controlling player is signed in; Update exits this phase
                // otherwise.
                if (runMode == RunMode.GLOBALHIGHSCORES && Gamer.SignedInGamers[Global.controllingPlayer] != null)
                {
                    batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight), new Color(0, 0, 0, 0.5f));
                    Global.gameProperties.gameFont.DrawString(batch, "YOUR GLOBAL RANK", new Vector2(Global.gameProperties.virtualWidth / 2, 150), 1.5f, BitmapFont.Justification.CENTER, Color.White);

                    // start index 0 on page 0
                    Profile.topScores.fillPageThatContainsGamertagFromFullList(0, topScores, Gamer.SignedInGamers[Global.controllingPlayer].Gamertag);

                    // determine widest gamertag
                    int maxNameWidth = 0;
                    // Measured in upper case because that is how names are drawn; null slots are
                    // skipped when a page holds fewer entries than the array.
                    foreach (DalriNo.TopScoreEntry entry in topScores)
                    {
                        if (entry != null)
                        {
                            int nameWidth = Global.gameProperties.gameFont.GetStringWidth(entry.Gamertag.ToUpper(), 1);
                            if (nameWidth > maxNameWidth)
                                maxNameWidth = nameWidth;
                        }
                    }

                    // Ranks are right-justified to end where the names start, 10 pixels plus the
                    // widest name left of centre, so names line up; scores start 10 pixels right
                    // of centre.
                    for (int j = 0; j < topScores.Length; j++)
                    {
                        if (topScores[j] != null)
                        {
                            Global.gameProperties.gameFont.DrawString(batch, topScores[j].RankAtLastPageFill + ". ", new Vector2(Global.gameProperties.virtualWidth / 2 - 10 - maxNameWidth, 260 + j * 70), 1, BitmapFont.Justification.RIGHT, Color.White); // rank
                            Global.gameProperties.gameFont.DrawString(batch, topScores[j].Gamertag.ToUpper(), new Vector2(Global.gameProperties.virtualWidth / 2 - 10 - maxNameWidth, 260 + j * 70), 1, BitmapFont.Justification.LEFT, Color.White); // gamertag
                            Global.gameProperties.gameFont.DrawString(batch, topScores[j].Score.ToString(), new Vector2(Global.gameProperties.virtualWidth / 2 + 10, 260 + j * 70), 1, BitmapFont.Justification.LEFT, Color.White); // score
                        }
                    }

                    // if I'm not in the list
                    if (!Profile.topScores.containsEntryForGamertag(0, Gamer.SignedInGamers[((int)ControllingPlayer)].Gamertag))
                    {
                        Global.gameProperties.gameFont.DrawString(batch, "YOU HAVE NO TOP-100 SCORES", new Vector2(Global.gameProperties.virtualWidth / 2, 210), 0.5f, BitmapFont.Justification.CENTER, Color.White);
                    }
                }
            }
        }

        /// <summary>
        /// Flags indexed by Direction, EnemyType and Element value; the constructor sets all of
        /// them true. minenemies and maxenemies are stored by SetEnemies as given.
        /// </summary>
        public bool[] pathsAllowed;
        public bool[] enemiesAllowed;
        public bool[] spellsAllowed;
        public int minenemies;
        public int maxenemies;

        public bool AllPathsAllowed
        {
            get
            {
                // True only if every path is allowed; an empty array gives true.
                bool t = true;
                for (int i = 0; i < pathsAllowed.Length; i++)
                    t = t && pathsAllowed[i];
                return t;
            }
        }

        public void SetPaths(String[] paths)
        {
            // Starts from all paths off, so only listed ones end up allowed. Names parse
            // case-insensitively; "all" turns every path on without ending the loop, and names
            // that fail to parse are skipped.
            pathsAllowed = new bool[Global.pathCount];

            for (int j = 0; j < paths.Length; j++)
            {
                if (paths[j].ToLower() == "all")
                {
                    for (int i = 0; i < pathsAllowed.Length; i++)
                    {
                        pathsAllowed[i] = true;
                    }
                }
                else
                {
                    Direction dir;
                    try
                    {
                        dir = (Direction)Enum.Parse(typeof(Direction), paths[j], true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    pathsAllowed[(int)dir] = true;
                }
            }

            // Enemies already on paths that are now closed are removed from the map.
            if (map != null)
            {
                for (int i = 0; i < pathsAllowed.Length; i++)
                {
                    if (!pathsAllowed[i])
                    {
                        map.RemoveOnPath(i);
                    }
                }
            }
        }

        public void SetPaths(bool[] paths)
        {
            // The caller's array is kept itself rather than copied, so later changes to it change
            // the allowed paths; enemies on closed paths are removed.
            pathsAllowed = paths;
            for (int i = 0; i < pathsAllowed.Length; i++)
            {
                if (!pathsAllowed[i])
                {
                    map.RemoveOnPath(i);
                }
            }
        }

        public void SetEnemies(String[] enemies, int minenemies, int maxenemies)
        {
            // As with paths, every enemy type starts off and only listed ones are turned on.
            // Because "all" only adds flags, a name placed before it still counts: "beatchange,
            // all" enables BEATCHANGE along with the rest. Unparsable names are skipped.
            this.minenemies = minenemies;
            this.maxenemies = maxenemies;
            enemiesAllowed = new bool[Global.enemyCount];
            for (int j = 0; j < enemies.Length; j++)
            {
                if (enemies[j].ToLower() == "all")
                {
                    for (int i = 0; i < enemiesAllowed.Length; i++)
                    {
                        // "all" turns on every enemy type except BEATCHANGE and TIMECHANGE, and
                        // stops reading, so names after it are ignored; those two can only be
                        // enabled by naming them.
                        if (i != (int)EnemyType.BEATCHANGE && i != (int)EnemyType.TIMECHANGE)
                        {
                            enemiesAllowed[i] = true;
                        }
                    }
                    break;
                }
                else
                {
                    EnemyType enemy;
                    try
                    {
                        enemy = (EnemyType)Enum.Parse(typeof(EnemyType), enemies[j], true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    enemiesAllowed[(int)enemy] = true;
                }
            }
        }

        public void SetEnemies(bool[] enemies, int minenemies, int maxenemies)
        {
            // Keeps the caller's array itself; the min and max counts are stored unchanged.
            this.minenemies = minenemies;
            this.maxenemies = maxenemies;
            enemiesAllowed = enemies;
        }

        public void SetSpells(String[] spells)
        {
            // Same parsing as SetEnemies: spells start off, names parse case-insensitively,
            // unparsable ones are skipped, and "all" ends the loop.
            spellsAllowed = new bool[Global.spellCount];
            for (int j = 0; j < spells.Length; j++)
            {
                if (spells[j].ToLower() == "all")
                {
                    for (int i = 0; i < spellsAllowed.Length; i++)
                    {
                        // "all" leaves WIND off; it can only be enabled by naming it.
                        if (i != (int)Element.WIND)
                        {
                            spellsAllowed[i] = true;
                        }
                    }
                    break;
                }
                else
                {
                    Element spell;
                    try
                    {
                        spell = (Element)Enum.Parse(typeof(Element), spells[j], true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    spellsAllowed[(int)spell] = true;
                }
            }
        }

        public void SetSpells(bool[] spells)
        {
            // Keeps the caller's array itself.
            spellsAllowed = spells;
        }

        public void SetInstructions(List<Texture2D> instructions)
        {
            // An empty list shows no instructions; otherwise they go to ShowInstructions.
            if (instructions.Count <= 0)
            {
                instructions = null;
                return;
            }
            ShowInstructions(instructions);
        }
        /// <summary>
        /// Reads the instructions held statically by Pause, so it reflects whatever was last set
        /// there.
        /// </summary>
        public bool HasInstructions { get { return ValviVan.GameScreens.Pause.instructions != null; } }

        public void DisableAncientCall()
        {
            // Turns off both the permission and the current call; AwardAncientCall copies the
            // permission, so later awards also leave the call unavailable.
            input.ancientCallAllowed = false;
            ancientCallAvailable = false;
        }
    }
}
