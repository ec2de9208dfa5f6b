/*
 * Options for handling duplicate implementations: register one, register all, or fail.
 */
namespace TinyIoC
{
    public enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail,
    }
}
