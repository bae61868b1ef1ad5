using System;
using System.Linq;

using ValviVan.GameScreens;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ValviVan.Engine
{
    /**
     * PRIMARY CLASS: EnemyManager
     * DESCENDED FROM: N/A
     * PART OF: Engine.[DERIVED], Engine.[PRIMARY]
     * MEMBERS:
     *      GameEngine engineReference;
     *      SpriteSheet[] enemyGraphics;
     *      String[] enemyGraphicsFiles;
     *      Texture2D[] colorblindGraphicsXBox, colorblindGraphicsWindows;
     *      String[] colorblindFilesXBox, colorblindFilesWindows;
     * 
     *      void PlaceEnemy(): Chooses whether or not to place an enemy at all.
     *      void Update(int): Takes down the noteValue and updates with the time signature.
     *      void PutEnemy(EnemyType, Direction, int, bool): Puts an enemy in the map, side stepping the Rhythm engine to do so.
     *      void RemoveEnemy(Direction, int): Removes an enemy from the map.
     *      void SpeedEnemy(Direction, int): Speeds up the enemy on the given path and beat.
     *      Enemy CreateEnemy(EnemyType, Direction, int, bool): Creates an enemy from engineReference's stored references.
     * 
     * VARIABLES: 
     *      NONE
     * FUNCTIONS: 
     *      EnemyManager( GameEngine ):
     *              Creates an enemymanager with default enemy settings and references the engine passed for the constructor call.
     *      GetGraphic( EnemyType ):
     *              Returns a texture corresponding to the type of enemy given.
     * 
     *      getColorblindGraphics( EnemyType )
     *              Returns a gfx icon corresponding to the stated enemy type.
     */
    class EnemyManager
    {
        /// <summary>
        /// Caps freqAdjustment so FREQUENCY - freqAdjustment never falls below 0. At the cap it is
        /// 0, and the timer test in PlaceEnemy always passes.
        /// </summary>
        private const int FREQADJUSTCAP = 4;
        private const int MAX_TRIANGLES = 3;
        private const int MAX_SPEEDS = 2;
        private const int MAX_TIMES = 1;

        public const int ENEMYDAMAGE = 50;

        private int freqAdjustment = 0;

        private GameEngine engineReference;
        private SpriteSheet[] enemyGraphics;
        private String[] enemyGraphicsFiles;

        private Texture2D[] colorblindGraphicsXBox;
        private String[] colorblindFilesXBox;

        private Texture2D[] colorblindGraphicsWindows;
        private String[] colorblindFilesWindows;

        public static Texture2D messUp;

        /// <summary>
        /// Each call raises the engine's minenemies by one with no limit here, while freqAdjustment
        /// stops at FREQADJUSTCAP.
        /// </summary>
        public void AdvanceDifficulty()
        {
            engineReference.minenemies++;
            freqAdjustment++;
            if (freqAdjustment > FREQADJUSTCAP)
                freqAdjustment = FREQADJUSTCAP;
        }

        /**
         * GetGraphic(void):
         *      Returns an enemy graphic based off the EnemyType passed to it.
         */
        public SpriteSheet getGraphic(EnemyType type)
        {
            return enemyGraphics[(int)type];
        }

        /// <summary>
        /// Returns from the Xbox icon set. TRIANGLE and index 6 have no icon file and yield null.
        /// </summary>
        public Texture2D getColorblindGraphic(EnemyType type)
        {
            return colorblindGraphicsXBox[(int)type];
        }

        /// <summary>
        /// This is subtracted from the 7 sprite indices when rolling a type. Next(7 - 1) draws 0 to
        /// 5, so Update never rolls index 6.
        /// </summary>
        private int NOSPAWNCOUNT = 1;
        private int FREQUENCY = 4;  // Roll a Rand(0x4) to see if we're even putting in an enemy.

        #region Class Methods
        /**
         * EnemyManager(GameEngine):
         *      Constructor for the EnemyManager.
         */
        public EnemyManager(GameEngine engine)
        {
            engineReference = engine;
            enemyGraphicsFiles = new String[Global.enemyCount];
            enemyGraphicsFiles[(int)EnemyType.FIRE] = "Engine/Enemy/enemy_fire_frames";
            enemyGraphicsFiles[(int)EnemyType.EARTH] = "Engine/Enemy/enemy_earth_frames";
            enemyGraphicsFiles[(int)EnemyType.WATER] = "Engine/Enemy/enemy_water_frames";
            enemyGraphicsFiles[(int)EnemyType.TRIANGLE] = "Engine/Enemy/enemy_triangle_frames";
            enemyGraphicsFiles[(int)EnemyType.BEATCHANGE] = "Engine/Enemy/enemy_speed_frames";
            enemyGraphicsFiles[(int)EnemyType.TIMECHANGE] = "Engine/Enemy/enemy_time_frames";
            // Only TimeChangeEnemy puts a TIMETRIANGLE on the map.
            enemyGraphicsFiles[(int)EnemyType.TIMETRIANGLE] = "Engine/Enemy/enemy_time_triangle_frames";

            //X BOX
            colorblindFilesXBox = new String[enemyGraphicsFiles.Length];
            // The icon table is sized to match the sprite table so one EnemyType index works for
            // both. TRIANGLE and index 6 stay null.
            colorblindFilesXBox[(int)EnemyType.FIRE] = "Generic/b_bw";
            colorblindFilesXBox[(int)EnemyType.EARTH] = "Generic/a_bw";
            colorblindFilesXBox[(int)EnemyType.WATER] = "Generic/x_bw";
            colorblindFilesXBox[(int)EnemyType.BEATCHANGE] = "Generic/y_bw";
            colorblindFilesXBox[(int)EnemyType.TIMECHANGE] = "Generic/y_bw";

            //WINDOWS
            colorblindFilesWindows = new String[enemyGraphicsFiles.Length];
            colorblindFilesWindows[(int)EnemyType.FIRE] = "Generic/kkey";
            colorblindFilesWindows[(int)EnemyType.EARTH] = "Generic/lkey";
            colorblindFilesWindows[(int)EnemyType.WATER] = "Generic/jkey";
            colorblindFilesWindows[(int)EnemyType.BEATCHANGE] = "Generic/ikey";
            colorblindFilesWindows[(int)EnemyType.TIMECHANGE] = "Generic/ikey";

            enemyGraphics = new SpriteSheet[enemyGraphicsFiles.Length];

            colorblindGraphicsXBox = new Texture2D[colorblindFilesXBox.Length];
            colorblindGraphicsWindows = new Texture2D[colorblindFilesWindows.Length];
            // This must come last, because LoadContent reads the file tables and writes into the
            // arrays allocated above.
            LoadContent();
        }

        public void Reset()
        {
            // Clears only freqAdjustment. minenemies and timeSincePlacement keep their values.
            freqAdjustment = 0;
        }

        public void LoadContent()
        {
            for (int i = 0; i < enemyGraphicsFiles.Length; i++)
            {
                enemyGraphics[i] = Global.gameProperties.content.Load<SpriteSheet>(enemyGraphicsFiles[i]);
            }

            // Null file entries are skipped, which leaves those icon slots null.
            for (int i = 0; i < colorblindFilesXBox.Length; i++)
            {
                if (colorblindFilesXBox[i] != null)
                {
                    colorblindGraphicsXBox[i] = Global.gameProperties.content.Load<Texture2D>(colorblindFilesXBox[i]);
                }
            }

            for (int i = 0; i < colorblindFilesWindows.Length; i++)
            {
                if (colorblindFilesWindows[i] != null)
                {
                    colorblindGraphicsWindows[i] = Global.gameProperties.content.Load<Texture2D>(colorblindFilesWindows[i]);
                }
            }

            // The field is static, so each LoadContent call replaces the texture shared by every
            // instance.
            messUp = Global.gameProperties.content.Load<Texture2D>("Engine/Enemy/Mistake");
        }

        /**
         * PlaceEnemy(void):
         *      Chooses whether or not to place an enemy.
         *      Will guarantee an enemy in place as needed.
         */
        private int timeSincePlacement = 0;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so below minenemies this returns true regardless of
        /// the timer, CanSpawn or maxenemies. Random.Next is reached only while timeSincePlacement
        /// &lt; FREQUENCY - freqAdjustment, so its argument is at least 1. Example: FREQUENCY 4,
        /// freqAdjustment 1 and timeSincePlacement 1 give Next(2), a 1 in 2 chance. At
        /// timeSincePlacement 3, placement is forced.
        /// </summary>
        private bool PlaceEnemy()
        {
            return (timeSincePlacement >= FREQUENCY - freqAdjustment || Global.gameProperties.random.Next(FREQUENCY - freqAdjustment - timeSincePlacement) == 0)
                && (engineReference.rhythm.currentSong.CanSpawn)
                && (engineReference.map.CountEnemies() < engineReference.maxenemies) || engineReference.map.CountEnemies() < engineReference.minenemies;
        }

        /**
         * Update(int):
         *      Will attempt to place a enemy if nothing is there.
         *      Will place an enemy at the maximum noteValue or below.
         */
        public void Update(int noteValue, TimeSignature signature)
        {
            // Ticks whose noteValue is above the signature's noteValue, or that occur while the
            // song cannot spawn, do nothing and do not advance timeSincePlacement.
            if (engineReference.rhythm.currentSong.CanSpawn && noteValue <= signature.noteValue)
            {
                if (PlaceEnemy())
                {
                    EnemyType type;
                    // Rerolls until an allowed type comes up, so at least one of indices 0 to 5
                    // must be true in enemiesAllowed or this never ends.
                    do
                    {
                        type = (EnemyType)Global.gameProperties.random.Next(Global.enemyCount - NOSPAWNCOUNT);
                    } while (!engineReference.enemiesAllowed[(int)type]);

                    int pick;
                    // Path indices at or beyond pathsAllowed.Length count as allowed. At least one
                    // usable path must exist or this never ends.
                    do
                    {
                        pick = Global.gameProperties.random.Next(engineReference.map.PathCount);
                    } while (pick < engineReference.pathsAllowed.Length && !engineReference.pathsAllowed[pick]);

                    // When a per-type cap is reached, nothing spawns and timeSincePlacement is
                    // left unchanged, so the next tick retries with the same timer.
                    if ((type != EnemyType.TRIANGLE || engineReference.map.CountEnemy(EnemyType.TRIANGLE) < MAX_TRIANGLES) &&
                        (type != EnemyType.BEATCHANGE || engineReference.map.CountEnemy(EnemyType.BEATCHANGE) < MAX_SPEEDS))
                    {
                        // TIMECHANGE is held to MAX_TIMES. It is checked separately from the other
                        // caps but has the same effect.
                        if (type == EnemyType.TIMECHANGE && engineReference.map.CountEnemy(EnemyType.TIMECHANGE) >= MAX_TIMES)
                            return;
                        timeSincePlacement = 0;
                        // Enemies placed here always start at beat 0 and are never children.
                        PutEnemy(type, (Direction)pick, 0, false);
                    }
                }
                else
                {
                    timeSincePlacement++;
                }
            }
        }
        /**
        * PutEnemy(EnemyType, Direction, int):
        *      Puts an enemy on the map.
        */
        public void PutEnemy(EnemyType type, Direction path, int beat, bool isChild)
        {
            engineReference.map.PutEnemy(CreateEnemy(type, path, beat, isChild), path, beat);
        }

        /**
         * RemoveEnemy(Direction, int):
         *      Generically removes an enemy.  Left in as a legacy method.
         */
        public void RemoveEnemy(Direction path, int beat)
        {
            engineReference.map.RemoveEnemy(path, beat);
            engineReference.map.ReallyRemoveEnemy(path, beat);
        }

        /**
         * SpeedEnemy(Direction, int):
         *      Speeds up the movement of an enemy to catch up with the Beat-Enemy.
         */
        public void SpeedEnemy(Direction path, int beat)
        {
            engineReference.map.SpeedEnemy(path, beat);
        } 

        /**
         * PushEnemy(Direction, int):
         *      Pushes an enemy back toward the path.
         */
        public void PushEnemy(Direction path, int beat)
        {
            engineReference.map.PushEnemy(path,beat);
        }

        /**
         * CreateEnemy(EnemyType, Direction, int):
         *      Creates an enemy at the engine's speed.
         */
        public Enemy CreateEnemy(EnemyType type, Direction path, int beat, bool isChild)
        {
            // Each enemy takes the rhythm's time signature as it stands at creation.
            TimeSignature signature = engineReference.rhythm.timeSignature;
            Enemy enemy = null;
            // Any type without a case leaves enemy null, and PutEnemy passes that null on to the
            // map.
            switch (type)
            {
                case EnemyType.FIRE:
                    enemy = new FireEnemy(this, engineReference, signature, path, isChild);
                    break;
                case EnemyType.WATER:
                    enemy = new WaterEnemy(this, engineReference, signature, path, isChild);
                    break;
                case EnemyType.EARTH:
                    enemy = new EarthEnemy(this, engineReference, signature, path, isChild);
                    break;
                case EnemyType.TRIANGLE:
                    enemy = new TriangleEnemy(this, engineReference, signature, path, isChild);
                    break;

                case EnemyType.BEATCHANGE:
                    enemy = new BeatChangeEnemy(this, engineReference, signature, path, isChild);
                    break;
                case EnemyType.TIMECHANGE:
                    enemy = new TimeChangeEnemy(this, engineReference, signature, path, isChild);
                    break;
                case EnemyType.TIMETRIANGLE:
                    enemy = new TimeTriangleEnemy(this, engineReference, signature, path, isChild);
                    break;
            }
            return enemy;
        }
        #endregion
    }
}
