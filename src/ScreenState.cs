/*
 * Four states for a screen: transitioning on, active, transitioning off, hidden.
 */
namespace ValviVan
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
