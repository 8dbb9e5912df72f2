using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace VistaGlazz.Tests
{
    public class DiagFormTests
    {
        [Fact]
        public void DiagnoseReportsEachFileState()
        {
            using (new TestSystem())
            {
                // A leftover .vgpat beside aero.msstyles must show up in the extension check as
                // accessible.
                File.WriteAllText(TestSystem.Aero + ".vgpat", "leftover");

                DiagnosticRun run = TestSystem.Diagnose(false);

                Assert.Contains("Windows detected:\t\tunsupported version", run.Log);
                Assert.Contains("VistaGlazz version:\t\t1.0.0.0", run.Log);
                Assert.Contains("VistaGlazz definitions:\tloaded properly", run.Log);
                Assert.Contains("VistaGlazz reboot required:\tnot required", run.Log);
                Assert.Contains("Processing SYSTEM \t\\uxtheme.dll\nChecking if file exists:\tfile exists\nChecking file patch state:\toriginal", run.Log);
                Assert.Contains("Processing SYSTEM \t\\themeui.dll\nChecking if file exists:\tfile exists\nChecking file patch state:\tunsupported", run.Log);
                Assert.Contains("Processing RESOURCE \tC:\\Windows\\Resources\\Themes\\Aero\\aero.msstyles\nChecking if file exists:\tfile exists\nChecking file patch state:\tpatched", run.Log);
                Assert.Contains("File sha1 hash code:\t2C-53-8C-BA-73-2A-A0-0F-7F-23-F6-5E-EE-BE-13-7E-BA-6B-A8-0F", run.Log);
                Assert.Contains("Extension .vgpat:\t\tfile exists and accessible", run.Log);
                Assert.True(run.InvalidFound);
                Assert.EndsWith("END OF DIAGNOSTIC\n", run.Log);
                // This machine is no supported Windows, so the System File Checker isn't offered.
                Assert.Equal(new[] { "Diagnosis complete" }, run.Boxes);
                // The clipboard copy uses CRLF line endings, so it is compared after turning them
                // back into LF.
                Assert.Equal(run.Log, run.Clipboard.Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void SecondDiagnoseStillReportsTheUsersCulture()
        {
            // The thread culture is saved here so it can be set back for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            using (new TestSystem())
            {
                // A first run happens so the second shows that diagnosing once doesn't change the
                // culture reported afterwards.
                TestSystem.Diagnose(false);
                Assert.Contains("Windows culture:\t\tGerman (Germany)", TestSystem.Diagnose(false).Log);
            }
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void AutoFixFreesAndDeletesLeftoverInUse()
        {
            using (new TestSystem())
            {
                string leftover = TestSystem.UxTheme + ".vgpat";
                File.WriteAllText(leftover, "leftover");
                // The handle stays open for both runs. Without auto-fix the file is only reported
                // as in use and kept; with it, the file is freed and deleted even though this
                // handle is still open.
                using (File.OpenRead(leftover))
                {
                    Assert.Contains("Extension .vgpat:\t\tfile exists and in use", TestSystem.Diagnose(false).Log);
                    Assert.True(File.Exists(leftover));

                    Assert.Contains("Extension .vgpat:\t\tfile exists and accessible (was in use)", TestSystem.Diagnose(true).Log);
                    Assert.False(File.Exists(leftover));
                }
            }
        }

        [Fact]
        public void MissingDefinitionsEndTheDiagnostic()
        {
            using (new TestSystem())
            {
                // Without the definitions file, the log ends right after the definitions line,
                // naming the exception type.
                File.Delete(TestSystem.DefinitionsPath);

                string log = TestSystem.Diagnose(false).Log;

                Assert.Contains("VistaGlazz definitions:\tcouldn't determine\t(System.IO.FileNotFoundException)\nEND OF DIAGNOSTIC", log);
            }
        }
    }
}
