/*
 * Exposes a single DBLogger instance: construction is private, so callers reach the shared object
 * only through Instance().
 */
namespace FSMobileApp.Services.Logger
{
    public class DBLogger : LogBase
    {
        private static readonly DBLogger shared = new DBLogger();

        private DBLogger()
        {
        }

        internal static DBLogger Instance()
        {
            return shared;
        }

        public override void Log(string message)
        {
        }
    }
}
