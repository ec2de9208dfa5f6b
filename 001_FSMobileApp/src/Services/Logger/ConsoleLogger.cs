/*
 * Keeps one ConsoleLogger, built when the type initialises; the private constructor forces every
 * caller to obtain it through Instance().
 */
namespace FSMobileApp.Services.Logger
{
    public class ConsoleLogger : LogBase
    {
        private static readonly ConsoleLogger shared = new ConsoleLogger();

        private ConsoleLogger()
        {
        }

        internal static ConsoleLogger Instance()
        {
            return shared;
        }

        public override void Log(string message)
        {
        }
    }
}
