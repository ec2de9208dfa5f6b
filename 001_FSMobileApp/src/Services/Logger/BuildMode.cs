/*
 * Names the two build modes, Release and Debug, in the logger namespace.
 */
namespace FSMobileApp.Services.Logger
{
    public enum BuildMode
    {
        Release,
        Debug
    }
}
