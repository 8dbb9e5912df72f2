using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VistaGlazz.Tests
{
    public class StartTests
    {
        [Fact]
        public void DiagnosticStartsOnceAndShowsItsWindow()
        {
            using (Process first = StartDiagnostic())
            {
                try
                {
                    // xdotool waits until a window of that title is shown.
                    Process search = Process.Start(new ProcessStartInfo("timeout", "60 xdotool search --sync --name \"^VistaGlazz Diagnostic$\"") { UseShellExecute = false, RedirectStandardOutput = true });
                    search.WaitForExit();
                    Assert.Equal(0, search.ExitCode);

                    using (Process second = StartDiagnostic())
                    {
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    first.Kill();
                }
            }
        }

        private static Process StartDiagnostic()
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VistaGlazzDiag.exe");
            return Process.Start(new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false });
        }
    }
}
