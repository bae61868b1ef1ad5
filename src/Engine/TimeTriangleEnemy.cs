/*
 * Defines a triangle enemy that keeps all TriangleEnemy behaviour but reports type TIMETRIANGLE
 * and replaces the sprite with that type's graphic.
 */
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class TimeTriangleEnemy : TriangleEnemy
    {

        public TimeTriangleEnemy(EnemyManager manager, GameEngine engine, TimeSignature signature, Direction direction, bool isChild)
            : base(manager, engine, signature, direction, isChild)
        {
            thisType = EnemyType.TIMETRIANGLE;
            sprite = new Sprite(manager.getGraphic(thisType));
        }
    }
}
