using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace VistaGlazz.Tests
{
    public class StartTests
    {
        [Fact]
        public void DiagnosticStartsOnceAndShowsItsWindow()
        {
            // The in-process tests' windows may still be on the display, so a new window is awaited.
            string[] before = VisibleWindows();
            using (Process first = StartDiagnostic())
            {
                try
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    // The display is polled every 200 ms for up to 60 seconds until a window not
                    // seen before appears.
                    while (!VisibleWindows().Except(before).Any())
                    {
                        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "no window shown");
                        Thread.Sleep(200);
                    }

                    // A second start must exit cleanly with code 0 while the first keeps running.
                    using (Process second = StartDiagnostic())
                    {
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // The first instance is killed even when an assertion fails, so it doesn't
                    // outlive the test.
                    first.Kill();
                }
            }
        }

        private static Process StartDiagnostic()
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VistaGlazzDiag.exe");
            return Process.Start(new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false });
        }

        private static string[] VisibleWindows()
        {
            // The anchored pattern matches the exact title only; xdotool prints one window id per
            // line.
            ProcessStartInfo info = new ProcessStartInfo("xdotool", "search --onlyvisible --name \"^VistaGlazz Diagnostic$\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process search = Process.Start(info))
            {
                // Output is read before waiting so a full pipe can't block the search process.
                string windows = search.StandardOutput.ReadToEnd();
                search.WaitForExit();
                return windows.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
