/*
 * Options for resolving unregistered types: attempt it, fail, or allow generic types only.
 */
namespace TinyIoC
{
    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}
