/*
 * Declares the one Log(string) method that each concrete logger overrides.
 */
namespace FSMobileApp.Services.Logger
{
    public abstract class LogBase
    {
        public abstract void Log(string message);
    }
}
