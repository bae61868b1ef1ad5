using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class FireEnemy : Enemy
    {
        public FireEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, EnemyType.FIRE, signature, isChild)
        {
            sprite = new Sprite(this.managerReference.getGraphic(thisType));
            colorblind = this.managerReference.getColorblindGraphic(thisType);
            sprite.SetFrame("move", 0);
        }

        public override void HitBy(Element element)
        {
            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);

            switch (element)
            {
                case Element.EARTH:
                case Element.WATER:
                    engineReference.ReportFail();
                    mistake = true;
                    // With all paths allowed, a wrong element replaces this enemy, unless it is a
                    // child or frozen, with three fire children on the same beat: two paths
                    // clockwise, its own path, two paths counter-clockwise.
                    if (engineReference.AllPathsAllowed && !frozen && !isChild)
                    {
                        managerReference.RemoveEnemy(direction, location.totalBeat);
                        managerReference.PutEnemy(
                            EnemyType.FIRE,
                            Methods.IsDirection((int)direction + 2),
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.FIRE,
                            direction,
                            location.totalBeat, true);
                        managerReference.PutEnemy(
                            EnemyType.FIRE,
                            Methods.IsDirection((int)direction - 2),
                            location.totalBeat, true);
                    }
                    else
                    {
                        // Without free paths, or for a child or frozen enemy, no split happens;
                        // the player takes damage and the enemy is frozen so it cannot split later.
                        engineReference.MissDamage();
                        Freeze();
                        engineReference.Score(-25);
                    }
                    break;
                case Element.FIRE:
                    engineReference.ReportWin();
                    managerReference.RemoveEnemy(direction, location.totalBeat);

                    // Children give 10 points and originals 50, so splitting does not raise the
                    // score that can be earned.
                    if (isChild)
                        engineReference.Score(10);
                    else
                        engineReference.Score(50);
                    break;
                // Wind neither counts as a fail nor a win; it only pushes the enemy back.
                case Element.WIND:
                    managerReference.PushEnemy(direction, location.totalBeat);
                    break;
            }
        }
    }
}
