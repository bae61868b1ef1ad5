/*
 * Defines the water enemy: it loads its sprite and colorblind overlay, then settles each hit by
 * element. Water clears it for 50 points, or 10 for a child, and wind pushes it along its path.
 * Earth or fire count as a fail: a parent with free paths is replaced by three water children;
 * otherwise the player takes damage, loses 25 points and the enemy is frozen.
 */
using ValviVan.GameScreens;
using Microsoft.Xna.Framework;

namespace ValviVan.Engine
{
    class WaterEnemy : Enemy
    {
        public WaterEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, EnemyType.WATER, signature, isChild)
        {
            sprite = new Sprite(manager.getGraphic(thisType));
            colorblind = managerReference.getColorblindGraphic(thisType);
            sprite.SetFrame("move", 0);
        }

        public override void HitBy(Element element)
        {
            // Direction and beat come from the map before the switch; every manager call below is
            // keyed by this pair, so they must be read while the enemy is still placed.
            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);

            switch (element)
            {
                case Element.EARTH:
                case Element.FIRE:
                    engineReference.ReportFail();
                    mistake = true;
                    // With all paths allowed, a wrong element swaps this enemy, unless it is a
                    // child or frozen, for three water children on one beat, spread over
                    // direction -2, direction and direction +2.
                    if (engineReference.AllPathsAllowed && !frozen && !isChild)
                    {
                        managerReference.RemoveEnemy(direction, location.totalBeat);
                        // IsDirection wraps the sum into 0..7: from direction 1 the side children
                        // go to 3 and 7, since -1 becomes 7.
                        managerReference.PutEnemy(
                            EnemyType.WATER,
                            Methods.IsDirection((int)direction + 2),
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.WATER,
                            direction,
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.WATER,
                            Methods.IsDirection((int)direction - 2),
                            location.totalBeat, true);
                    }
                    else
                    {
                        engineReference.MissDamage();
                        // Freezing sends later wrong hits to this branch, so an enemy that has
                        // already cost damage cannot split afterwards.
                        Freeze();
                        engineReference.Score(-25);
                    }
                    break;
                case Element.WATER:
                    engineReference.ReportWin();
                    managerReference.RemoveEnemy(direction, location.totalBeat);
                    if (isChild)
                        engineReference.Score(10);
                    else
                        engineReference.Score(50);
                    break;
                // Wind counts as neither a win nor a fail: there is no score and no report, only a
                // push.
                case Element.WIND:
                    managerReference.PushEnemy(direction, location.totalBeat);
                    break;
            }
        }
    }
}
