/*
 * Drives the game's musical clock: stopwatch time becomes 32nd-note ticks, and each tick advances
 * the map, enemies, power rings, background and input at the matching note size. It also owns the
 * song cycle: in infinite mode songs load on a background thread and PrepareSong swaps them in. It
 * draws the metronome rings and the floating notes of enemy phrases. LoadContent must run before
 * Update, since it makes the song current and starts the stopwatch through Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ValviVan.GameScreens;
using System.Threading;
using System.Diagnostics;

namespace ValviVan.Engine
{
    class Rhythm
    {
        /// <summary>
        /// SmallestNoteLength is MeasureLength / 32. At 120 bpm with noteValue 4, a tick is 2000 /
        /// 32 = 62.5 ms, and a quarter-note beat spans 32 / 4 = 8 ticks.
        /// </summary>
        public const int SMALLESTNOTE = 32;                         //32nd notes in a measure
        /// <summary>
        /// SetPhraseLength caps a phrase at this many notes, one of which plays at once.
        /// </summary>
        private const int MAXPHRASENOTES = 3;                       //Maximum amount of notes in a phrase

        private GameEngine engineReference;                         //Events of Game Engine + curr Song
        /// <summary>
        /// Set by LoadNextSong and cleared by PrepareSong; Update starts a new load only while both
        /// this and nextSong are null.
        /// </summary>
        Thread songLoaderThread;                                    //A separate thread to load new songs
        Song nextSong;                                              //Next song once loaded in

        private EnemyManager enemyManager;                          //Reference to EnemyManager
        private PowerRingManager powerRingManager;                  //Reference to own PowerRingManager

        public Song currentSong;                                    //Current playing song
        public bool SongLoadDone { get { return true; } }
        public bool SongIsOver { get { return currentSong.SongIsOver; } }
        public bool HasSong { get { return currentSong != null; } }

        private Stopwatch timer;                                    //Used to count deltaTimes between updates
        private SpriteSheet beatRing;                               //Spritesheet of beat
        private List<BeatRing> beatRingSprites;                     //Beat that pulses to the beat
        /// <summary>
        /// A color requested in the first 30% of a beat goes onto the first ring in the list.
        /// Later, or with no ring, it is held and given to the next ring that Update creates.
        /// Example at 120 bpm: BigNoteTime is 500 ms, so the window is the 150 ms after a beat.
        /// </summary>
        public void SetBeatRing(Color color)
        {
            foreach (BeatRing ring in beatRingSprites)              //Set beat ring to new color
                if (engineReference.rhythm.TimeFromLastBig <= engineReference.rhythm.BigNoteTime * .3f)
                {
                    ring.color = color;
                    return;
                }
            isNext = true;
            nextBeatRing = color;
        }
        private Color nextBeatRing = Color.White;                   //Next color of beat ring
        private bool isNext = false; 

        public int measureSize { get; private set; }                //Measure defined by time signature
        public TimeSignature timeSignature { get; private set; }    //New time signature!
        /// <summary>
        /// Milliseconds measured but not yet turned into ticks; Update adds each frame's time and
        /// takes SmallestNoteLength off per tick.
        /// </summary>
        private double leftover;                                    //Leftover updates
        /// <summary>
        /// 1-based tick within the measure once Update has ticked; 0 right after Reset.
        /// </summary>
        private int measurePosition;                                //Position in the measure
        public double bpm { get; private set; }                     //BPM of new song
        /// <summary>
        /// A beat lasts 60000/bpm ms, times noteValue. Example: 120 bpm with noteValue 4 gives 2000
        /// ms. A ring's tempo change is added to the song's bpm while it lasts.
        /// </summary>
        public double MeasureLength { get { return 60000 / (bpm + engineReference.tempoAdjustment) * timeSignature.noteValue; } }   //The length of a whole measure in MS
        public double SmallestNoteLength { get { return MeasureLength / SMALLESTNOTE; } }       //MS in updates
        public int BigSpace { get { return NoteSpace(timeSignature.noteValue); } }             //The length of the beat note value (32/4th note=8)
        public int NoteSpace(int noteValue) { return SMALLESTNOTE / noteValue; }               //Similar, just user defined note
        /// <summary>
        /// Rounds the tick up to a multiple of BigSpace. With BigSpace 8 and position 13,
        /// ceil(1.625) gives 16 here and floor gives 8 below, so TimeToNextBig is 3 ticks and
        /// TimeFromLastBig is 5. On a beat both give the same tick, so both times are 0.
        /// </summary>
        public int NextBigPosition { get                                                       //Get next time tick to play beat
        { return (int)(Math.Ceiling((float)measurePosition / (float)BigSpace) * BigSpace); } }
        public int LastBigPosition {get 
        { return (int)(Math.Floor((float)measurePosition / (float)BigSpace) * BigSpace); } }    //Similar, going backwards
        public double TimeToNextBig { get { return (NextBigPosition - measurePosition) * SmallestNoteLength; } }    //Time to NEXT BIG (MS)
        public double TimeFromLastBig { get { return (measurePosition - LastBigPosition) * SmallestNoteLength; } }  //Time from LAST BIG (MS)
        /// <summary>
        /// Config.displayOffsetMs is taken off the current time, so the time to the next beat grows
        /// by the offset and the time from the last beat shrinks by it.
        /// </summary>
        public double CTimeToNextBig {get {return (NextBigPosition) * SmallestNoteLength - ((measurePosition) * SmallestNoteLength - Config.displayOffsetMs); } }
        public double CTimeFromLastBig { get { return ((measurePosition) * SmallestNoteLength - Config.displayOffsetMs) - LastBigPosition * SmallestNoteLength; } }
        public double BigNoteTime { get { return BigSpace * SmallestNoteLength; } }             //Time between beats (MS)

        public int notesToPlay { get; private set; }                //How many notes in a random sequence?
        /// <summary>
        /// Starts an enemy phrase: the first note sounds and is drawn now, and the hold makes
        /// Update wait for the next beat or half-beat tick before playing another. Example: 5
        /// requested notes leave min(3, 5) - 1 = 2 for Update; a request of 1 leaves 0, and 0
        /// leaves -1, which Update treats as none.
        /// </summary>
        public void SetPhraseLength(int notesToPlay, Vector2 position, Element element)
        {
            this.position = position;
            this.element = element;
            EnemyNote(timeSignature.noteValue); //Play the sound effect for enemy shooting you
            enemyNoteHold = true;
            this.notesToPlay = Math.Min(MAXPHRASENOTES, notesToPlay) - 1;      //Min with max value
            engineReference.notes += this.notesToPlay + 2;
        }

        private Vector2 noteOffset = new Vector2(30f, 0f);          //Offset for other enemy notes

        /// <summary>
        /// Only the managers and lists are built here; the song and textures come in LoadContent,
        /// and the difficulty countdown is set to three minutes.
        /// </summary>
        public Rhythm(GameEngine engine, string song)
        {
            this.engineReference = engine;
            this.firstSong = song;
            enemyManager = new EnemyManager(this.engineReference);
            powerRingManager = new PowerRingManager(this.engineReference);

            notes = new List<EffectNote>();
            beatRingSprites = new List<BeatRing>();
            timeToAdvanceTotal = new TimeSpan(0, 3, 0);
        }

        public void AdvanceDifficulty()
        {
            enemyManager.AdvanceDifficulty();
        }

        /// <summary>
        /// Any load still running is aborted before a new thread starts, so songLoaderThread holds
        /// at most one live loader.
        /// </summary>
        public void LoadNextSong()
        {
            if (songLoaderThread != null && songLoaderThread.ThreadState != System.Threading.ThreadState.Stopped)
                songLoaderThread.Abort();
            songLoaderThread = new Thread(LoadRandomSong);
            songLoaderThread.Name = "songloader";
            songLoaderThread.Start();
        }
        /// <summary>
        /// Songs are not picked at random: directories are sorted ordinally and stepped through by
        /// thisSongIndex, which is incremented before use and wraps to 1, not 0. Example with A, B,
        /// C and index 2: the next call gives 3, which is past the last index, so B is loaded.
        /// </summary>
        public void LoadRandomSong()
        {
            string[] songDirectories = System.IO.Directory.GetDirectories(System.IO.Path.Combine("Content", "Song"));
            Array.Sort(songDirectories, StringComparer.Ordinal);
            thisSongIndex++;
            if (thisSongIndex > songDirectories.Length - 1)
                thisSongIndex = 1;
            string songDir = songDirectories[thisSongIndex];
            string[] songPath = songDir.Split(System.IO.Path.DirectorySeparatorChar);
            string songName = songPath[songPath.Length - 1];
            LoadSong("Song/" + songName + "/" + songName);
        }
        /// <summary>
        /// Fills nextSong only; the current song stays untouched until PrepareSong swaps it in.
        /// </summary>
        public void LoadSong(string song)
        {
            //Load song
            nextSong = Global.gameProperties.content.Load<Song>(song);
            nextSong.LoadContent();
            nextSong.Reset();
        }
        public void PrepareSong()
        {
            // Spins until the loader thread has stopped, so nextSong is fully loaded before it is
            // taken.
            if (songLoaderThread != null)
                while (songLoaderThread.ThreadState != System.Threading.ThreadState.Stopped) ;

            currentSong = nextSong;
            nextSong = null;
            songLoaderThread = null;

            currentSong.PlayNext();
            currentSong.Stop();

            //Get time signature
            ChangeTime(currentSong.timeSignature);
            bpm = currentSong.bpm;

            engineReference.timeLeft = currentSong.Length;
            engineReference.map.CastTimeSignature(timeSignature);
        }
        /// <summary>
        /// Restart song
        /// </summary>
        public void Play()
        {
            // Stopwatch.Reset stops and zeroes the timer. Update starts it again, and setting
            // timerLast to 0 keeps the first delta from going negative.
            MusicManager.Stop();
            currentSong.PlayNext();
            timer.Reset();
            timerLast = 0d;
        }
        public void Pause()
        {
            currentSong.Pause();
            foreach (BeatRing ring in beatRingSprites)
                ring.sprite.Pause();
        }
        public void Stop()
        {
            currentSong.Stop();
        }
        public void Resume()
        {
            currentSong.Resume();
            // Zeroing the stopwatch and timerLast drops all time since the last Update, so the
            // paused span never becomes ticks.
            timer.Reset();
            timerLast = 0d;
            foreach (BeatRing ring in beatRingSprites)
                ring.sprite.Resume();
        }
        /// <summary>
        /// The song must be loaded and made current by PrepareSong before Reset, which calls
        /// currentSong.Reset. In infinite mode the first song loads here on the calling thread, so
        /// PrepareSong has no loader to wait for.
        /// </summary>
        public void LoadContent()
        {
            //Load a song
            if (engineReference.IsInfinite)
                LoadRandomSong();
            else
                LoadSong(firstSong);
            PrepareSong();
            Reset();
            debug_step = Global.gameProperties.content.Load<SoundEffect>("Engine/Rhythm/step");
            //Visual beat
            beatRing = Global.gameProperties.content.Load<SpriteSheet>("Engine/Rhythm/metronome_frames");
            // Both arrays are indexed by Element, and only the earth, fire and water slots are
            // filled; Draw picks a slot by each note's element.
            quarternotes = new Texture2D[Global.spellCount];
            eighthnotes = new Texture2D[Global.spellCount];
            quarternotes[(int)Element.EARTH] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/quarterplantnote");
            quarternotes[(int)Element.FIRE] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/quarterfirenote");
            quarternotes[(int)Element.WATER] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/quarterwaternote");
            eighthnotes[(int)Element.EARTH] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/eighthplantnote");
            eighthnotes[(int)Element.FIRE] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/eigthhfirenote");
            eighthnotes[(int)Element.WATER] = Global.gameProperties.content.Load<Texture2D>("Engine/Spell/eighthwaternote");
        }
        public void Reset()
        {
            leftover = 0;
            measurePosition = 0;
            beatRingSprites.Clear();

            timeToAdvance = timeToAdvanceTotal;
            
            timer = Stopwatch.StartNew();           //Restart timer
            
            enemyManager.Reset();                   //Clear enemies
            notes.Clear();                          //Clear effects

            currentSong.Reset();                    //Restart song
            // The toggle starts false, so the first qualifying tick after a reset only flips it,
            // and the second one calls PlayNext.
            measure = false;                        //Reset measure
        }
        public void HandleInput(InputState input)
        {
        }
        public void Update(GameTime gameTime, AncientCall ancientCall = null)
        {
            //Keep track of time
            if (timer.ElapsedTicks >= double.MaxValue / 2)
            {
                timer.Reset();
                timerLast = 0;
            }

            if (!timer.IsRunning)
                timer.Start();
            // Ticks become milliseconds as delta / Stopwatch.Frequency * 1000; at a frequency of
            // 10,000,000, a delta of 166,667 ticks adds about 16.7 ms. While the engine is not
            // running, no time is added, and gameTime is zeroed so effect notes and the difficulty
            // countdown stand still.
            if (engineReference.isRunning)         //Only add time when actually Running (debugging)
                leftover += (timer.ElapsedTicks - timerLast) / Stopwatch.Frequency * 1000;

            else
                gameTime = new GameTime(TimeSpan.Zero, TimeSpan.Zero);  //Failsafe for trailing ticks

            // timerLast advances even while the engine is not running, so that time is dropped
            // rather than added later in one burst.
            timerLast = timer.ElapsedTicks;

            //SONGS
            if (engineReference.IsInfinite)
            {
                // PrepareSong clears both fields, so after a swap the next song starts loading on
                // the following Update.
                if (nextSong == null && songLoaderThread == null)   //Next song needed (first song loaded in LoadContent)
                {
                    LoadNextSong();
                }
            }

            //INFINITION
            if (engineReference.IsInfinite)
            {
                // This countdown uses game time, not stopwatch time. Each time three minutes run
                // out, difficulty is raised and the countdown restarts.
                timeToAdvance -= gameTime.ElapsedGameTime;
                if (timeToAdvance <= TimeSpan.Zero)
                {
                    AdvanceDifficulty();
                    timeToAdvance = timeToAdvanceTotal;
                }
            }

            //Update effect notes (all of them)
            for (int i = notes.Count - 1; i >= 0; i--)
            {
                notes[i].Update(gameTime);
                if (notes[i].Dead)
                    notes.RemoveAt(i);
            }

            //Update enemies in rhythm--------------------
            while (leftover >= SmallestNoteLength)
            {
                leftover -= SmallestNoteLength;
                //This may change during song, so we do this
                measurePosition++;
                // Wraps the position into 1..ticks per measure, recomputed each pass from the
                // current signature. For 3/4 that is 32 * 3 / 4 = 24: position 24 becomes 25, and
                // (25 - 1) % 24 + 1 gives 1.
                measurePosition = (measurePosition - 1) % ((SMALLESTNOTE * timeSignature.beats) / timeSignature.noteValue) + 1;        //Prevent overflow

                int measurePosSmall = (measurePosition - 1) % SMALLESTNOTE + 1;                             //32nd note in measure

                //Find biggest note type
                int note = SMALLESTNOTE;
                // Each factor of 2 in the position halves note, which gives the largest note
                // starting on this tick. Position 8 gives 4 (a quarter), 12 gives 8, 16 gives 2
                // and 32 gives 1; any odd position stays at 32.
                while (measurePosSmall % 2 == 0)
                {
                    measurePosSmall /= 2;
                    note /= 2;
                }

                if (note <= 4 && Config.debugBeats)
                {
                    debug_step.Play();
                }

                // Input hears every tick. The rest of the world advances only outside an ancient
                // call, which receives the tick through ReportBeat instead.
                engineReference.input.OnBeat(measurePosition, timeSignature, ancientCall);
                if (ancientCall == null)
                {
                    engineReference.map.Advance(note, timeSignature);             //Advance all the things
                    enemyManager.Update(note, timeSignature);
                    powerRingManager.Update(note, timeSignature);
                    engineReference.background.Advance(note, timeSignature);  //Bg elements

                    // A metronome ring starts on each tick at least as large as the signature's
                    // beat, which is every 8 ticks in 4/4. Its animation lasts one beat, 500 ms at
                    // 120 bpm.
                    if (note <= timeSignature.noteValue)
                    {
                        Sprite beat = new Sprite(this.beatRing);

                        beat.position = new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2);
                        beat.PlayAnimation("beat", new TimeSpan(0, 0, 0, 0, (int)(this.BigSpace * this.SmallestNoteLength)));
                        BeatRing beatRing = new BeatRing(beat, measurePosition);
                        beatRingSprites.Add(beatRing);

                        if (isNext)
                        {
                            isNext = false;
                            beatRing.color = nextBeatRing;
                        }
                    }

                    //New song when needed---------------------
                    if (note <= 1 || (note <= 2 && timeSignature.beats == 3))
                    {
                        if (HasSong)
                        {
                            if (measure)
                                currentSong.PlayNext();
                            measure = !measure;
                        }
                    }

                    // A beat tick always plays the next phrase note; a half-beat tick plays it
                    // only when the random draw is 0, about half the time. The tick's note size is
                    // passed on, so a half-beat tick in a quarter-note signature draws the eighth
                    // texture.
                    if (notesToPlay > 0 && !enemyNoteHold)
                    {
                        bool play = false;
                        if (note <= timeSignature.noteValue * 2 && Global.gameProperties.random.Next(2) == 0)
                            play = true;
                        else if (note <= timeSignature.noteValue)
                            play = true;

                        if (play)
                        {
                            notesToPlay--;
                            EnemyNote(note);
                        }
                    }

                    // The hold is released after the play check, so the tick that clears it cannot
                    // also play; the earliest next note falls on the following beat or half-beat
                    // tick.
                    if (note <= timeSignature.noteValue * 2)
                        enemyNoteHold = false;
                }
                else
                {
                    ancientCall.ReportBeat(measurePosition, note, timeSignature);
                }
            }//-----------------------------

            //INPUT        
            if (ancientCall == null)
                engineReference.input.HandleInputTimed(measurePosition);                                                //Handle input after the enemies
            else if (ancientCall.stage == 2)
                engineReference.input.HandleInputTimedAC(measurePosition, ancientCall);
            //Beat sprites
            for (int i = beatRingSprites.Count - 1; i >= 0; i--)                                    //Get rid of used beat
                if (!beatRingSprites[i].isPlaying)
                    beatRingSprites.RemoveAt(i);
        }

        /// <summary>
        /// Rings go to ScreenManager.alphabatch, not to the batch passed in, and are skipped while
        /// paused or while that batch is null. Effect notes use the given batch at 0.4 scale,
        /// centered on their texture.
        /// </summary>
        public void Draw(SpriteBatch batch, GameTime gameTime)
        {
            //Beats
            foreach (BeatRing beatRing in beatRingSprites)
                if (ScreenManager.alphabatch != null && !engineReference.isPaused)
                    beatRing.Draw(ScreenManager.alphabatch);
            //Effect Notes
            foreach (EffectNote note in notes)
            {
                Texture2D texture = quarternotes[(int)note.element];
                // Only note value 8 uses the eighth texture; any other value draws the quarter
                // one.
                if (note.noteValue == 8)
                    texture = eighthnotes[(int)note.element];
                batch.Draw(texture, note.position + note.offset, null,
                    note.color, 0f, new Vector2(texture.Width / 2, texture.Height / 2), .4f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Applies new time signature to map
        /// </summary>
        public void ChangeTime(TimeSignature newSig)
        {
            timeSignature = newSig;
            engineReference.map.CastTimeSignature(newSig);
            // Ticks per measure are 32 / noteValue * beats, so 32 for 4/4 and 24 for 3/4; the
            // modulo keeps the current position within the new size.
            measureSize = SMALLESTNOTE / timeSignature.noteValue * timeSignature.beats;
            measurePosition %= measureSize;
        }

        //Audio-visual debug
        public void PutEnemy(EnemyType type, Direction path, int beat)
        {
            // Passes false for the flag that enemy splits set to true.
            enemyManager.PutEnemy(type, path, beat, false);
        }
        public void EnemyNote(int noteValue)
        {
            EnemyNoteGraphic(noteValue);
            currentSong.EnemyNote();
        }
        public void EnemyNoteAC(int note)
        {
            currentSong.EnemyNote(note);
        }
        public void EnemyNoteGraphic(int noteValue)
        {
            // Example: a phrase set at (100, 200) draws its notes at (100, 200), (130, 200) and
            // (160, 200).
            notes.Add(new EffectNote(element, position, noteValue));
            position += noteOffset;
        }

        public TimeSpan timeToAdvance;                              //Time until infinite game advances to next set of direction setting
        public TimeSpan timeToAdvanceTotal;                         //NumSecond needed to advance

        public int thisSongIndex;                                   //Index of the current song directory in infinite mode

        SoundEffect debug_step;                      //Debug for beats

        Texture2D[] quarternotes;                                 //For Enemy Notes
        Texture2D[] eighthnotes;                                  //For Ancient Call notes

        Vector2 position;                                           //Position of each note
        Element element;                                            //Element of notes
        /// <summary>
        /// Set by SetPhraseLength and cleared by Update on the next beat or half-beat tick; while
        /// it is set, no further phrase note plays.
        /// </summary>
        bool enemyNoteHold;                                         //One or Many notes?

        List<EffectNote> notes;                                     //List of notes when you shoot a note/AC report

        string firstSong;                                           //Name of first song to be played

        /// <summary>
        /// Play and Resume zero this together with the stopwatch, so the next difference starts
        /// from 0.
        /// </summary>
        private double timerLast;                                   //Timer ticks at the last update
        private bool measure;                                       //Toggles every measure to advance the song
    }
    /// <summary>
    /// One metronome ring: a sprite tinted by color. Update removes it once its animation stops
    /// playing, and measurePos keeps the tick it was created on.
    /// </summary>
    class BeatRing
    {
        public Sprite sprite;
        public Color color;
        public bool isPlaying { get { return sprite.isPlaying; } }
        public int Width { get { return sprite.Width; } }
        public int Height { get { return sprite.Height; } }
        public int measurePos;

        public BeatRing(Sprite sprite, int measurePos)
        {
            this.sprite = sprite;
            color = Color.White;
            this.measurePos = measurePos;
        }

        public void Draw(SpriteBatch batch)
        {
            sprite.Draw(batch, color, 0f, new Vector2(sprite.Width / 2, sprite.Height / 2), .5f);
        }
    }
    /// <summary>
    /// A phrase note that floats up and sways for one second; Rhythm updates it with game time and
    /// drops it once Dead is true.
    /// </summary>
    class EffectNote
    {
        const double noteSpeed = 40f;
        const double frequency = 10;
        const double amplitude = 5;
        public Element element;
        public Vector2 position;
        public int noteValue;
        TimeSpan activeTime;
        static TimeSpan fadeTime = new TimeSpan(0, 0, 1);

        public Vector2 offset
        {
            get
            {
                // The note rises 40 px per second and sways ±5 px with sin(10 t). At 0.5 s, x is 5
                // * sin(5), about -4.8, and y is -20.
                return new Vector2((float)(Math.Sin(activeTime.TotalSeconds * frequency) * amplitude),
                    (float)(-(activeTime.TotalSeconds * noteSpeed)));
            }
        }
        public Color color
        {
            get
            {
                return Color.White;
            }
        }
        public bool Dead
        {
            get
            {
                return activeTime > fadeTime;
            }
        }

        public EffectNote(Element element, Vector2 position, int noteValue)
        {
            this.element = element;
            this.position = position;
            this.noteValue = noteValue;
            activeTime = TimeSpan.Zero;
        }

        public EffectNote(Enemy enemy, Vector2 position, int noteValue)
        {
            // Takes the enemy's element, following a triangle enemy to its current type; .Value
            // throws InvalidOperationException when there is no element.
            this.element = Methods.EnemyToElement(enemy).Value;
            this.position = position;
            this.noteValue = noteValue;
            activeTime = TimeSpan.Zero;
        }

        public void Update(GameTime gameTime)
        {
            activeTime += gameTime.ElapsedGameTime;
        }
    }
}
