/*
 * Ten kinds of power ring, listed by name with default values zero through nine.
 */
namespace ValviVan.Engine
{
    public enum PowerRingType
    {
        POINTBONUS,
        MULTIPLIER,
        REDUCETEMPO,
        CLEANSE,
        ANCIENTCALL,
        POINTSUBTRACTOR,
        SPEEDSUMMON,
        TIMESUMMON,
        ROTATE,
        REVERSE
    }
}
