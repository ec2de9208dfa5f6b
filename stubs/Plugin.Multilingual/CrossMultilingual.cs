// Stand-in for the Plugin.Multilingual package, written from this app's calls.
// The app only imports the namespace (no member is called yet); this keeps it there, and it
// answers with the process's current UI culture.
using System.Globalization;

namespace Plugin.Multilingual
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; }
        CultureInfo DeviceCultureInfo { get; }
    }

    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new ProcessCulture();

        sealed class ProcessCulture : IMultilingual
        {
            public CultureInfo CurrentCultureInfo => CultureInfo.CurrentUICulture;

            public CultureInfo DeviceCultureInfo => CultureInfo.CurrentUICulture;
        }
    }
}
