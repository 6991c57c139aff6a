// Stand-in for the toolkit's Com.HP.App.HPTools and Com.HP.App.HPTools.HPDebug namespaces:
// the browser launch and the debug log, which goes to the console.
using System.Diagnostics;

namespace Com.HP.App.HPTools
{
    public static class OSUtils
    {
        /// <summary>
        /// Opens the URL in the default browser through xdg-open, which hands it to $BROWSER
        /// when that is set.
        /// </summary>
        public static void LaunchDefaultBrowser(string url)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdg-open", "\"" + url + "\"");
            info.UseShellExecute = false;
            Process.Start(info).Dispose();
        }
    }
}

namespace Com.HP.App.HPTools.HPDebug
{
    public static class HPDebug
    {
        public static class DebugOutput
        {
            public static void Write(string format, int level, params object[] args)
            {
                System.Console.Write(format, args);
            }

            public static void WriteLine(string format, int level, params object[] args)
            {
                System.Console.WriteLine(format, args);
            }
        }
    }
}
