/*
 * Tests Song playback measure by measure. Section and Song build songs in code from a structure
 * string of section letters, a repeat count and sections of phrases, each phrase with a play count
 * and a 2 s measure. Measures calls PlayNext repeatedly and, after each call, records the section,
 * whether enemies may spawn and the phrase index. The last test loads songs from content and
 * checks their measure count, length, note sets and key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class SongTests
    {
        readonly GameFixture game;

        public SongTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Every phrase gets a two-second measure, so the Length checked later is Measures times 2
        /// s.
        /// </summary>
        static Section Section(char name, params int[] playTimes)
        {
            Section section = new Section { name = name };
            foreach (int times in playTimes)
                section.AddPhrase(new Phrase { playTimes = times, MeasureDuration = TimeSpan.FromSeconds(2) });
            return section;
        }

        static Song Song(string structure, int repeat, params Section[] sections)
        {
            Song song = new Song { structure = structure.ToCharArray(), repeat = repeat };
            foreach (Section section in sections)
                song.AddSection(section);
            return song;
        }

        /// <summary>
        /// Plays the given number of measures and notes each one as section, spawn state
        /// (+ or -) and phrase, or "end" once the song is over.
        /// </summary>
        static string Measures(Song song, int count)
        {
            List<string> trace = new List<string>();
            for (int i = 0; i < count; i++)
            {
                song.PlayNext();
                // Each entry is read after PlayNext returns, and the section lookup is skipped
                // once the song is over.
                trace.Add(song.SongIsOver ? "end"
                    : song.CurrentSection() + (song.CanSpawn ? "+" : "-") + song.sections[song.CurrentSection()].currentPhrase);
            }
            return string.Join(" ", trace);
        }

        [Fact]
        public void SectionsFollowTheStructureReplayPhrasesAndRepeatTheSong()
        {
            game.Run(() =>
            {
                game.Reset();
                Song song = Song("IA", 1, Section('I', 1), Section('A', 2, 1));

                Assert.Equal("I-0 A+0 A+0 A+1 I-0", Measures(song, 5));
                Assert.False(song.IsDone());

                // The second pass ends the song, and more PlayNext calls keep reporting end with
                // spawning off and the section back at I.
                Assert.Equal("A+0 A+0 A+1 end end", Measures(song, 5));
                Assert.True(song.SongIsOver);
                Assert.True(song.IsDone());
                Assert.False(song.CanSpawn);
                Assert.Equal('I', song.CurrentSection());

                // Reset restarts the song from its first section.
                song.Reset();
                Assert.Equal("I-0 A+0", Measures(song, 2));

                // A section's last phrase plays all its times before the next section starts.
                song = Song("AI", 0, Section('A', 1, 2), Section('I', 1));
                Assert.Equal("A+0 A+1 A+1 I-0 end", Measures(song, 5));
            });
        }

        [Fact]
        public void AnEndlessSongNeverEndsAndCountsOnePassForItsLength()
        {
            game.Run(() =>
            {
                game.Reset();
                Song song = Song("IA", -1, Section('I', 1), Section('A', 1));

                // A repeat of -1 loops the structure with no end.
                Assert.Equal("I-0 A+0 I-0 A+0 I-0 A+0 I-0", Measures(song, 7));
                Assert.False(song.IsDone());
                // For an endless song, Measures and Length count one pass: two measures of 2 s.
                Assert.Equal(2, song.Measures);
                Assert.Equal(TimeSpan.FromSeconds(4), song.Length);

                // A repeat of 1 plays, and counts, two passes.
                song = Song("IA", 1, Section('I', 1), Section('A', 1));
                // Two passes of two measures make 4, and 4 × 2 s = 8 s.
                Assert.Equal(4, song.Measures);
                Assert.Equal(TimeSpan.FromSeconds(8), song.Length);
            });
        }

        [Fact]
        public void LoadedSongsLoadTheirNoteSetsAndTakeTheirKey()
        {
            game.Run(() =>
            {
                game.Reset();
                // Rain's A and B phrases name the note set "Bell", read from Content/Song/Note/Bell.
                Song rain = Global.gameProperties.content.Load<Song>("Song/Rain/Rain");
                rain.LoadContent();
                rain.Reset();
                // 49 measures of 4 s each make 196 s.
                Assert.Equal(49, rain.Measures);
                Assert.Equal(TimeSpan.FromSeconds(196), rain.Length);

                // After two measures the song is in section A.
                rain.PlayNext();
                rain.PlayNext();
                Assert.Equal('A', rain.CurrentSection());
                int played = EnemyPart.notesPlayed.Count;
                // EnemyNote adds exactly one entry to EnemyPart.notesPlayed; the count before the
                // call is taken because the list is static and shared.
                rain.EnemyNote();
                Assert.Equal(played + 1, EnemyPart.notesPlayed.Count);
                // Stop and Reset return Rain to its start, since the content manager can hand the
                // same instance to later loads.
                rain.Stop();
                rain.Reset();

                // Storm is in "D Major": its scale starts on D (2), not on C.
                Song storm = Global.gameProperties.content.Load<Song>("Song/Storm/Storm");
                // Reads the private notes field through reflection: the scale as pitch classes 0
                // to 11, where 2 is D.
                int[] scale = (int[])typeof(Song).GetField("notes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(storm);
                Assert.Equal(new[] { 2, 4, 6, 7, 9, 11, 1 }, scale);

                // A tone's name is a letter, alone or with its sharp or flat.
                Assert.Equal(0, new Tone("C", 4).shift);
                Assert.Equal(-1, new Tone("Bb", 4).shift);
                // An empty name has no letter, so the constructor throws ArgumentException.
                Assert.Throws<ArgumentException>(() => new Tone("", 4));
            });
        }
    }
}
