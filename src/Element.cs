/*
 * Elements passed to an enemy's HitBy when it is struck.
 */
namespace ValviVan
{
    public enum Element
    {
        EARTH,
        FIRE,
        WATER,
        WIND
    }
}
