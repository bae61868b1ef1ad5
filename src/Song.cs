using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;

namespace ValviVan
{
    /// <summary>
    /// Pitch-class names indexed by semitone above C, 0 to 11. A key's letter must match one of
    /// these spellings in any letter case (for example "Eb", not "D#"), or the Song.key setter
    /// falls back to index 0.
    /// </summary>
    static class SongMaster
    {
        public static string[] Notes;

        static SongMaster()
        {
            Notes = new string[12];
            Notes[0] = "C";
            Notes[1] = "C#";
            Notes[2] = "D";
            Notes[3] = "Eb";
            Notes[4] = "E";
            Notes[5] = "F";
            Notes[6] = "F#";
            Notes[7] = "G";
            Notes[8] = "Ab";
            Notes[9] = "A";
            Notes[10] = "Bb";
            Notes[11] = "B";
        }
    }

    /// <summary>
    /// A song plays its sections in the order given by structure, then starts again from the first
    /// section until repeat is used up. A repeat of -1 loops forever.
    /// </summary>
    class Song
    {
        public String name;
        
        public int bpm;
        public TimeSignature timeSignature;
        Key mKey;

        int[] notes;

        public int repeat;
        int repetitions;
        public char[] structure;
        public Dictionary<char, Section> sections;

        int currentSection;

        /// <summary>
        /// Enemies only spawn while a section is playing and that section is not named 'I'.
        /// CurrentSection also reports 'I' once the song is over.
        /// </summary>
        public bool CanSpawn { get { return currentSection < structure.Length && structure[currentSection] != 'I'; } }

        /// <summary>
        /// Counts one phrase as one measure, over the repeat + 1 passes the song plays. Math.Max
        /// keeps a repeat of -1 counting the structure once, so an endless song reports the length
        /// of a single pass.
        /// </summary>
        public int Measures
        {
            get
            {
                int total = 0;
                foreach (char section in structure)
                    total += sections[section].Measures;
                return total * (Math.Max(0, repeat) + 1);
            }
        }

        /// <summary>
        /// The duration of the first section's first phrase, times the measure count, in
        /// milliseconds. For example, 2000 ms per measure over 40 measures gives 80 s. The int cast
        /// caps this at about 24.8 days.
        /// </summary>
        public TimeSpan Length { get { return new TimeSpan(0, 0, 0, 0, (int)(MeasureDuration.TotalMilliseconds * Measures)); } }

        public Key key
        {
            get
            {
                return mKey;
            }
            set
            {
                mKey = value;

                // Stays 0 (C) when the letter matches no entry in SongMaster.Notes.
                int j = 0;
                for (int i = 0; i < SongMaster.Notes.Length; i++)
                {
                    if (string.Equals(SongMaster.Notes[i], key.letter, StringComparison.OrdinalIgnoreCase))
                    {
                        j = i;
                        break;
                    }
                }

                // Major scale, built from the whole and half steps 2-2-1-2-2-2-1 above the root,
                // wrapped to 0..11. For example, the root D (2) gives 2, 4, 6, 7, 9, 11, 1.
                notes = new int[7];
                notes[0] = j % 12;
                notes[1] = (j + 2) % 12;
                notes[2] = (j + 4) % 12;
                notes[3] = (j + 5) % 12;
                notes[4] = (j + 7) % 12;
                notes[5] = (j + 9) % 12;
                notes[6] = (j + 11) % 12;
            }
        }

        public bool SongIsOver { get { return currentSection >= structure.Length; } }
        /// <summary>
        /// Assumes every section shares the measure length of the first section in structure. An
        /// empty structure throws here.
        /// </summary>
        public TimeSpan MeasureDuration { get { return sections[structure[0]].MeasureDuration; } }

        public Song()
        {
            sections = new Dictionary<char, Section>();

            currentSection = 0;
            repetitions = 0;
        }


        public void Pause()
        {
            if (SongIsOver) return;
            sections[structure[currentSection]].Pause();
        }


        public void Stop()
        {
            if (SongIsOver) return;
            sections[structure[currentSection]].Stop();
        }


        public void Resume()
        {
            if (SongIsOver) return;
            sections[structure[currentSection]].Resume();
        }


        public void Reset()
        {
            currentSection = 0;
            repetitions = 0;
            foreach (Section section in sections.Values)
                section.Reset();
        }

        public char CurrentSection()
        {
            if (SongIsOver) return 'I';

            return sections[structure[currentSection]].name;
        }

        /// <summary>
        /// Call this once per measure. It moves to the next section only after the current one has
        /// started its last phrase, then plays a phrase.
        /// </summary>
        public void PlayNext()
        {
            if (SongIsOver) return;

            Section curSection;
            // TryGetValue leaves curSection null for a structure letter that has no section, and
            // the next line then throws.
            this.sections.TryGetValue(structure[currentSection], out curSection);

            if (curSection.DonePlaying())
            {
                curSection.Reset();
                this.currentSection++;
                if (this.currentSection > (this.structure.Length - 1))
                {
                    // repetitions counts completed passes. The else branch still increments it, so
                    // IsDone becomes true, and currentSection is left past the end, so SongIsOver
                    // holds from then on.
                    if (repetitions < repeat || repeat == -1)
                    {
                        repetitions++;
                        this.Repeat();
                    }
                    else
                    {
                        repetitions++;
                        return;
                    }
                }
                this.sections.TryGetValue(structure[currentSection], out curSection);
            }

            curSection.PlayNext();
        }


        public void LoadContent()
        {
            foreach (Section sec in sections.Values)
            {
                sec.LoadContent(name);
            }
        }


        public void Repeat()
        {
            currentSection = 0;
        }

        /// <summary>
        /// A repeat of -1 is never done. Otherwise the song is done after repeat + 1 passes.
        /// </summary>
        public bool IsDone()
        {
            return (repetitions > repeat && repeat != -1);
        }

        public void EnemyNote(int note)
        {
            if (SongIsOver) return; 
            sections[structure[currentSection]].EnemyNote(note, notes);
        }

        public void EnemyNote()
        {
            if (SongIsOver) return; 
            sections[structure[currentSection]].EnemyNote(notes);
        }

        public void AddSection(Section section)
        {
            sections.Add(section.name, section);
        }
    }

    /// <summary>
    /// A named run of phrases, one per measure. currentPhrase is -1 until the first PlayNext call.
    /// </summary>
    class Section
    {
        public char name;
        public List<Phrase> phrases;
        public int currentPhrase;

        public TimeSpan MeasureDuration { get { return phrases[0].MeasureDuration; } }
        public int Measures { get { return phrases.Count; } }

        public Section()
        {
            phrases = new List<Phrase>();
            this.currentPhrase = -1;
        }

        public void Pause()
        {
            if (currentPhrase >= 0)
                phrases[currentPhrase].Pause();
        }

        public void Stop()
        {
            if (currentPhrase >= 0)
                phrases[currentPhrase].Stop();
        }

        public void Resume()
        {
            if (currentPhrase >= 0)
                phrases[currentPhrase].Resume();
        }


        /// <summary>
        /// Keeps replaying the current phrase while its PlayAgain is true. Only after that does it
        /// reset the phrase and advance. Playing past the last phrase does nothing.
        /// </summary>
        public void PlayNext()
        {
            
            if (currentPhrase == -1 || !phrases[currentPhrase].PlayAgain)
            {
                if (currentPhrase != -1)
                    phrases[currentPhrase].Reset();
                this.currentPhrase++;
            }



            if (currentPhrase < phrases.Count)
            {
                phrases[currentPhrase].Play();
            }
            
        }

        /// <summary>
        /// True once the last phrase has started and has no replays left, not when it has
        /// finished, so Song.PlayNext moves on to the next section only after the last phrase's
        /// replays run out. With no phrases this is true even at -1.
        /// </summary>
        public bool DonePlaying()
        {
            return (currentPhrase >= (phrases.Count - 1)) && (currentPhrase < 0 || currentPhrase >= phrases.Count || !phrases[currentPhrase].PlayAgain); 
        }
         


        public void Reset()
        {
            this.currentPhrase = -1;
            foreach (Phrase phrase in phrases){
                phrase.Reset();
            }
        }


        public void LoadContent(String songname)
        {
            foreach (Phrase phrase in phrases)
            {
                phrase.LoadContent(songname);
            }
        }


        public void AddPhrase(Phrase phrase)
        {
            phrases.Add(phrase);
        }

        public void EnemyNote(int note, int[] notes)
        {
            if(currentPhrase >= 0 && currentPhrase < phrases.Count)
                phrases[currentPhrase].EnemyNote(note, notes);
        }

        public void EnemyNote(int[] notes)
        {
            if (currentPhrase >= 0 && currentPhrase < phrases.Count)
                phrases[currentPhrase].EnemyNote(notes);
        }

    }

    class Phrase
    {
        public Dictionary<String, Part> parts;
        public EnemyPart enemyPart;
        public int playTimes;
        public int playedTimes;

        public TimeSpan MeasureDuration;

        /// <summary>
        /// Play increments playedTimes, so a phrase with playTimes N is played N times before the
        /// section moves on. A playTimes of 0 or 1 plays it once.
        /// </summary>
        public bool PlayAgain { get { return playedTimes < playTimes; } }

        public Phrase()
        {
            parts = new Dictionary<String, Part>();
        }

        public void Pause()
        {
            foreach (Part part in parts.Values)
                part.Pause();
        }

        public void Resume()
        {
            foreach (Part part in parts.Values)
                part.Resume();
        }

        public void Play()
        {
            this.playedTimes++;
            // playedTimes still increments when background music is off, so the song keeps its
            // timing with no audio.
            if (Config.playBackground)
                foreach (Part part in parts.Values)
                    part.Play();
        }


        public void Stop()
        {
            foreach (Part part in parts.Values)
            {
                part.Stop();
            }
        }

        public void Reset()
        {
            this.playedTimes = 0;
            foreach (Part part in parts.Values)
            {
                part.Reset();
            }
        }


        public void LoadContent(String songname)
        {
            foreach (Part part in parts.Values)
            {
                part.LoadContent(songname);
                // The last part loaded sets the phrase's measure length, so all parts are expected
                // to have the same duration.
                MeasureDuration = part.MeasureDuration;
            }

            if (enemyPart != null)
                enemyPart.LoadContent();
        }


        public void AddPart(Part part)
        {
            parts.Add(part.name, part);
        }


        public void AddPart(String name, String file)
        {
            parts.Add(name, new Part(name, file));
        }

        public void EnemyNote(int note, int[] notes)
        {
            if(enemyPart != null)
                enemyPart.PlayNote(note, notes);
        }

        public void EnemyNote(int[] notes)
        {
            if(enemyPart != null)
                enemyPart.PlayNote(notes);
        }
    }


    class Part
    {
        public String name;
        public String file;
        public SoundEffect track;
        public SoundEffectInstance instance;

        public TimeSpan MeasureDuration;

        public Part(String name, String file)
        {
            this.name = name;
            this.file = file;
        }

        /// <summary>
        /// This only drops the reference. The instance itself is not disposed here.
        /// </summary>
        ~Part()
        {
            instance = null;
        }

        public void Pause()
        {
            if (instance != null && !instance.IsDisposed)
                instance.Pause();
        }

        public void Stop()
        {
            if (instance != null && !instance.IsDisposed)
                instance.Stop();
        }

        public void Resume()
        {
            if (instance != null && !instance.IsDisposed)
                instance.Resume();
        }

        public void Reset()
        {
            Stop();
        }

        public void Play()
        {
            // The previous instance is replaced, not stopped. Reset stops the instance before the
            // next Play.
            instance = MusicManager.PlaySound(track, Config.backgroundVolume);
        }


        public void LoadContent(String songname)
        {
            track = Global.gameProperties.content.Load<SoundEffect>("Song/" + songname + "/" + name + "/" + file);
            MeasureDuration = track.Duration;
        }
    }

    class EnemyPart
    {
        String noteSet;
        /// <summary>
        /// Shared by every EnemyPart and never cleared here, so the history carries across phrases
        /// and songs.
        /// </summary>
        static public List<int> notesPlayed;

        List<SoundEffect> noteSounds;
        public EnemyPart(String noteSet)
        {
            this.noteSet = noteSet;
            noteSounds = new List<SoundEffect>();
        }


        static EnemyPart()
        {
            notesPlayed = new List<int>();
        }

        public void LoadContent()
        {
            // Reads the file system directly, relative to the working directory. Each path, minus
            // its first segment ("Content") and extension, is turned back into a content-manager
            // asset name.
            String[] fileEntries = Directory.GetFiles("Content/Song/Note/" + noteSet);
            foreach (String file in fileEntries)
            {
                String path = Path.GetDirectoryName(file);
                String[] pathSplit = path.Split(Path.DirectorySeparatorChar);
                String pathString = "";
                for (int i = 1; i < pathSplit.Length; i++)
                    pathString = pathString + pathSplit[i] + "/";
                SoundEffect sound = Global.gameProperties.content.Load<SoundEffect>(pathString + Path.GetFileNameWithoutExtension(file));
                noteSounds.Add(sound);
            }
        }

        public void PlayNote(int note, int[] notes)
        {
            // A pitch of note/12 raises the pitch by that many semitones, capped at +1 octave,
            // which is the ceiling of SoundEffect.Play. For example, a note of 7 gives a pitch of
            // about 0.58.
            float unit = 1 / 12f;

            notesPlayed.Add(note);

            // The notes argument is unused. A random sample from the set is pitched, and an empty
            // set throws.
            noteSounds[Global.gameProperties.random.Next(noteSounds.Count)].Play(MusicManager.MusicVolume, unit * note, 0);
        }

        /// <summary>
        /// Picks a scale degree: a random one, a repeat of the last note, or the last note plus 4
        /// or 5. notesPlayed holds pitch classes (0..11) rather than degree indices, so the last
        /// two choices mix those two scales before the % wraps the result into range.
        /// </summary>
        public void PlayNote(int[] notes)
        {
            int noteIndex = 0;
            if (notesPlayed.Count < 1)
            {
                noteIndex = notes[Global.gameProperties.random.Next(notes.Length)];
            }
            else
            {
                int method = Global.gameProperties.random.Next(3);

                if (method == 0)
                {
                    noteIndex = notes[Global.gameProperties.random.Next(notes.Length)];
                }
                else if (method == 1)
                {
                    noteIndex = notesPlayed[notesPlayed.Count - 1];
                }
                else if (method == 2)
                {
                    int b = Global.gameProperties.random.Next(2);
                    if (b == 0)
                    {
                        noteIndex = notesPlayed[notesPlayed.Count - 1] + 4;
                    }
                    else if (b == 1)
                    {
                        noteIndex = notesPlayed[notesPlayed.Count - 1] + 5;
                    }
                }

            }

            // Wraps the index into 0..6 so it can index the seven-note scale.
            noteIndex %= notes.Length;


            PlayNote(notes[noteIndex], notes);
        }
    }


    /// <summary>
    /// The field order must match the content writer exactly: name, bpm, time signature (two ints),
    /// key, repeat, structure string, then the sections, each holding its phrases and each phrase
    /// holding its parts.
    /// </summary>
    class XmlSongReader : ContentTypeReader<Song>
    {
        protected override Song Read(ContentReader input, Song existingInstance)
        {
            Song song = new Song();
            song.name = input.ReadString();
            song.bpm = input.ReadInt32();
            song.timeSignature = new TimeSignature(input.ReadInt32(), input.ReadInt32());
            song.key = new Key(input.ReadString());

            song.repeat = input.ReadInt32();
            song.structure = input.ReadString().ToCharArray();

            int sectionCount = input.ReadInt32();

            for (int i = 0; i < sectionCount; i++)
            {
                Section section = new Section();
                section.name = input.ReadChar();

                int phraseCount = input.ReadInt32();

                for (int j = 0; j < phraseCount; j++)
                {
                    Phrase phrase = new Phrase();

                    phrase.playTimes = input.ReadInt32();
                    String enemyPartName = input.ReadString();
                    // An empty name means the phrase has no enemy part, and Phrase.EnemyNote then
                    // does nothing.
                    if (enemyPartName != "")
                    {
                        phrase.enemyPart = new EnemyPart(enemyPartName);
                    }
                    int partCount = input.ReadInt32();

                    for (int k = 0; k < partCount; k++)
                    {
                        Part part = new Part(input.ReadString(), input.ReadString());
                        phrase.AddPart(part);
                    }

                    section.AddPhrase(phrase);
                }

                song.AddSection(section);
            }

            return song;
        }
    }
}
