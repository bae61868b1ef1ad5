/*
 * Plays through the story menu with trial mode off. The menu starts nothing on a locked level, and
 * starts level 0 when it is chosen. The level's end keeps its stars in Profile.rank and unlocks
 * the next level. Playing the last level through then leads, by pressing Enter, to the Win screen,
 * and finally sets SimulateTrialMode back to true for the tests that share the fixture.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class StoryTests
    {
        readonly GameFixture game;

        public StoryTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheStoryMenuStartsOpenLevelsWhoseEndKeepsTheStarsAndOpensTheNextUntilTheWin()
        {
            game.Run(() =>
            {
                game.Reset();
                Guide.SimulateTrialMode = false;
                try
                {
                    // Fresh level data, so level 1 is still locked when the menu first moves
                    // right.
                    Profile.FillLevelData(StoryMenu.LevelCount);
                    StoryMenu menu = new StoryMenu();
                    Global.gameProperties.screenManager.AddScreen(menu, PlayerIndex.One);
                    game.Frames(1);
                    menu.HandleInput(GameFixture.Press(Keys.Right));
                    game.Frames(30);
                    menu.HandleInput(GameFixture.Press(Keys.Enter));
                    // No engine exists, so Enter on the locked level started nothing.
                    Assert.Null(Global.gameProperties.engineReference);
                    menu.HandleInput(GameFixture.Press(Keys.Left));
                    game.Frames(30);
                    menu.HandleInput(GameFixture.Press(Keys.Enter));

                    GameEngine e = Play.Loaded(game);
                    Assert.Equal(0, e.currentLevel);
                    e.rhythm.PutEnemy(EnemyType.FIRE, Direction.N, 4);
                    e.input.Cast(Element.FIRE, Direction.N);
                    // A miss after the intro leaves no star until the two enemies left at the
                    // end count as kills: 3 kills and a miss make two stars, shown and kept.
                    e.rhythm.currentSong.PlayNext();
                    e.rhythm.currentSong.PlayNext();
                    e.input.Cast(Element.FIRE, Direction.E);
                    // One kill and one miss leave no star yet.
                    Assert.Equal(0, e.Rank);
                    e.rhythm.PutEnemy(EnemyType.FIRE, Direction.S, 2);
                    e.rhythm.PutEnemy(EnemyType.FIRE, Direction.W, 2);
                    // EndSong must leave the engine in LEVELCOMPLETE before the rank and profile
                    // are read.
                    Play.EndSong(game, e);
                    Assert.Equal(GameEngine.RunMode.LEVELCOMPLETE, e.runMode);
                    Assert.Equal(2, e.Rank);
                    Assert.Equal(new[] { 2, 0, 0 }, Profile.rank);
                    Assert.Equal(new[] { true, true, false }, Profile.unlocked);

                    // PlayLevel starts the last story level directly, without going through the
                    // menu.
                    StoryMenu.PlayLevel(StoryMenu.LevelCount - 1);
                    e = Play.Loaded(game);
                    Play.EndSong(game, e);
                    // Enter is pressed every frame until the Win screen is on top, stepping
                    // through whatever the level end shows first.
                    game.FramesUntil(() =>
                    {
                        e.HandleInput(GameFixture.Press(Keys.Enter));
                        return GameFixture.Screens.Last() is Win;
                    });
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            });
        }
    }
}
