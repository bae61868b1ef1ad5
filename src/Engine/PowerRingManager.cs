/*
 * Spawns power rings on the game map and builds them. The constructor maps each PowerRingType to a
 * content path stored at the index of its enum value, then loads one texture per entry; GetGraphic
 * later reads that texture by the same index. Each Update call may, by chance, pick a ring type, a
 * path and a beat. CreatePowerRing then builds the matching subclass, sets its path and note spot,
 * and hands it to the map.
 */
using Microsoft.Xna.Framework.Graphics;
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class PowerRingManager
    {
        /// <summary>
        /// Passed to every ring created, and read for the current song, the map and the time
        /// signature.
        /// </summary>
        GameEngine engineReference;
        public const int POINTBONUS = 250;
        public const int POINTSUBTRACT = -250;
        public const float MULTIPLIER = 2f;
        public const int MULTIPLIER_PERSISTENCE = 15000; // 15 secs
        public const int TEMPOMOD = -10;
        public const int TEMPOMOD_PERSISTENCE = 10000; // 10 secs
        string[] powerRingGrahicsFiles;
        Texture2D[] powerRingGraphics;

        /// <summary>
        /// Indexes by the enum's integer value, so it only works for values below
        /// Global.powerRingCount, and only after LoadContent has filled that slot.
        /// </summary>
        public Texture2D GetGraphic(PowerRingType type)
        {
            return powerRingGraphics[(int)type];
        }

        public PowerRingManager(GameEngine engine)
        {
            this.engineReference = engine;

            // Sized by Global.powerRingCount, and any slot not assigned below stays null.
            this.powerRingGrahicsFiles = new string[Global.powerRingCount];
            this.powerRingGrahicsFiles[(int)PowerRingType.ANCIENTCALL] = "Engine/PowerRing/ring_ancientcall";
            this.powerRingGrahicsFiles[(int)PowerRingType.CLEANSE] = "Engine/PowerRing/ring_cleanse";
            this.powerRingGrahicsFiles[(int)PowerRingType.MULTIPLIER] = "Engine/PowerRing/ring_multiplier";
            this.powerRingGrahicsFiles[(int)PowerRingType.POINTBONUS] = "Engine/PowerRing/ring_pointbonus";
            this.powerRingGrahicsFiles[(int)PowerRingType.POINTSUBTRACTOR] = "Engine/PowerRing/ring_pointsubtractor";
            this.powerRingGrahicsFiles[(int)PowerRingType.REDUCETEMPO] = "Engine/PowerRing/ring_reducetempo";
            this.powerRingGrahicsFiles[(int)PowerRingType.REVERSE] = "Engine/PowerRing/ring_reverse";
            this.powerRingGrahicsFiles[(int)PowerRingType.ROTATE] = "Engine/PowerRing/ring_rotate";
            this.powerRingGrahicsFiles[(int)PowerRingType.SPEEDSUMMON] = "Engine/PowerRing/ring_speedsummon";
            this.powerRingGrahicsFiles[(int)PowerRingType.TIMESUMMON] = "Engine/PowerRing/ring_timesummon";

            // Holds one texture for each path entry, at the same index.
            this.powerRingGraphics = new Texture2D[powerRingGrahicsFiles.Length];

            LoadContent();
        }

        public void LoadContent()
        {
            for (int i = 0; i < powerRingGrahicsFiles.Length; i++)
            {
                // Calling this again reloads every texture into the same slots.
                powerRingGraphics[i] = Global.gameProperties.content.Load<Texture2D>(powerRingGrahicsFiles[i]);
            }
        }

        public void Update(int noteValue, TimeSignature signature)
        {
            if (engineReference.rhythm.currentSong.CanSpawn)
            {
                // The path is drawn on every call while spawning is allowed, even when no ring
                // gets placed.
                int path = Global.gameProperties.random.Next(engineReference.map.PathCount);
                // A ring is considered only on notes whose value matches the signature's note
                // value, and then only with a one in eight chance.
                if (noteValue == signature.noteValue && Global.gameProperties.random.Next(8) == 0)
                {
                    // Draws any index below Global.powerRingCount, and a value that matches no
                    // case in CreatePowerRing yields a null ring.
                    PowerRingType tempType = (PowerRingType)Global.gameProperties.random.Next(Global.powerRingCount);
                    // Example with PathLength 18 and beats 4: (18 - 2) / 4 = 4, Next(4) gives 0 to
                    // 3, times 4 gives 4 to 16, plus 1 gives 5 to 17. So the beat is one past a
                    // multiple of beats and at least beats + 1.
                    int beat = 1 + (1 + Global.gameProperties.random.Next((engineReference.map.PathLength - 2) / signature.beats)) * signature.beats;
                    // The same converted direction goes to both the ring and the map.
                    engineReference.map.PutPowerRing(CreatePowerRing(tempType, Methods.IsDirection(path), beat), Methods.IsDirection(path), beat);
                }
            }
        }

        public PowerRing CreatePowerRing(PowerRingType type, Direction path, int beat)
        {
            TimeSignature timeSignature = engineReference.rhythm.timeSignature;

            // Stays null when type matches no case, and that null is returned.
            PowerRing newPowerRing = null;
            switch (type)
            {
                case PowerRingType.ANCIENTCALL:
                    newPowerRing = new AncientCallRing(this, engineReference); break;
                case PowerRingType.CLEANSE:
                    newPowerRing = new CleanseRing(this, engineReference); break;
                case PowerRingType.MULTIPLIER:
                    newPowerRing = new MultiplierRing(this, engineReference); break;
                case PowerRingType.POINTBONUS:
                    newPowerRing = new PointBonusRing(this, engineReference); break;
                case PowerRingType.POINTSUBTRACTOR:
                    newPowerRing = new PointSubtractorRing(this, engineReference); break;
                case PowerRingType.REDUCETEMPO:
                    newPowerRing = new ReduceTempoRing(this, engineReference); break;
                case PowerRingType.REVERSE:
                    newPowerRing = new ReverseRing(this, engineReference); break;
                case PowerRingType.ROTATE:
                    newPowerRing = new RotateRing(this, engineReference); break;
                case PowerRingType.SPEEDSUMMON:
                    newPowerRing = new SpeedSummonRing(this, engineReference); break;
                case PowerRingType.TIMESUMMON:
                    newPowerRing = new TimeSummonRing(this, engineReference); break;
            }
            // The ring knows its own spot: CleanseRing looks at the spot behind it.
            if (newPowerRing != null)
            {
                newPowerRing.path = path;
                // Uses the rhythm's current time signature, not the one given to Update. The first
                // value is (beat - 1) modulo beats; adding beats - 1 keeps it non-negative for
                // beat 0. For example, with beats 4 and beat 5, (3 + 5) % 4 = 0.
                newPowerRing.location = new NoteSpot((timeSignature.beats - 1 + beat) % timeSignature.beats, beat);
            }
            return newPowerRing;
        }
    }
}
