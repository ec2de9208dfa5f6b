/*
 * Names the animation kinds a behavior can run: fade, two flips, rotate, scale, shake.
 */
namespace FSMobileApp.Behaviors
{
    public enum AnimationType
    {
        Fade,
        FlipHorizontal,
        FlipVertical,
        Rotate,
        Scale,
        Shake
    }
}
