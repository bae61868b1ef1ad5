/*
 * Plays the main menu song through MusicManager and checks the SoundState of each phrase's part
 * instances as measures pass, and through pause, resume and stop. Each Update gets a GameTime
 * whose elapsed time is exactly one measure, so one call should move section A on by one phrase.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class MusicTests
    {
        readonly GameFixture game;

        public MusicTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void MenuSongPlaysPhraseByPhraseLoopsAndPausesResumesAndStops()
        {
            game.Run(() =>
            {
                game.Reset();
                Song song = MainMenu.mainMenuMusic;
                Section section = song.sections['A'];
                // Reads the sound state of one named part of one phrase in section A.
                Func<int, string, SoundState> state = (phrase, part) => section.phrases[phrase].parts[part].instance.State;

                MusicManager.PlayMusic(song);
                GameTime measure = new GameTime(TimeSpan.Zero, song.MeasureDuration);
                Assert.Equal(0, section.currentPhrase);
                Assert.Equal(SoundState.Playing, state(0, "bass"));

                MusicManager.Update(measure);
                Assert.Equal(1, section.currentPhrase);
                Assert.Equal(SoundState.Stopped, state(0, "bass"));
                Assert.Equal(SoundState.Playing, state(1, "drums"));

                // The second measure wraps the section from phrase 1 back to phrase 0, still in
                // section A.
                MusicManager.Update(measure);
                Assert.Equal('A', song.CurrentSection());
                Assert.Equal(0, section.currentPhrase);
                Assert.Equal(SoundState.Stopped, state(1, "drums"));
                Assert.Equal(SoundState.Playing, state(0, "drums"));

                MusicManager.PauseMusic();
                Assert.Equal(SoundState.Paused, state(0, "drums"));
                // While paused, a full measure passed to Update does not move the phrase on.
                MusicManager.Update(measure);
                Assert.Equal(0, section.currentPhrase);
                MusicManager.ResumeMusic();
                Assert.Equal(SoundState.Playing, state(0, "bass"));
                Assert.True(MusicManager.IsPlaying(measure));

                MusicManager.Stop();
                Assert.Equal(SoundState.Stopped, state(0, "drums"));
                Assert.False(MusicManager.IsPlaying(measure));
                // After Stop, an Update also leaves the phrase where it was.
                MusicManager.Update(measure);
                Assert.Equal(0, section.currentPhrase);
            });
        }
    }
}
