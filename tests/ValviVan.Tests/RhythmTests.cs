/*
 * Tests the beat clock. After Prepare, Play and one Update the measure position restarts, and
 * input is taken only near a beat. Config.displayOffsetMs shifts the times CTimeToNextBig and
 * CTimeFromLastBig report, and the input window moves with them. The second test changes the time
 * signature and reads the new path length, measure size and big-note spacing back.
 */
using System.Threading;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class RhythmTests
    {
        readonly GameFixture game;

        public RhythmTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void InputIsTakenNearTheBeatAndTheDisplayOffsetShiftsTheWindow()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine engine = Play.Level(game, 2);
                Rhythm rhythm = engine.rhythm;
                // The start the countdown makes: the measure restarts on a beat.
                engine.Prepare();
                engine.Play();
                rhythm.Update(Play.Tick);
                Assert.Equal(0, rhythm.NextBigPosition);
                Assert.Equal(0, rhythm.TimeToNextBig);
                Assert.True(engine.input.TakingInput);

                // 120 bpm in 4/4: a beat is 500 ms, eight 32nds of 62.5 ms; the window is 150 ms.
                Thread.Sleep(250);
                rhythm.Update(Play.Tick);
                Assert.Equal(8, rhythm.NextBigPosition);
                Assert.Equal(0, rhythm.LastBigPosition);
                // Four 32nds of 62.5 ms make 250 ms, and the range allows one 32nd either way for
                // sleep and frame jitter.
                Assert.InRange(rhythm.TimeFromLastBig, 187.5, 312.5);
                Assert.Equal(rhythm.BigNoteTime, rhythm.TimeToNextBig + rhythm.TimeFromLastBig);
                Assert.False(engine.input.TakingInput);

                try
                {
                    // What is drawn lags 250 ms, so the beat the player sees is now.
                    Config.displayOffsetMs = 250;
                    // With the offset, the next beat seems 250 ms further off and the last one
                    // about 0 ms away, which brings input back into the window.
                    Assert.Equal(rhythm.TimeToNextBig + 250, rhythm.CTimeToNextBig);
                    Assert.Equal(rhythm.TimeFromLastBig - 250, rhythm.CTimeFromLastBig);
                    Assert.True(engine.input.TakingInput);
                }
                finally
                {
                    // The offset is global config, so it is reset even when an assertion fails.
                    Config.displayOffsetMs = 0;
                }
            });
        }

        [Fact]
        public void ANewTimeSignatureRecastsTheMapAndTheMeasure()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Assert.Equal(9, engine.map.PathLength);

                // In 7/8 a measure is seven eighths of four 32nds each, 7 × 4 = 28, and big notes
                // fall every 4.
                engine.rhythm.ChangeTime(new TimeSignature(7, 8));
                Assert.Equal(15, engine.map.PathLength);
                Assert.Equal(28, engine.rhythm.measureSize);
                Assert.Equal(4, engine.rhythm.BigSpace);
            });
        }
    }
}
