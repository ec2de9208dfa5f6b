/*
 * Options for a failed named resolution: try the unnamed registration, or fail.
 */
namespace TinyIoC
{
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }
}
