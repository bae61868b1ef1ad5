/*
 * Defines the earth enemy: it sets up its sprite and colorblind overlay, then decides what each
 * cast element does to it. Earth clears it for points and wind pushes it along. Fire or water
 * count as a fail: the enemy either splits into earth children or, when it may not split, hurts
 * the player and is frozen. Path and beat are read from the engine's map on every hit, so the
 * enemy must still be placed on the map when HitBy runs.
 */
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class EarthEnemy : Enemy
    {
        public EarthEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, EnemyType.EARTH, signature, isChild)
        {
            sprite = new Sprite(manager.getGraphic(thisType));
            colorblind = managerReference.getColorblindGraphic(thisType);
            sprite.SetFrame("move", 0);
        }

        public override void HitBy(Element element)
        {
            // Direction and beat are read before any removal, because RemoveEnemy, PutEnemy and
            // PushEnemy are all keyed by this pair.
            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);

            switch (element)
            {
                case Element.FIRE:
                case Element.WATER: 
                    engineReference.ReportFail();
                    mistake = true;
                    // Unlike fire and water, earth splits into four: two children go on its own
                    // path, on the same beat as the other two. A child or a frozen enemy does not
                    // split.
                    if (engineReference.AllPathsAllowed && !frozen && !isChild)
                    {
                        managerReference.RemoveEnemy(direction, location.totalBeat);
                        // Methods.IsDirection wraps the sum into 0..7, and Enemy.Draw turns earth
                        // by a quarter of pi per step, so ±2 is a right angle. Example: direction
                        // 7 gives 9, wrapped to 1, and 5; direction 0 gives 2 and -2, wrapped to
                        // 6.
                        managerReference.PutEnemy(
                            EnemyType.EARTH,
                            Methods.IsDirection((int)direction + 2),
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.EARTH,
                            direction,
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.EARTH,
                            direction,
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.EARTH,
                            Methods.IsDirection((int)direction - 2),
                            location.totalBeat, true);
                    }
                    else
                    {
                        // A child or an already frozen parent always lands here, so a repeated
                        // wrong hit costs damage and 25 points again but never splits.
                        engineReference.MissDamage();
                        Freeze();
                        engineReference.Score(-25);
                    }
                    break;
                case Element.EARTH:
                    engineReference.ReportWin();
                    managerReference.RemoveEnemy(direction, location.totalBeat);

                    // A child cleared with earth is worth 10, a parent 50.
                    if (isChild)
                        engineReference.Score(10);
                    else
                        engineReference.Score(50);
                    break;
                case Element.WIND: //Wat are you doing, air?!
                    managerReference.PushEnemy(direction, location.totalBeat);
                    break;
            }
        }
    }
}
