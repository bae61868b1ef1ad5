/*
 * Defines an enemy that only a wind hit removes; any other element passes through HitBy with no
 * effect. The points it gives grow with enemiesKilledCount, ten per count, capped at 150.
 */
using System.Linq;
using System;

using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class BeatChangeEnemy : Enemy
    {
        /// <summary>
        /// Read only by HitBy; nothing in this class changes it, so its value comes from outside.
        /// </summary>
        public int enemiesKilledCount;

        public BeatChangeEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, EnemyType.BEATCHANGE, signature, isChild)
        {
            sprite = new Sprite(manager.getGraphic(thisType));
            sprite.SetFrame("idle", 0);
        }

        public override void HitBy(Element element)
        {
            Direction direction = engineReference.map.GetEnemyDirection(this);
            NoteSpot location = engineReference.map.GetEnemyLocation(this);

            switch (element)
            {
                case Element.WIND:
                    managerReference.RemoveEnemy(direction, location.totalBeat);
                    // Example: a count of 3 scores 30, a count of 20 scores min(200, 150) = 150,
                    // and zero scores nothing.
                    engineReference.Score(Math.Min(this.enemiesKilledCount * 10, 150));
                    break;
            }
        }
    }
}
