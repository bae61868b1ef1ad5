/*
 * Checks power rings on a shared game fixture. Each test resets the game, starts a level through
 * the Play helpers and builds its own PowerRingManager on that engine. It then places or activates
 * rings by type, lane and spot, and reads score, enemy counts, time signature and measure length
 * back from the engine. The expected scores in the first test chain from one step to the next, so
 * a changed value early on shifts every later assertion.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Reflection;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class PowerRingTests
    {
        readonly GameFixture game;

        public PowerRingTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Counts the rings on every path by reading the map's private map field through
        /// reflection. It depends on that field keeping its name and its MapSpot[][] shape, one
        /// array per path.
        /// </summary>
        static int Rings(Map map)
        {
            MapSpot[][] paths = (MapSpot[][])typeof(Map).GetField("map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
            return paths.Sum(path => path.Count(spot => spot.HasPowerRing));
        }

        [Fact]
        public void RingsAppearInPlayAndSpellsOrWalkingEnemiesSetThemOff()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 2);
                // Brings the engine onto a beat before the casts, since RhythmTests shows input is
                // taken only near a beat.
                Play.OnBeat(e);
                PowerRingManager rings = new PowerRingManager(e);
                e.map.PutPowerRing(rings.CreatePowerRing(PowerRingType.POINTBONUS, Direction.N, 5), Direction.N, 5);
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 5);
                e.input.Cast(Element.FIRE, Direction.N);
                // The total of 305 is the base that every later score assertion in this test
                // builds on.
                Assert.Equal(50 + 255, e.score);

                // The cleanse ring clears every enemy of the kind standing behind it.
                e.map.PutPowerRing(rings.CreatePowerRing(PowerRingType.CLEANSE, Direction.E, 5), Direction.E, 5);
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.E, 5);
                e.rhythm.PutEnemy(EnemyType.WATER, Direction.E, 4);
                e.rhythm.PutEnemy(EnemyType.WATER, Direction.S, 2);
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.W, 2);
                e.input.Cast(Element.FIRE, Direction.E);
                // Waits up to 60 frames until both water enemies are gone, the one behind the fire
                // enemy and the one on S, while the earth enemy on W stays.
                game.FramesUntil(() => e.map.CountEnemy(EnemyType.WATER) == 0, 60);
                Assert.Equal(1, e.map.CountEnemy(EnemyType.EARTH));
                // 305 + 50 + 5 = 360, which the next section starts from.
                Assert.Equal(305 + 50 + 5, e.score);

                // Spells pass over enemy rings; enemies walking onto them set them off.
                e.map.PutPowerRing(rings.CreatePowerRing(PowerRingType.POINTSUBTRACTOR, Direction.NW, 5), Direction.NW, 5);
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.NW, 5);
                e.input.Cast(Element.EARTH, Direction.NW);
                // The earth kill adds only 50, so 360 + 50 = 410, and the subtractor ring is still
                // on the map.
                Assert.Equal(360 + 50, e.score);
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.NW, 4);
                // Walking the second earth enemy onto the ring sets it off, taking 410 down to
                // 155.
                e.map.Advance(4, e.rhythm.timeSignature);
                Assert.Equal(410 - 255, e.score);

                // Every ring placed by hand has been used up, so a ring counted after the next
                // measure comes from play itself.
                Assert.Equal(0, Rings(e.map));
                e.rhythm.currentSong.PlayNext();
                // Waits up to 240 frames for a ring to appear once the song moves on a measure.
                game.FramesUntil(() => Rings(e.map) > 0, 240);
            });
        }

        [Fact]
        public void ATimeSummonRingOnFourLanesOnlyMakesATimeEnemyWhereItCanStand()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 0);
                PowerRingManager rings = new PowerRingManager(e);
                // Eight rounds of summon and removal check that the seven-beat signature comes and
                // goes each time, not only the first.
                for (int i = 0; i < 8; i++)
                {
                    // A second ring while the time enemy lives summons no other.
                    rings.CreatePowerRing(PowerRingType.TIMESUMMON, Direction.N, 5).Activate();
                    rings.CreatePowerRing(PowerRingType.TIMESUMMON, Direction.N, 5).Activate();
                    Assert.Equal(7, e.rhythm.timeSignature.beats);
                    Assert.Equal(1, e.map.CountEnemy(EnemyType.TIMECHANGE));
                    // Single throws unless exactly one of N, E, S and W holds the time enemy at
                    // spot 0, so a summon onto a diagonal or onto two lanes fails here.
                    Direction lane = new[] { Direction.N, Direction.E, Direction.S, Direction.W }.Single(d => e.map.GetEnemy(d, 0) == EnemyType.TIMECHANGE);
                    // Both removal calls are made, and only after them must the signature be back
                    // to 4 beats.
                    e.map.RemoveEnemy(lane, 0);
                    e.map.ReallyRemoveEnemy(lane, 0);
                    Assert.Equal(4, e.rhythm.timeSignature.beats);
                }
            });
        }

        [Fact]
        public void TheMultiplierAndTempoRingsLastOnlyTheirTime()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 2);
                PowerRingManager rings = new PowerRingManager(e);
                rings.CreatePowerRing(PowerRingType.MULTIPLIER, Direction.N, 5).Activate();
                rings.CreatePowerRing(PowerRingType.REDUCETEMPO, Direction.N, 5).Activate();
                // Four beats at 110 bpm come to about 2181.8 ms, slower than the level's own 2000
                // ms measure.
                Assert.Equal(60000 / 110.0 * 4, e.rhythm.MeasureLength);

                // A 10 s update ends the tempo ring but not the multiplier: the measure is back to
                // 2000 ms (120 bpm in 4/4), and 10 points score 20.
                e.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(10)), false, false);
                Assert.Equal(2000, e.rhythm.MeasureLength);
                int score = e.score.Value;
                e.Score(10);
                Assert.Equal(score + 20, e.score);

                // Five more seconds end the multiplier, so the next 10 points count once: score +
                // 20 + 10.
                e.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(5)), false, false);
                e.Score(10);
                Assert.Equal(score + 30, e.score);
            });
        }
    }
}
