using System;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;

namespace Fenlero
{
    public sealed class AppStart
    {
        /// <summary>
        /// Held in a static field so the owned mutex stays referenced while this process runs.
        /// </summary>
        private static System.Threading.Mutex appStartMutex;
        private static readonly System.Guid mutexGuid = new System.Guid("2951F9ED-BEF3-4e12-A35A-C7711D74F7A5");

        private AppStart() { }

        [STAThread]
        private static void Main(string[] args)
        {
            bool createNew = false;

            // A backslash in a mutex name separates a namespace prefix, so the path's backslashes
            // are replaced. This gives one mutex per install folder.
            string appCode = Application.StartupPath.Replace("\\", "_");

            // Use a named mutex to only run 1 instance at a time
            appStartMutex = new System.Threading.Mutex(true, appCode + mutexGuid.ToString(), out createNew);
            if (!createNew)
            {
                //
                // Only 1 instance of SauceReader can be run at a time.
                // Close this startup process.
                //
                MessageBox.Show("There is already a copy of Sauce Reader running."
                                + "  Please close that application before starting a new one.");
                Environment.Exit(1);
            }

            StartApp_Process(args);
        }

        public static void StartApp_Process(string[] args)
        {
            //
            // Possibly the first arguments could be /delay and a time in milliseconds to delay startup
            // This is to allow the application to take over from a comparison tool.
            //
            if (args != null && args.Length >= 2 && args[0] != null)
            {
                if (args[0].Equals("/delay"))
                {
                    string delayStr = args[1];
                    if (delayStr != null && !delayStr.Trim().Equals(""))
                    {
                        //on exception, just don't delay
                        try
                        {
                            // Text that is not a number or is out of int range throws, is caught,
                            // and the delay is skipped. A negative number is no wait, as -1 would
                            // make Sleep wait forever.
                            int delayMS = int.Parse(delayStr);
                            System.Threading.Thread.Sleep(Math.Max(delayMS, 0));
                        }
                        catch { }
                    }
                }
            }

            string startupArgs = "";
            // pass all parameters on to the application
            if (args != null)
            {
                // The /delay pair is passed on as well, since every argument is forwarded.
                foreach (string param in args)
                {
                    // Each argument gets a leading space, so the string starts with one space.
                    startupArgs = startupArgs + " " + QuoteArgument(param);
                }
            }

            try
            {
                //
                //  Start the App and end this Thread
                //
                string appPath = System.IO.Path.Combine(Application.StartupPath, "saucereadergui.exe");
                ProcessStartInfo psi = new ProcessStartInfo(appPath);
                psi.Arguments = startupArgs;
                psi.WorkingDirectory = Application.StartupPath;
                Process.Start(psi);
                //
                // This Startup App closes now!
            }
            catch (Exception ex)
            {
                // For some terminal error, exit the application
                HandleTerminalError(ex);
            }
        }

        private static string QuoteArgument(string arg)
        {
            if (arg == null)
            {
                return "\"\"";
            }

            // Every argument is quoted, so spaces and empty strings reach the main program as a
            // single argument each.
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A quote must be preceded by twice the pending backslashes plus one, so a\"b
                    // is written as a\\\"b and the receiver reads back a\"b.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are literal to the receiver, so they
                    // pass through unchanged.
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // The closing quote follows, so trailing backslashes are doubled: C:\dir\ becomes
            // "C:\dir\\" and still parses as C:\dir\.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private static void HandleTerminalError(Exception e)
        {
            MessageBox.Show("There was an error when trying to start Sauce Reader: " + e.Message);
            Environment.Exit(0);
        }
    }
}
