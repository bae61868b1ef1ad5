/*
 * Defines an enemy that switches the rhythm to 7/8 time as soon as it is constructed, and puts
 * back the signature it was built with when Kill is called. A wind hit removes it, scores 125 and
 * places a time triangle one beat further along the same direction.
 */
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class TimeChangeEnemy : Enemy
    {
        /// <summary>
        /// Signature passed to the constructor; Kill restores this one even if the rhythm was
        /// changed again in between.
        /// </summary>
        private TimeSignature oldsig;
        private TimeSignature newsig;
        public TimeChangeEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, EnemyType.TIMECHANGE, signature, isChild)
        {
            sprite = new Sprite(manager.getGraphic(thisType));
            sprite.SetFrame("idle", 0);
            oldsig = signature;
            newsig = new TimeSignature(7, 8);
            // Runs during construction, so creating the enemy alone changes the rhythm.
            engineReference.rhythm.ChangeTime(newsig);
        }

        public override void Kill()
        {
            engineReference.rhythm.ChangeTime(oldsig);
        }

        public override void HitBy(Element element)
        {
            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);

            switch (element)
            {
                case Element.WIND:
                    managerReference.RemoveEnemy(direction, location.totalBeat);
                    // A time triangle is placed one beat after this enemy's location, in the same
                    // direction, but never past the path's innermost spot.
                    managerReference.PutEnemy(EnemyType.TIMETRIANGLE, direction, System.Math.Min(location.totalBeat + 1, engineReference.map.PathLength - 1), false);
                    engineReference.Score(125);
                    break;
            }
        }
    }
}
