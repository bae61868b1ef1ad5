/*
 * Static shared state read and written across the game: fixed counts, one GameProperties object
 * holding content, graphics and the screen manager, and flags raised by one screen and read by
 * another.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace ValviVan
{
    static class Global
    {
        public const bool finalize = true;
        public const bool THREADED_LOADING = true;
        public const int pathCount = 8;
        public const int enemyCount = 7;
        public const int spellCount = 4;
        public const int powerRingCount = 10;
        public static PlayerIndex controllingPlayer;
        public static Game1 game;
        /// <summary>
        /// Returns the single instance created at type initialisation; Game1.Initialize fills its
        /// fields before any screen is created.
        /// </summary>
        public static GameProperties gameProperties
        {
            get
            {
                return mGameProperties;
            }
        }

        public static Microsoft.Xna.Framework.Storage.StorageDevice storageDevice;
        public static bool fullscreen = false;
        public static bool godMode = false;
        public static bool isDevHost = false;
        public static bool insufficientPrivileges = false;
        /// <summary>
        /// MainMenu.Update reads and clears it, then returns to the title screen.
        /// </summary>
        public static bool forcequit = false;
        public static bool konami = false;
        public static bool storageDeviceSet = false;
        /// <summary>
        /// Gates MainMenu's one-time title-safe calibration.
        /// </summary>
        public static bool configLoaded = false;
        private static GameProperties mGameProperties = new GameProperties();
        /// <summary>
        /// Queries Guide on every read rather than caching the result.
        /// </summary>
        public static bool IsTrial { get{ return Guide.IsTrialMode; }}
        public static bool mIsTrial = true; // Set to false for master version of this SOURCE file
        /// <summary>
        /// False on this desktop build, which is played with a keyboard and has no pad to lose.
        /// </summary>
        public static bool IsXBox { get { return false; } }
        public static bool wasTrial;
    }
}
