using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Fenlero.Tests
{
    public class AppStartTests
    {
        private static readonly string outputDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        // Starts the launcher as a user does, and returns what the main program's stand-in reported.
        private static string[] RunLauncher(string dir, string arguments, out int exitCode)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Fenlero.exe") + "\" " + arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            // The temp folder differs from the launcher's folder, so a first report line equal to
            // that folder shows the launcher changed directory.
            psi.WorkingDirectory = Path.GetTempPath();
            using (Process launcher = Process.Start(psi))
            {
                // A message box that nobody dismisses would hold the launcher open.
                if (!launcher.WaitForExit(30000))
                {
                    launcher.Kill();
                }
                string report = launcher.StandardOutput.ReadToEnd();
                exitCode = launcher.ExitCode;
                return report.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
        }

        [Fact]
        public void ForwardsEveryArgumentWholeAndStartsInItsOwnFolder()
        {
            int exitCode;
            // The command line "a b" "" "say \"hi\"" "C:\dir\\" must come through as a b, an empty
            // argument, say "hi" and C:\dir\ with one backslash.
            string[] report = RunLauncher(outputDir, @"""a b"" """" ""say \""hi\"""" ""C:\dir\\""", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { outputDir, "a b", "", "say \"hi\"", @"C:\dir\", "" }, report);
        }

        [Fact]
        public void WaitsTheGivenDelayBeforeStarting()
        {
            int exitCode;
            Stopwatch watch = Stopwatch.StartNew();
            string[] report = RunLauncher(outputDir, "/delay 1500 x", out exitCode);
            Assert.True(watch.ElapsedMilliseconds >= 1500);
            Assert.Equal(new[] { outputDir, "/delay", "1500", "x", "" }, report);
        }

        [Fact]
        public void StartsAnywayWhenTheDelayIsNotANumber()
        {
            int exitCode;
            string[] report = RunLauncher(outputDir, "/delay soon x", out exitCode);
            Assert.Equal(new[] { outputDir, "/delay", "soon", "x", "" }, report);
        }

        [Fact]
        public void ShowsAnErrorAndExitsZeroWhenTheMainProgramIsMissing()
        {
            // A fresh folder holding only the launcher leaves no main program beside it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(outputDir, "Fenlero.exe"), Path.Combine(dir, "Fenlero.exe"));
            // Waits for a visible window titled OK and presses Return to dismiss the launcher's
            // message box.
            using (Process dismiss = Process.Start("sh", "-c \"xdotool search --sync --onlyvisible --name '^OK$' && xdotool key Return\""))
            {
                int exitCode;
                RunLauncher(dir, "", out exitCode);
                bool dismissed = dismiss.WaitForExit(5000);
                if (!dismissed)
                {
                    dismiss.Kill();
                }
                // Deleting before the asserts removes the folder even when an assert fails.
                Directory.Delete(dir, true);
                Assert.True(dismissed);
                Assert.Equal(0, exitCode);
            }
        }
    }
}
