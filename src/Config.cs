/*
 * Holds game-wide settings in static fields and saves some of them to options.ini in the profile's
 * storage container as key=value lines. The static constructor switches every path, enemy and
 * spell toggle on, then clears three enemy and spell defaults. Write and Read each open the
 * container themselves through Profile and stop early when it stays null. Read applies only the
 * keys its switch knows, so the order of lines in the file does not matter.
 */
using System;
using ValviVan.Engine;

namespace ValviVan
{
    static class Config
    {
        public const float backgroundVolume = 0.68f;
        public static bool freeSpeed = false;
        public static bool colorBlind = false;
        public static bool debugBeats = false;

        public static bool playBackground = true;

        public static bool togglePaths = true;
        /// <summary>
        /// One flag per path, enemy type and spell, sized from the Global counts and indexed by the
        /// enum value cast to int, as the static constructor does.
        /// </summary>
        public static bool[] togglePathStates = new bool[Global.pathCount];
        public static bool[] toggleEnemyStates = new bool[Global.enemyCount];
        public static bool[] toggleSpellStates = new bool[Global.spellCount];

        //For story mode
        public static string playSong = "";

        public static bool titleSafeSet = false;
        /// <summary>
        /// Saved and loaded as a whole number under the displayoffset key.
        /// </summary>
        public static int displayOffsetMs = 0;

        /// <summary>
        /// Runs once before Config is first used, so the arrays are already sized here. The loops
        /// must come first, or they would set the three defaults below back to true.
        /// </summary>
        static Config()
        {
            for (int i = 0; i < togglePathStates.Length; i++)
            {
                togglePathStates[i] = true;
            }

            for (int i = 0; i < toggleEnemyStates.Length; i++)
            {
                toggleEnemyStates[i] = true;
            }

            for (int i = 0; i < toggleSpellStates.Length; i++)
            {
                toggleSpellStates[i] = true;
            }

            toggleEnemyStates[(int)EnemyType.BEATCHANGE] = false; //default BionicSpider to off
            toggleEnemyStates[(int)EnemyType.TIMECHANGE] = false; //default Bacteria to off

            toggleSpellStates[(int)Element.WIND] = false; //default Retreat to off

        }

        public static void Write()
        {
            Profile.OpenContainer();
            // If opening leaves no container, there is nowhere to write and the method ends here.
            if (Profile.storageContainer == null) return;


            using System.IO.StreamWriter sw = new System.IO.StreamWriter(Profile.storageContainer.OpenFile("options.ini", System.IO.FileMode.Create));
            // FileMode.Create replaces any existing file, so afterwards it holds only the lines
            // written below.
            sw.WriteLine("width=" + Global.gameProperties.targetWidth);
            sw.WriteLine("height=" + Global.gameProperties.targetHeight);

            // Flags are written as 1 or 0, and Read treats any value other than 1 as off.
            if (Global.fullscreen) sw.WriteLine("fullscreen=1");
            else sw.WriteLine("fullscreen=0");

            // Volumes are kept as fractions and written as whole percentages, so 0.5 is saved as
            // 50; Read divides by 100 again.
            sw.WriteLine("volume=" + (int)Math.Round(MusicManager.MusicVolume * 100.0f));
            sw.WriteLine("soundvolume=" + (int)Math.Round(MusicManager.SoundVolume * 100.0f));

            if (colorBlind) sw.WriteLine("colorblind=1");
            else sw.WriteLine("colorblind=0");

            if (Global.gameProperties.showHealthBar) sw.WriteLine("healthbar=1");
            else sw.WriteLine("healthbar=0");
            
            if (titleSafeSet) sw.WriteLine("titlesafeset=1");
            else sw.WriteLine("titlesafeset=0");

            // Only the title-safe size is saved. Read rebuilds the area's position from it by
            // centering it.
            sw.WriteLine("titlesafewidth=" + Global.gameProperties.titleSafeArea.Width);
            sw.WriteLine("titlesafeheight=" + Global.gameProperties.titleSafeArea.Height);

            sw.WriteLine("displayoffset=" + displayOffsetMs);

            // The writer is closed, flushing its lines, before the container is closed.
            sw.Close();
            Profile.CloseContainer();
        }

        public static void Read()
        {
            Profile.OpenContainer();
            if (Profile.storageContainer == null) return;
            // When the file is missing, the current values stay as they are: the static defaults,
            // or whatever was last set.
            if (Profile.storageContainer.FileExists("options.ini"))
            {
                using System.IO.StreamReader sr = new System.IO.StreamReader(Profile.storageContainer.OpenFile("options.ini", System.IO.FileMode.Open));

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // Splitting on '=' puts the key in parts[0] and the value in parts[1]. Any
                    // text after a second '=' lands in later parts and is ignored.
                    string[] parts = line.Split('=');

                    // Keys match in any letter case, and a line with an unknown key is skipped.
                    // Flags are on only when the value is exactly 1. Volumes may have a fraction,
                    // as older files were written with one.
                    switch (parts[0].ToLower())
                    {
                        case "fullscreen":
                            Global.fullscreen = (parts[1] == "1");
                            break;
                        case "volume":
                            MusicManager.MusicVolume = Convert.ToSingle(parts[1]) / 100.0f;
                            break;
                        case "soundvolume":
                            MusicManager.SoundVolume = Convert.ToSingle(parts[1]) / 100.0f;
                            break;
                        case "colorblind":
                            colorBlind = (parts[1] == "1");
                            break;
                        case "healthbar":
                            Global.gameProperties.showHealthBar = (parts[1] == "1");
                            break;
                        case "titlesafeset":
                            titleSafeSet = parts[1] == "1";
                            break;
                        case "titlesafewidth":
                            Global.gameProperties.titleSafeArea.Width = Convert.ToInt32(parts[1]);
                            // The area is centered horizontally: with a virtual width of 1280 and
                            // a saved width of 1152, X becomes 640 - 576 = 64. Both halves use
                            // integer division, so odd values round down.
                            Global.gameProperties.titleSafeArea.X = Global.gameProperties.virtualWidth / 2 - Convert.ToInt32(parts[1]) / 2;
                            break;
                        case "titlesafeheight":
                            Global.gameProperties.titleSafeArea.Height = Convert.ToInt32(parts[1]);
                            // Y is centered the same way from the virtual height. It does not
                            // depend on whether the width line came first.
                            Global.gameProperties.titleSafeArea.Y = Global.gameProperties.virtualHeight / 2 - Convert.ToInt32(parts[1]) / 2;
                            break;
                        case "displayoffset":
                            displayOffsetMs = Convert.ToInt32(parts[1]);
                            break;
                        default:
                            break;
                    }
                }
                sr.Close();
            }
            Profile.CloseContainer();
        }
    }
}
