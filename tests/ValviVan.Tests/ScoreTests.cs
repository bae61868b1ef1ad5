/*
 * Tests GameEngine scoring. Score has no effect until Level2.Load starts the round, a Multiplier
 * scales gains but not losses, and the total stops at zero. The second test sets kills, hits and
 * flubs directly and reads Rank for each mix.
 */
using System;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class ScoreTests
    {
        readonly GameFixture game;

        public ScoreTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void ScoreStartsWithTheRoundMultipliesOnlyGainsAndStopsAtZero()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Start(game);
                engine.Score(10);
                Assert.False(engine.HasScore);

                Level2.Load(game, engine);
                engine.Score(10);
                Assert.Equal(10, engine.score);

                engine.Multiplier(2, TimeSpan.FromSeconds(10));
                engine.Score(50);
                // 10 + 50 × 2 = 110, then the loss of 30 is not doubled, giving 80, and -500
                // floors at 0.
                Assert.Equal(110, engine.score);
                engine.Score(-30);
                Assert.Equal(80, engine.score);
                engine.Score(-500);
                Assert.Equal(0, engine.score);
            });
        }

        [Fact]
        public void RankGivesStarsForTheShareOfKillsLessFlubs()
        {
            game.Run(() =>
            {
                GameEngine engine = Level2.Loaded(game);
                Func<int, int, int, int> rank = (kills, hits, flubs) =>
                {
                    engine.kills = kills;
                    engine.hits = hits;
                    engine.flubs = flubs;
                    return engine.Rank;
                };

                // Every case fits (kills - flubs) / (kills + hits): 3/4 gives 3 stars, 2/3 gives
                // 2, 1/2 and 1/3 give 1, 1/4 gives none, and (3 - 1)/3 gives 2; all zeros give 0.
                Assert.Equal(0, rank(0, 0, 0));
                Assert.Equal(3, rank(3, 1, 0));
                Assert.Equal(2, rank(2, 1, 0));
                Assert.Equal(1, rank(1, 1, 0));
                Assert.Equal(1, rank(1, 2, 0));
                Assert.Equal(0, rank(1, 3, 0));
                Assert.Equal(2, rank(3, 0, 1));
            });
        }
    }
}
