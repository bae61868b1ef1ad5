/*
 * Enemy kinds; TriangleEnemy cycles among FIRE, WATER and EARTH only.
 */
namespace ValviVan.Engine
{
    public enum EnemyType
    {
        FIRE,
        EARTH,
        WATER,
        TRIANGLE,
        BEATCHANGE,
        TIMECHANGE,
        TIMETRIANGLE
    }
}
