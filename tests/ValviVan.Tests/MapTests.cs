/*
 * Tests the enemy map of story level 2, started the program's way with the random source seeded to
 * 2 so that every run draws alike, and loaded until the engine has a score. Each test places
 * enemies straight onto the paths with PutEnemy, then drives the map with Advance or CastSpell and
 * reads the result back through Lanes, which lists the filled spots of each lane. Spot 0 is the
 * outermost spot of a lane and PathLength - 1 the innermost, so a move inward raises the index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    /// <summary>
    /// Story level 2 (all lanes, all enemies) started the program's way.
    /// </summary>
    static class Level2
    {
        internal static GameEngine Start(GameFixture game)
        {
            game.Reset();
            // The seed must be set before PlayLevel so that the level's own random draws are the
            // same on every run.
            Global.gameProperties.random = new Random(2);
            StoryMenu.PlayLevel(2, true);
            return Global.gameProperties.engineReference;
        }

        /// <summary>
        /// Waits for the load and the round's reset; the instructions then cover the engine.
        /// </summary>
        internal static GameEngine Load(GameFixture game, GameEngine engine)
        {
            // This uses the fixture's default limit of 600 frames, after which the test fails.
            game.FramesUntil(() => engine.HasScore);
            return engine;
        }

        internal static GameEngine Loaded(GameFixture game)
        {
            return Load(game, Start(game));
        }
    }

    [Collection("Game")]
    public class MapTests
    {
        readonly GameFixture game;

        public MapTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// For each lane, the spots that hold an enemy, outermost first: "3,4 | 3".
        /// </summary>
        static string Lanes(Map map, params Direction[] lanes)
        {
            // A lane with no enemy yields an empty string, so "| 3" would mean the first lane is
            // empty.
            return string.Join(" | ", lanes.Select(lane =>
                string.Join(",", Enumerable.Range(0, map.PathLength).Where(i => map.GetEnemy(lane, i) != null))));
        }

        [Fact]
        public void AdvanceMovesEnemiesOnTheirNoteValueAndABeatChangeEnemySpeedsItsLane()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Map map = engine.map;
                TimeSignature time = engine.rhythm.timeSignature;
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 3);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 4);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.NE, 3);

                // With these FIRE enemies an advance of 8 leaves every spot as it was and an
                // advance of 4 moves each enemy one spot inward, so an enemy moves only when the
                // value passed matches its note value.
                map.Advance(8, time);
                Assert.Equal("3,4 | 3", Lanes(map, Direction.N, Direction.NE));

                map.Advance(4, time);
                Assert.Equal("4,5 | 4", Lanes(map, Direction.N, Direction.NE));

                // After this, the advance of 8 moves the beat-change enemy from 0 to 1 and the
                // FIRE enemies of lane N from 4 and 5 to 5 and 6, while the FIRE enemy in NE stays
                // at 4.
                engine.rhythm.PutEnemy(EnemyType.BEATCHANGE, Direction.N, 0);
                map.Advance(8, time);
                Assert.Equal("1,5,6 | 4", Lanes(map, Direction.N, Direction.NE));
            });
        }

        [Fact]
        public void WindPushesBackOntoAFreeSpotAndFreezesThePushedEnemyWhereItStands()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Map map = engine.map;
                TimeSignature time = engine.rhythm.timeSignature;
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 0);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.NE, 1);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.E, 4);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.E, 5);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.SE, 5);

                Direction[] lanes = { Direction.N, Direction.NE, Direction.E, Direction.SE };
                foreach (Direction lane in lanes)
                    Assert.NotNull(map.CastSpell(Element.WIND, (int)lane));
                // Only SE shows a move, from 5 back to 4; in E the enemy at 5 keeps its spot
                // because 4 is taken.
                Assert.Equal("0 | 1 | 4,5 | 4", Lanes(map, lanes));

                // Frozen enemies thaw on the next advance instead of moving, and block the one behind.
                map.Advance(4, time);
                // E's enemy at 4 was not the one hit, yet it stays as well, held back by the
                // frozen enemy at 5.
                Assert.Equal("0 | 1 | 4,5 | 4", Lanes(map, lanes));

                // The second advance moves every enemy one spot inward: 0 to 1, 1 to 2, 4 and 5 to
                // 5 and 6, and 4 to 5.
                map.Advance(4, time);
                Assert.Equal("1 | 2 | 5,6 | 5", Lanes(map, lanes));
            });
        }

        [Fact]
        public void EnemiesReachingTheCentreCostFiftyHealthEachUnlessAlreadyKilled()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Map map = engine.map;
                // The innermost spot, from which the next advance takes an enemy into the centre.
                int last = map.PathLength - 1;
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, last);
                engine.rhythm.PutEnemy(EnemyType.WATER, Direction.S, last);
                engine.rhythm.PutEnemy(EnemyType.EARTH, Direction.E, last);
                // A hit enemy is only marked to die until the map's update takes it away.
                map.RemoveEnemy(Direction.E, last);

                // Both live enemies are counted as hits and cost 50 each, 100 in all, while the
                // removed EARTH enemy leaves the map at no cost.
                map.Advance(4, engine.rhythm.timeSignature);
                Assert.Equal(0, map.CountEnemies());
                Assert.Equal(2, engine.hits);
                Assert.Equal(GameEngine.TIKIHEALTHSTART - 100, engine.tikiHealth);

                // A second advance must not charge again, so each enemy costs health once.
                map.Advance(4, engine.rhythm.timeSignature);
                Assert.Equal(GameEngine.TIKIHEALTHSTART - 100, engine.tikiHealth);
            });
        }

        [Fact]
        public void SpellsHitTheInnermostEnemyAndAMissBreaksTheChainOutsideTheIntro()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Map map = engine.map;
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 2);
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 6);

                // Of the enemies at 2 and 6 the cast takes the one at 6, the inner one, and
                // returns 6 as totalBeat.
                Assert.Equal(6, map.CastSpell(Element.FIRE, (int)Direction.N).Value.totalBeat);
                Assert.Equal("2", Lanes(map, Direction.N));
                Assert.Equal(1, engine.currentChain);

                // An empty lane gives no hit, yet during the intro the chain stays at 1.
                Assert.Null(map.CastSpell(Element.FIRE, (int)Direction.E));
                Assert.Equal(1, engine.currentChain);

                // On into section A.
                engine.rhythm.currentSong.PlayNext();
                engine.rhythm.currentSong.PlayNext();
                // The same miss in section A breaks the chain back to 0.
                Assert.Null(map.CastSpell(Element.FIRE, (int)Direction.E));
                Assert.Equal(0, engine.currentChain);

                // The stick turns to the neighbouring lane whose enemy is nearest the tree, NW too.
                engine.rhythm.PutEnemy(EnemyType.FIRE, Direction.NW, 7);
                InputState stick = new InputState();
                // The left stick points straight up while N's nearest enemy sits at 2 and NW's at
                // 7, farther in, so NW is the direction read.
                stick.CurrentGamePadStates[0] = new GamePadState(new Vector2(0, 1), Vector2.Zero, 0, 0, new Buttons[0]);
                Assert.Equal(Direction.NW, stick.GetDirectionPressed(PlayerIndex.One));
            });
        }

        [Fact]
        public void BeatSpotsRunEvenlyInwardsPathZeroPointsUpAndDiagonalsReachFarther()
        {
            game.Run(() =>
            {
                Map map = Level2.Loaded(game).map;
                Vector2 centre = map.center;
                int last = map.PathLength - 1;

                float[] east = Enumerable.Range(0, map.PathLength).Select(i => map.GetBeatSpot((int)Direction.E, i).X - centre.X).ToArray();
                // The gap between the two innermost spots is taken as the step that every other
                // gap must equal.
                float step = east[last - 1] - east[last];
                Assert.True(step > 0);
                for (int i = 0; i < last; i++)
                    Assert.Equal(step, east[i] - east[i + 1], 3);
                // The innermost spot lies one step outside the centre gap.
                Assert.Equal(Map.VIS_CENTERGAP + step, east[last], 3);
                Assert.Equal(centre.Y, map.GetBeatSpot((int)Direction.E, 0).Y, 3);

                Vector2 north = map.GetBeatSpot((int)Direction.N, 0);
                Assert.Equal(centre.X, north.X, 3);
                // Screen Y grows downward, so on path N spot 0 sits above the innermost spot,
                // which itself sits above the centre.
                Assert.True(north.Y < map.GetBeatSpot((int)Direction.N, last).Y);
                Assert.True(map.GetBeatSpot((int)Direction.N, last).Y < centre.Y);

                // Spot 0 on the NE diagonal lies farther from the centre than spot 0 on the E
                // path.
                Assert.True(Vector2.Distance(centre, map.GetBeatSpot((int)Direction.NE, 0)) > east[0]);
            });
        }
    }
}
