/*
 * Runs the story-mode level select and starts levels from it. A static constructor reads
 * progression.xml once into a list of Level records, and a level's index in that list is the
 * number used with Profile's arrays and with PlayLevel. The screen keeps a settled selectedLevel
 * and a targetLevel that a left or right press aims at. HandleInput starts a 350 ms countdown,
 * Update runs it down and commits the move, and Draw slides and rescales nearby levels by its
 * progress. Choosing an unlocked level calls PlayLevel, which configures a GameEngine from that
 * Level and adds it with a LoaderScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using System.Xml;
using System.Xml.Linq;

namespace ValviVan.GameScreens
{
    class StoryMenu : GameScreen
    {
        /// <summary>
        /// One level's settings as read from a level element: comma-split lane, spell and enemy
        /// lists, the song, enemy count limits, the ancientcall flag, and textures loaded from the
        /// image and instruction paths.
        /// </summary>
        private class Level
        {
            #region Variables

            public string[] paths;
            public string[] spells;
            public string[] enemies;
            public Texture2D image { get; private set; }
            public bool ancientCall;
            public string song;
            public List<Texture2D> instructions { get; private set; }
            public int minenemies;
            public int maxenemies;

            private string imagePath;
            private List<string> instructionsPath;

            #endregion

            /// <summary>
            /// Reads from the shared reader until the closing level tag, so the caller's loop
            /// carries on after this level. Each text node is stored under the most recently opened
            /// element name. Text under an unknown name, including text directly inside level
            /// before any child, matches no case and is dropped. Each instructions element adds
            /// another path, in document order.
            /// </summary>
            public Level(XmlReader read)
            { //Accepts an XmlReader and makes a level out of it
                instructionsPath = new List<string>();
                instructions = new List<Texture2D>();

                string localName = "level";
                while (read.Read())
                {
                    if (read.NodeType == XmlNodeType.Element)
                    {
                        localName = read.LocalName.ToLower();
                    }
                    else if (read.NodeType == XmlNodeType.Text)
                    {
                        switch (localName)
                        {
                            case "lanes":
                                paths = read.Value.Split(',');
                                break;
                            case "enemies":
                                enemies = read.Value.Split(',');
                                break;
                            case "spells":
                                spells = read.Value.Split(',');
                                break;
                            case "ancientcall":
                                ancientCall = Methods.IsBool(read.Value);
                                break;
                            case "image":
                                imagePath = read.Value;
                                break;
                            case "song":
                                song = read.Value;
                                break;
                            case "instructions":
                                instructionsPath.Add(read.Value);
                                break;
                            case "minenemies":
                                minenemies = Convert.ToInt32(read.Value);
                                break;
                            case "maxenemies":
                                maxenemies = Convert.ToInt32(read.Value);
                                break;
                        }
                    }
                    else if (read.NodeType == XmlNodeType.EndElement && read.LocalName.ToLower() == "level")
                    {
                        break;
                    }
                }


                // Textures load as soon as the fields are read, so each level from the file has
                // its images in memory once the static constructor finishes.
                LoadContent();
            }
            public Level(string[] paths, string[] spells, string[] enemies, bool ancientCall, string song)
            { //For after story mode
                this.paths = paths;
                this.spells = spells;
                this.enemies = enemies;
                this.ancientCall = ancientCall;
                this.song = song;

                LoadContent();
            }

            /// <summary>
            /// Loads the image, then each instruction texture in listed order, so instructions[i]
            /// matches the i-th instructions element.
            /// </summary>
            public void LoadContent()
            { //Loads the stuffs
                image = Global.gameProperties.content.Load<Texture2D>(imagePath);

                foreach (string path in instructionsPath)
                {
                    instructions.Add(Global.gameProperties.content.Load<Texture2D>(path));
                }
            }
        }

        #region Levels

        static List<Level> levels;
        /// <summary>
        /// Runs once before StoryMenu is first used. The file stream is closed once XDocument has
        /// loaded it, and the reader then walks the in-memory document. Each level element becomes
        /// the next entry of levels, in file order.
        /// </summary>
        static StoryMenu()
        {
            levels = new List<Level>();

            XDocument doc;
            using (System.IO.Stream stream = TitleContainer.OpenStream("progression.xml"))
                doc = XDocument.Load(stream);
            XmlReader read = doc.CreateReader();


            read.MoveToContent();
            while (read.Read())
            {
                if (read.NodeType == XmlNodeType.Element && read.LocalName.ToLower() == "level")
                {
                    levels.Add(new Level(read));
                }
            }
            read.Close();

        }

        #endregion

        #region Variables

        public static bool forceload = false;

        /// <summary>
        /// selectedLevel is the centered level that select acts on. targetLevel differs from it
        /// only while a move is running.
        /// </summary>
        int selectedLevel;
        int targetLevel;
        /// <summary>
        /// Counts down from targetTotalTime during a move. Update refills it to the full 350 ms
        /// whenever no move is running.
        /// </summary>
        TimeSpan targetTime;
        TimeSpan targetTotalTime = new TimeSpan(0, 0, 0, 0, 350);
        float targetProgress
        {
            get
            {
                // Fraction of a move done: 350 ms left gives 0, 175 ms gives 0.5, and 0 ms gives
                // exactly 1, the value Update waits for. At rest it is 0 because targetTime is
                // kept full.
                return 1 - (float)(targetTime.TotalMilliseconds / targetTotalTime.TotalMilliseconds);
            }
        }

        SpriteSheet background;
        Sprite backgroundSprite;

        Texture2D backbackground;

        SpriteSheet arrow;
        Sprite leftArrow;
        Sprite rightArrow;

        Texture2D star;
        Texture2D nostar;
        Texture2D complete;
        Texture2D locked;

        SoundEffect menuMove1;
        SoundEffect menuSelect;

        public static int LevelCount
        {
            get
            {
                return levels.Count;
            }
        }

        #endregion

        public StoryMenu()
        {
            selectedLevel = 0;
            targetLevel = 0;
            targetTime = TimeSpan.Zero;

            // For a new profile, Profile.FillLevelData gets the number of levels read from the
            // file. The static constructor has already filled levels by the time this runs.
            if (Profile.IsNew) Profile.FillLevelData(levels.Count);
        }

        public override void LoadContent()
        {
            background = Global.gameProperties.content.Load<SpriteSheet>("Menu/story_bg_frames");
            backgroundSprite = new Sprite(background);
            backgroundSprite.PlayAnimation("play");
            backgroundSprite.Loop();

            arrow = Global.gameProperties.content.Load<SpriteSheet>("Menu/story_arrow_frames");
            leftArrow = new Sprite(arrow);
            rightArrow = new Sprite(arrow);

            complete = Global.gameProperties.content.Load<Texture2D>("Menu/story_complete");
            locked = Global.gameProperties.content.Load<Texture2D>("Menu/story_locked");

            backbackground = Global.gameProperties.content.Load<Texture2D>("Menu/story_backbg");

            star = Global.gameProperties.content.Load<Texture2D>("Menu/story_star");
            nostar = Global.gameProperties.content.Load<Texture2D>("Menu/story_nostar");

            menuMove1 = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/MenuHover_1");
            menuSelect = Global.gameProperties.content.Load<SoundEffect>("Menu/Audio/LevelSelect_2");
        }

        /// <summary>
        /// Records whether the menu music has been started. Starting a level clears it, and
        /// PlayLevel stops the music, so the music plays again once this screen is no longer
        /// covered.
        /// </summary>
        bool played;
        public override void HandleInput(InputState input)
        {
            // A move starts only when none is running and a neighbor exists on that side. A press
            // during a move is ignored, and the index stays within the list.
            if (input.IsMenuLeft(ControllingPlayer) &&
                selectedLevel == targetLevel && selectedLevel > 0)
            {
                leftArrow.PlayAnimation("shine");
                MusicManager.PlaySound(menuMove1);
                targetLevel = selectedLevel - 1;
                targetTime = targetTotalTime;
            }

            if (input.IsMenuRight(ControllingPlayer)
                && selectedLevel == targetLevel && selectedLevel < levels.Count - 1)
            {
                rightArrow.PlayAnimation("shine");
                MusicManager.PlaySound(menuMove1);
                targetLevel = selectedLevel + 1;
                targetTime = targetTotalTime;
            }


            // Select is accepted only at rest and only for a level that Profile marks as unlocked.
            if (input.IsMenuSelect(ControllingPlayer) && selectedLevel == targetLevel
                && Profile.unlocked[selectedLevel])
            {
                MusicManager.PlaySound(menuSelect);
                PlayLevel(selectedLevel);
                played = false;
            }

            if (input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }
        }


        public static void PlayLevel(int level)
        {
            PlayLevel(level, false);
        }

        /// <summary>
        /// level must be a valid index into levels. The engine gets the level's song and index,
        /// then its lanes, spells, enemy lists with min and max counts, and instruction textures.
        /// direct skips the countdown through NoCountdown. The loader is added after the engine,
        /// and menu music is stopped last.
        /// </summary>
        public static void PlayLevel(int level, bool direct)
        { //Assembles and plays a Level with all the necessary junk
            LoaderScreen load = new LoaderScreen();
            GameEngine gameplay = new GameEngine(levels[level].song, level);

            gameplay.loaderScreen = load;
            gameplay.SetPaths(levels[level].paths);
            gameplay.SetSpells(levels[level].spells);
            gameplay.SetEnemies(levels[level].enemies, levels[level].minenemies, levels[level].maxenemies);
            gameplay.SetInstructions(levels[level].instructions);

            if (!levels[level].ancientCall)
                gameplay.DisableAncientCall();

            if (direct)
                gameplay.NoCountdown();

            Global.gameProperties.screenManager.AddScreen(gameplay, Global.controllingPlayer);
            Global.gameProperties.screenManager.AddScreen(load, Global.controllingPlayer); 
            MusicManager.Stop();
        }

        /// <summary>
        /// Reconfigures an existing engine for another level instead of building a new one. Only
        /// when level is 2 is the song loaded and prepared again and ResetTrivial called; otherwise
        /// the current song stays. The engine ends paused through Pause(true, false).
        /// </summary>
        public static void TrialAdjustFormat(GameEngine engine, int level)
        {
            if (level == 2)
            {
                engine.rhythm.LoadSong(levels[level].song);
                engine.rhythm.PrepareSong();
                engine.ResetTrivial();
            }

            engine.currentLevel = level;
            engine.SetPaths(levels[level].paths);
            engine.SetSpells(levels[level].spells);
            engine.SetEnemies(levels[level].enemies, levels[level].minenemies, levels[level].maxenemies);
            engine.SetInstructions(levels[level].instructions);

            if (!levels[level].ancientCall)
                engine.DisableAncientCall();

            engine.Pause(true, false);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (Global.forcequit)
            {
                Global.forcequit = false;
                ExitScreen();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The commit is checked before time is subtracted, so it happens on the Update after
            // the countdown reaches zero. The refill below then returns the screen to rest.
            if (targetProgress == 1)
            {
                selectedLevel = targetLevel;
            }

            targetTime -= gameTime.ElapsedGameTime;
            // Clamping keeps progress from going past 1, so the exact comparison above can
            // succeed.
            if (targetTime < TimeSpan.Zero)
            {
                targetTime = TimeSpan.Zero;
            }

            if (selectedLevel == targetLevel)
            {
                targetTime = targetTotalTime;
            }

            // Menu music starts on the first Update in which nothing covers this screen, and again
            // after each level start clears played.
            if (!played && !coveredByOtherScreen)
            {
                played = true;
                MusicManager.PlayMusic(MainMenu.mainMenuMusic);
            }
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            batch.Draw(backbackground, Vector2.Zero, Color.White);

            // Draws the selected level and up to two neighbors on each side, skipping indices
            // outside the list.
            for (int i = -2; i <= 2; i++)
            {
                if (selectedLevel + i >= 0 && selectedLevel + i < levels.Count)
                {
                    // At rest the center level ends at scale 1.0 and the others at 0.7. During a
                    // move the target grows as 0.7 + 0.3 * progress and the center shrinks as 1.0
                    // - 0.3 * progress, so at progress 0.5 both are 0.85.
                    float scale = .7f;
                    if (selectedLevel + i == targetLevel)
                    {
                        scale = .3f * targetProgress + .7f;
                    }

                    if (i == 0)
                    {
                        scale = .3f * (1 - targetProgress) + scale;
                    }

                    float offSet;
                    // Every slot slides one image width over the course of a move, to the left
                    // when heading right, and spacing uses the first level's image width for all
                    // slots. With a virtual width of 1280, a width of 300, i = 1 and progress 0.5
                    // heading right, x is 640 + 300 - 150 = 790.
                    if (targetLevel > selectedLevel)
                    {
                        offSet = -levels[0].image.Width * targetProgress;
                    }
                    else
                    {
                        offSet = levels[0].image.Width * targetProgress;
                    }

                    Vector2 position = new Vector2(Global.gameProperties.virtualWidth / 2
                                                 + i * levels[0].image.Width
                                                 + offSet,
                                                   500);
                    DrawLevel(batch, selectedLevel + i, position, scale);
                }
            }

            // The animated background is drawn after the level images, so it sits on top of them.
            backgroundSprite.Draw(batch, Color.White);

            Global.gameProperties.gameFont.DrawString(batch,
                "SELECT LEVEL:",
                new Vector2(Global.gameProperties.virtualWidth / 2, 150),
                BitmapFont.Justification.CENTER);

            Global.gameProperties.gameFont.DrawString(batch, "PROGRESS: " + Math.Round(100 * Profile.CompletePercentage) + "%",
                new Vector2(Global.gameProperties.virtualWidth - 90, 110),
                .8f, BitmapFont.Justification.RIGHT);

            // Each level can earn three stars, so the maximum shown is three times the number of
            // rank entries.
            String starText = ": " + Profile.StarCount + "/" + Profile.rank.Length * 3;
            Global.gameProperties.gameFont.DrawString(batch,
                starText,
                new Vector2(Global.gameProperties.virtualWidth - 90, 190),
                .8f, BitmapFont.Justification.RIGHT);

            // The star's origin is its right edge at mid-height, so the star ends 4 units left of
            // the right-aligned count text.
            batch.Draw(star,
                new Vector2(Global.gameProperties.virtualWidth - 90
                          - 4
                          - Global.gameProperties.gameFont.GetStringWidth(starText, .8f),
                            190 + Global.gameProperties.gameFont.Height / 2),
                null, Color.White, 0, new Vector2(star.Width, star.Height / 2), .8f, SpriteEffects.None, 0);

            //Show the arrows
            leftArrow.Draw(batch, new Vector2(250, Global.gameProperties.virtualHeight / 2), Color.White, 0,
                new Vector2(0, leftArrow.Height / 2), 1f);
            rightArrow.Draw(batch, new Vector2(Global.gameProperties.virtualWidth - 250, Global.gameProperties.virtualHeight / 2), Color.White, 0,
                new Vector2(rightArrow.Width, rightArrow.Height / 2), 1f, SpriteEffects.FlipHorizontally);

            #region Stars

            // The selected level's star row is shown only at rest, when progress is 0. Slots at or
            // past its rank use the empty texture, so a rank of 2 shows two stars and one empty
            // slot. The row is centered on three star widths.
            if (targetProgress == 0)
            {
                int stars = star.Width * 3;
                for (int i = 0; i < 3; i++)
                {
                    Texture2D currentStar = star;
                    if (i >= Profile.rank[selectedLevel])
                        currentStar = nostar;

                    batch.Draw(currentStar,
                        new Vector2(Global.gameProperties.virtualWidth / 2 - stars / 2 + i * star.Width, 668), null, Color.White, 0, new Vector2(0, star.Height / 2), 1f,
                        SpriteEffects.None, 0);

                }
            }

            #endregion

            string instructions = "_" + " SELECT " + '`' + " BACK";
            Global.gameProperties.gameFont.DrawString(batch, instructions,
                new Vector2(Global.gameProperties.virtualWidth - 90, Global.gameProperties.virtualHeight - 80
                          - Global.gameProperties.gameFont.Height),
                .8f, BitmapFont.Justification.RIGHT);
        }

        public void DrawLevel(SpriteBatch batch, int level, Vector2 position, float scale)
        {
            Color levelColor = Color.White;

            // A locked level is drawn at alpha 0.4 and covered by the lock texture at the same
            // center and scale.
            if (!Profile.unlocked[level])
            {
                levelColor = new Color(1, 1, 1, .4f);
            }

            batch.Draw(levels[level].image, position, null, levelColor,
                0, new Vector2(levels[level].image.Width / 2, levels[level].image.Height / 2),
                scale, SpriteEffects.None, 0);

            if (!Profile.unlocked[level])
            {
                batch.Draw(locked, position, null, Color.White,
                    0, new Vector2(locked.Width / 2, locked.Height / 2),
                    scale, SpriteEffects.None, 0);
            }

            // The complete badge is anchored at the image's scaled top-right corner. Its origin
            // puts the badge's right edge 10 units left of that corner and its top 10 units above
            // it, both scaled.
            if (Profile.Complete(level))
            {
                batch.Draw(complete,
                        position + new Vector2(levels[level].image.Width / 2, -levels[level].image.Height / 2) * scale,
                        null, Color.White, 0, new Vector2(complete.Width + 10, 10),
                        scale, SpriteEffects.None, 0);
            }
        }
    }
}
