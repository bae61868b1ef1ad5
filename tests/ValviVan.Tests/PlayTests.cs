/*
 * Plays levels through the engine and checks spells, misses, splitting, the ancient call, wind
 * against speed and time enemies, time signature changes and the Konami lanes. The static Play
 * class holds the shared steps. Level seeds the random generator, starts a story level, dismisses
 * its instructions and waits until the engine runs. Cast feeds one keyed spell through the rhythm,
 * and Drain pushes a run to game over. The tests place enemies with PutEnemy and move them with
 * map.Advance, so they never wait for spawns.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    static class Play
    {
        /// <summary>
        /// One 16 ms step of elapsed time, about one frame at 60 per second, used for single rhythm
        /// updates.
        /// </summary>
        internal static readonly GameTime Tick = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        /// <summary>
        /// Waits for the level's instructions and sends them away, and for the loader to leave (the
        /// countdown follows).
        /// </summary>
        internal static GameEngine Loaded(GameFixture game)
        {
            game.FramesUntil(() => GameFixture.Top<Pause>() != null);
            GameFixture.Top<Pause>().HandleInput(GameFixture.Press(Keys.Escape));
            game.FramesUntil(() => GameFixture.Top<Pause>() == null && GameFixture.Top<LoaderScreen>() == null);
            return Global.gameProperties.engineReference;
        }

        internal static GameEngine Running(GameFixture game, GameEngine engine)
        {
            game.FramesUntil(() => engine.isRunning);
            return engine;
        }

        internal static GameEngine Level(GameFixture game, int level)
        {
            // A Random seeded with the level number gives the same random sequence on every run of
            // a test.
            Global.gameProperties.random = new Random(level);
            StoryMenu.PlayLevel(level, true);
            return Running(game, Loaded(game));
        }

        /// <summary>
        /// Starts the measure again on a beat, as the engine does when a run starts.
        /// </summary>
        internal static void OnBeat(GameEngine engine)
        {
            engine.Prepare();
            engine.Play();
        }

        /// <summary>
        /// Presses the element key with the lane key held, lets the rhythm take it and lets go.
        /// </summary>
        internal static void Cast(GameEngine engine, Keys lane, Keys element)
        {
            // The held lane and the pressed element share one InputState. The rhythm update in
            // between lets the press register, and the empty state afterwards releases both keys.
            engine.HandleInput(GameFixture.Hold(new[] { lane }, element));
            engine.rhythm.Update(Tick);
            engine.HandleInput(new InputState());
        }

        internal static void EndSong(GameFixture game, GameEngine engine)
        {
            // PlayNext is called until the song reports that it is over, then one frame lets the
            // game react.
            while (!engine.rhythm.SongIsOver)
                engine.rhythm.currentSong.PlayNext();
            game.Frames(1);
        }

        /// <summary>
        /// Enemies walk into the centre on every lane until the health is gone.
        /// </summary>
        internal static void Drain(GameEngine engine)
        {
            while (engine.tikiHealth > 0)
            {
                // Each round puts an earth enemy at spot 8 on every lane and moves them four spots
                // on; the rounds repeat until health is 0 or below.
                foreach (Direction lane in Enum.GetValues<Direction>())
                    engine.rhythm.PutEnemy(EnemyType.EARTH, lane, 8);
                engine.map.Advance(4, engine.rhythm.timeSignature);
            }
        }
    }

    [Collection("Game")]
    public class PlayTests
    {
        readonly GameFixture game;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void OnFourLanesSpellsMissesAndEnemiesAtTheCentreWearTheTreeDownToGameOver()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 0);
                Play.OnBeat(e);
                // A fire enemy at N spot 4, hit with W and L on the beat, is removed for one kill
                // and 50 points.
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 4);
                Play.Cast(e, Keys.W, Keys.L);
                Assert.Null(e.map.GetEnemy(Direction.N, 4));
                Assert.Equal(1, e.kills);
                Assert.Equal(50, e.score);

                // Off the beat: free in the intro, then MISSDAMAGE.
                Thread.Sleep(250);
                // The first off-beat cast falls in the intro and costs nothing. After PlayNext
                // moves the song on, the same cast costs MISSDAMAGE.
                Play.Cast(e, Keys.W, Keys.L);
                Assert.Equal(1000, e.tikiHealth);
                e.rhythm.currentSong.PlayNext();
                Play.Cast(e, Keys.W, Keys.L);
                Assert.Equal(1000 - GameEngine.MISSDAMAGE, e.tikiHealth);

                // Earth on fire: no split on four lanes, but a miss and a frozen enemy.
                Play.OnBeat(e);
                e.rhythm.currentSong.PlayNext();
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 4);
                e.rhythm.PutEnemy(EnemyType.WATER, Direction.S, 4);
                Play.Cast(e, Keys.W, Keys.K);
                Assert.Equal(950, e.tikiHealth);
                Assert.Equal(25, e.score);
                // There is no split: the neighbouring lane E stays empty.
                Assert.Null(e.map.GetEnemy(Direction.E, 4));
                // After a four-spot Advance, the fire enemy is still frozen at 4, while the water
                // enemy has moved from 4 to 5.
                e.map.Advance(4, e.rhythm.timeSignature);
                Assert.Equal(EnemyType.FIRE, e.map.GetEnemy(Direction.N, 4));
                Assert.Equal(EnemyType.WATER, e.map.GetEnemy(Direction.S, 5));

                // The next beat walks it into the tree; no pause comes up by itself meanwhile.
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.W, 8);
                // Allows up to 60 frames for the enemy at W spot 8 to reach the tree; one hit
                // takes health from 950 to 900.
                game.FramesUntil(() => e.tikiHealth < 950, 60);
                Assert.Equal(900, e.tikiHealth);
                Assert.Null(GameFixture.Top<Pause>());

                Play.Drain(e);
                GameOver over = GameFixture.Top<GameOver>();
                Assert.NotNull(over);
                // Replay is taken only after the screen's half-second wait.
                over.HandleInput(GameFixture.Press(Keys.Enter));
                // After 35 frames health is still 0, because the first Enter was ignored. The
                // second Enter replays the level on the same engine, resetting health and score.
                game.Frames(35);
                Assert.Equal(0, e.tikiHealth);
                over.HandleInput(GameFixture.Press(Keys.Enter));
                Assert.Null(GameFixture.Top<GameOver>());
                Assert.Equal(GameEngine.TIKIHEALTHSTART, e.tikiHealth);
                Assert.Equal(0, e.score);
            });
        }

        [Fact]
        public void OnEightLanesAWrongSpellSplitsTheEnemyAndTheAncientCallClearsThemAndComesBack()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 1);
                Play.OnBeat(e);
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 4);
                // W with K misses the fire enemy and splits it onto W, N and E at the same spot,
                // at no cost to health.
                Play.Cast(e, Keys.W, Keys.K);
                foreach (Direction lane in new[] { Direction.W, Direction.N, Direction.E })
                    Assert.Equal(EnemyType.FIRE, e.map.GetEnemy(lane, 4));
                Assert.Equal(1000, e.tikiHealth);

                e.HandleInput(GameFixture.Press(Keys.I));
                Assert.Equal(3, e.kills);
                game.FramesUntil(() => e.map.CountEnemies() == 0, 30);

                // Used up until its regeneration time has passed.
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.S, 2);
                e.HandleInput(GameFixture.Press(Keys.I));
                Assert.Equal(3, e.kills);
                e.ancientCallTicker = e.ancientCallRegenTime - TimeSpan.FromMilliseconds(50);
                game.Frames(5);
                e.HandleInput(GameFixture.Press(Keys.I));
                Assert.Equal(4, e.kills);
            });
        }

        [Fact]
        public void OnEightLanesAChildHitWithTheWrongElementDoesNotSplitAgain()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 1);
                int before = e.map.CountEnemies();
                // Earth splits onto W, N and E (its two on N make one), fire onto E, S and W.
                e.rhythm.PutEnemy(EnemyType.EARTH, Direction.N, 4);
                e.input.Cast(Element.FIRE, Direction.N);
                e.input.Cast(Element.FIRE, Direction.E);
                // Casting on the E child with the wrong element adds nothing: the count is three
                // above where it started, and E still holds earth.
                Assert.Equal(before + 3, e.map.CountEnemies());
                Assert.Equal(EnemyType.EARTH, e.map.GetEnemy(Direction.E, 4));

                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.S, 6);
                e.input.Cast(Element.EARTH, Direction.S);
                e.input.Cast(Element.EARTH, Direction.W);
                // The same holds for fire split by earth onto E, S and W: six enemies above the
                // start, and W still holds fire.
                Assert.Equal(before + 6, e.map.CountEnemies());
                Assert.Equal(EnemyType.FIRE, e.map.GetEnemy(Direction.W, 6));
            });
        }

        [Fact]
        public void WindRemovesSpeedAndTimeEnemiesFromTheirOwnSpotAndTimeLeavesATriangleFurtherIn()
        {
            game.Run(() =>
            {
                game.Reset();
                // Level 2 runs with 7 beats. Loaded is enough here; the test does not wait for the
                // engine to run.
                StoryMenu.PlayLevel(2, true);
                GameEngine e = Play.Loaded(game);
                e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 0);
                e.rhythm.PutEnemy(EnemyType.BEATCHANGE, Direction.N, 3);
                // Wind on N removes the speed enemy at spot 3 and leaves the fire enemy at spot 0
                // on the same lane.
                e.input.Cast(Element.WIND, Direction.N);
                Assert.Null(e.map.GetEnemy(Direction.N, 3));
                Assert.Equal(EnemyType.FIRE, e.map.GetEnemy(Direction.N, 0));

                e.rhythm.PutEnemy(EnemyType.TIMECHANGE, Direction.S, 3);
                Assert.Equal(7, e.rhythm.timeSignature.beats);
                // Killing the time enemy brings back 4 beats and leaves a triangle one spot
                // further in, at 4.
                e.input.Cast(Element.WIND, Direction.S);
                Assert.Equal(4, e.rhythm.timeSignature.beats);
                Assert.Null(e.map.GetEnemy(Direction.S, 3));
                Assert.Equal(EnemyType.TIMETRIANGLE, e.map.GetEnemy(Direction.S, 4));

                // Spot 12 of the 7/8 path lies past the 4/4 path its death brings back: the
                // triangle stays on the innermost spot.
                e.rhythm.PutEnemy(EnemyType.TIMECHANGE, Direction.W, 12);
                // The 4/4 path has 9 spots, 0 to 8, matching the path length of 9 in the time
                // enemy test, so the triangle for spot 12 lands on 8.
                e.input.Cast(Element.WIND, Direction.W);
                Assert.Equal(EnemyType.TIMETRIANGLE, e.map.GetEnemy(Direction.W, 8));
            });
        }

        [Fact]
        public void ATimeEnemyThatReachesTheTreeBringsBackFourFourAndTheSongGoesOn()
        {
            game.Run(() =>
            {
                game.Reset();
                GameEngine e = Play.Level(game, 0);
                // Level 0 starts with a 15-spot path, so spot 14 is the one next to the tree. The
                // enemy's hit shrinks the path to 9 spots and brings back 4 beats.
                e.rhythm.PutEnemy(EnemyType.TIMECHANGE, Direction.N, 14);
                Assert.Equal(15, e.map.PathLength);
                game.FramesUntil(() => e.tikiHealth < GameEngine.TIKIHEALTHSTART, 120);
                Assert.Equal(9, e.map.PathLength);
                Assert.Equal(4, e.rhythm.timeSignature.beats);
                // The measure step comes again and the song leaves its intro.
                game.FramesUntil(() => e.rhythm.currentSong.CurrentSection() == 'A', 400);
            });
        }

        [Fact]
        public void WithTheKonamiCodeOnlyTheLaneKeysOfPathsAllowedToggleLanes()
        {
            game.Run(() =>
            {
                try
                {
                    game.Reset();
                    Global.konami = true;
                    GameEngine e = Play.Level(game, 0);
                    Assert.Equal(16, e.map.PathCount);
                    // With the code on, level 0 has 16 paths. Keys 8, 9 and 1 are pressed in turn,
                    // and the eight pathsAllowed entries must then read as below.
                    e.HandleInput(GameFixture.Press(Keys.D8));
                    e.HandleInput(GameFixture.Press(Keys.D9));
                    e.HandleInput(GameFixture.Press(Keys.D1));
                    Assert.Equal(new[] { true, true, true, false, true, false, true, false }, e.pathsAllowed);
                }
                finally
                {
                    // The flag is cleared even on failure, so later levels are built with their
                    // usual path count.
                    Global.konami = false;
                }
            });
        }
    }
}
