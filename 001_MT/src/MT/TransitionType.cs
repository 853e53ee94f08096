/*
 * Names the kinds of screen transition that can be chosen.
 */
namespace MT
{
    public enum TransitionType
    {
        None,
        Fade,
        Focus,
        Point,
        PatternSwipe,
    }
}
