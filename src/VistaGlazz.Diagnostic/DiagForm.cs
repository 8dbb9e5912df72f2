/*
 * Runs a one-click VistaGlazz system check on a BackgroundWorker and writes a coloured report into
 * a read-only rich text box. The button handler clears the log, records the user's cultures and
 * starts Diagnose with the auto-fix checkbox value. Diagnose logs OS details, then walks every
 * file and resource definition, reporting existence, patch state, version, access, hash and
 * leftover .vgorg/.vgpat/.vgtmp/.vgtmp2 files. Each probe goes through DiagnoseAction, so one
 * failure is logged and the run goes on, and Log marshals every write to the UI thread.
 * DiagnoseComplete offers sfc /scannow when a corrupt file was seen, re-enables the controls and
 * copies the log to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;

using VistaGlazz.Utilities;
using VistaGlazz.Business;

namespace VistaGlazz.Diagnostic
{
    public partial class DiagForm : Form
    {
        #region Private data members
        /// <summary>
        /// Set by the worker thread when any definition reports PatchState.Corrupt, and read by
        /// DiagnoseComplete on the UI thread after the worker has finished.
        /// </summary>
        volatile bool _invalidFound;

        // We're gonna change the culture to en-US to ensure that decimal-separator and that stuff works great.
        volatile CultureInfo _culture;
        /// <summary>
        /// Display culture captured at click time; Diagnose adds its name to the culture line when
        /// it differs from _culture.
        /// </summary>
        volatile CultureInfo _cultureUI;
        #endregion

        public DiagForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cultures are captured before CurrentCulture is overwritten, because Diagnose reads
        /// _culture for its "Windows culture" line. The log is cleared and the header written
        /// before the worker starts, so the worker's output always follows the header.
        /// </summary>
        private void btnDiagnose_Click(object sender, EventArgs e)
        {
            ClearLog();

            _culture = Thread.CurrentThread.CurrentCulture;
            _cultureUI = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            // The "zzz" custom format prints the UTC offset, such as "+02:00", after the local
            // date and time.
            LogLine("DIAGNOSTIC - " + DateTime.Now.ToLongDateString() + " at " + DateTime.Now.ToLongTimeString() + " (" + DateTime.Now.ToString("zzz") + ")", Color.SteelBlue);
            LogLine();

            // These stay disabled until DiagnoseComplete turns them back on, so a second run can't
            // start while the worker is still logging.
            btnDiagnose.Enabled = false;
            chkAutoFix.Enabled = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Diagnose);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DiagnoseComplete);
            // The checkbox value is passed as the worker argument, so Diagnose never has to read
            // the control from the worker thread.
            worker.RunWorkerAsync(chkAutoFix.Checked);
            // The worker has taken en-US along; the UI thread gets the user's culture back, so the
            // next run reports it again.
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        /// <summary>
        /// Runs on the worker thread. Every Log call is a blocking Invoke, so the lines appear in
        /// exactly the order they are written here.
        /// </summary>
        void Diagnose(object sender, DoWorkEventArgs args)
        {
            bool autoFix = (bool)args.Argument;
            // Reset before any early return, so a failed run doesn't offer the last run's repair.
            _invalidFound = false;

            #region " Global information "

            LogLine("Global information", Color.Green);

            OSVersion osVersion = CommonUtilities.DetermineOS();
            Log("Windows detected:\t\t");
            // The "!" prefix makes Log show the unsupported result in red.
            if (osVersion == OSVersion.Unsupported)
                LogLine("!unsupported version");
            else
                LogLine("Microsoft " + CommonUtilities.GetEnumDescription(osVersion) + " mode");

            int edition = CommonUtilities.GetOSEdition();
            OperatingSystem os = Environment.OSVersion;

            // An edition of -1 is left out of the version string. For example, version
            // 6.0.6001.18000, edition 6, service pack "Service Pack 1" on a 64-bit system gives
            // "6.0.6001.18000.6 Service Pack 1 (x64)".
            LogLine("Windows version:\t\t" + os.Version
                + (edition == -1 ? "" : "." + edition)
                + (os.ServicePack.Length > 0 ? " " + os.ServicePack : "")
                + " (" + (CommonUtilities.IsSystem64Bit ? "x64" : "x86") + ")");

            Log("Windows culture:\t\t" + _culture.EnglishName);
            if (_culture != _cultureUI)
                Log(" and for display " + _cultureUI.EnglishName);
            LogLine();

            LogLine(); // Spacer

            #endregion

            #region " VistaGlazz (self) information "

            // This only builds the expected path next to the diagnostic's own assembly; it does
            // not check that the file exists.
            DiagnoseAction("VistaGlazz location:\t\t", delegate
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\VistaGlazz.exe";
            });

            DiagnoseAction("VistaGlazz version:\t\t", delegate
            {
                return CommonUtilities.GetProgramVersion().ToString();
            });

            ModificationManager manager = null;
            // manager is assigned inside the delegate. If the constructor throws, DiagnoseAction
            // logs "couldn't determine" and manager stays null.
            DiagnoseAction("VistaGlazz definitions:\t", delegate
            {
                manager = new ModificationManager();
                return "loaded properly";
            });
            // Returning here still completes the worker, so DiagnoseComplete runs with
            // _invalidFound false and offers no repair.
            if (manager == null) return; // Skip the rest if the definition file can't be loaded.

            DiagnoseAction("VistaGlazz reboot required:\t", delegate
            {
                return manager.RebootRequired() ? "!required" : "not required";
            });

            LogLine(); // Spacer

            #endregion

            #region " Definition information "

            // Check all the files.
            string fileName, tempName;
            // The patch-state delegate writes this value, and the later Corrupt check and .vgorg
            // probe read it. The initial value is needed because assignments inside delegates
            // don't count as definite assignment for those later reads.
            PatchState fileState = default(PatchState);

            // fileName and tempName are captured by the delegates. That works because each one is
            // reassigned just before its DiagnoseAction, and the delegate runs at once.
            foreach (FileDefinitionHolder filedef in manager.FileDefinitions)
            {
                fileName = Environment.SystemDirectory + "\\" + filedef.FileName;

                LogLine("Processing SYSTEM \t" + fileName, Color.Green);

                DiagnoseAction("Checking if file exists:\t", delegate
                {
                    return File.Exists(fileName) ? "file exists" : "!file doesn't exist";
                });

                DiagnoseAction("Checking file patch state:\t", delegate
                {
                    // ToLower comes before Replace so that "Corrupt" matches. The "!" prefix makes
                    // Log print the result in red.
                    return (fileState = manager.GetState(filedef)).ToString().ToLower().Replace("corrupt", "!unsupported");
                });
                // Only Corrupt, which is logged as "unsupported", triggers the SFC offer; every
                // other state leaves the flag as it is.
                if (fileState == PatchState.Corrupt) _invalidFound = true;

                LogLine(); // Spacer

                DiagnoseAction("File version of the file:\t", delegate
                {
                    return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
                });

                // The system file itself is checked with tryDelete false, while the .vgpat, .vgtmp
                // and .vgtmp2 leftovers pass true.
                DiagnoseAction("File access rights:\t\t", delegate
                {
                    return IsFileInUse(fileName, autoFix, false);
                });

                DiagnoseAction("File sha1 hash code:\t", delegate
                {
                    return manager.ComputeHash(filedef);
                });

                LogLine(); // Spacer

                tempName = fileName + ".vgorg";
                DiagnoseAction("Extension .vgorg:\t\t", delegate
                {
                    // An existing .vgorg file is not shown in red, unlike the other three
                    // extensions. It is passed tryDelete true only when the file is currently
                    // Patched.
                    return File.Exists(tempName) ? "file exists and " + IsFileInUse(tempName, autoFix, fileState == PatchState.Patched) : "doesn't exist";
                });

                tempName = fileName + ".vgpat";
                DiagnoseAction("Extension .vgpat:\t\t", delegate
                {
                    // The "!" prefix shows a leftover .vgpat file in red, together with its access
                    // result.
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                tempName = fileName + ".vgtmp";
                DiagnoseAction("Extension .vgtmp:\t\t", delegate
                {
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                tempName = fileName + ".vgtmp2";
                DiagnoseAction("Extension .vgtmp2:\t\t", delegate
                {
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                LogLine(); // Spacer
            }

            // Follows the same probe sequence as the system-file loop, but uses resource
            // definitions and their own GetState and ComputeHash overloads.
            foreach (ResourceDefinitionHolder resdef in manager.ResourceDefinitions)
            {
                // Resource files are looked up under %SystemRoot%\Resources, not under
                // Environment.SystemDirectory.
                fileName = Environment.GetEnvironmentVariable("SystemRoot") + "\\Resources\\" + resdef.FileName;

                LogLine("Processing RESOURCE \t" + fileName, Color.Green);

                DiagnoseAction("Checking if file exists:\t", delegate
                {
                    return File.Exists(fileName) ? "file exists" : "!file doesn't exist";
                });

                DiagnoseAction("Checking file patch state:\t", delegate
                {
                    return (fileState = manager.GetState(resdef)).ToString().ToLower().Replace("corrupt", "!unsupported");
                });

                LogLine(); // Spacer

                if (fileState == PatchState.Corrupt) _invalidFound = true;

                DiagnoseAction("File version of the file:\t", delegate
                {
                    return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
                });

                DiagnoseAction("File access rights:\t\t", delegate
                {
                    return IsFileInUse(fileName, autoFix, false);
                });

                DiagnoseAction("File sha1 hash code:\t", delegate
                {
                    return manager.ComputeHash(resdef);
                });

                LogLine(); // Spacer

                tempName = fileName + ".vgorg";
                DiagnoseAction("Extension .vgorg:\t\t", delegate
                {
                    return File.Exists(tempName) ? "file exists and " + IsFileInUse(tempName, autoFix, fileState == PatchState.Patched) : "doesn't exist";
                });

                tempName = fileName + ".vgpat";
                DiagnoseAction("Extension .vgpat:\t\t", delegate
                {
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                tempName = fileName + ".vgtmp";
                DiagnoseAction("Extension .vgtmp:\t\t", delegate
                {
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                tempName = fileName + ".vgtmp2";
                DiagnoseAction("Extension .vgtmp2:\t\t", delegate
                {
                    return File.Exists(tempName) ? "!file exists and " + IsFileInUse(tempName, autoFix, true) : "doesn't exist";
                });

                LogLine(); // Spacer
            }

            #endregion
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, including after an early return. The SFC
        /// question is asked only when a corrupt file was found and the OS is supported.
        /// </summary>
        void DiagnoseComplete(object sender, RunWorkerCompletedEventArgs args)
        {
            bool sfcAnswer = false;

            if (_invalidFound)
            {
                OSVersion osVersion = CommonUtilities.DetermineOS();

                if (osVersion != OSVersion.Unsupported)
                    sfcAnswer = MessageBox.Show("The diagnostic has determined that some of your system files are different from the ones expected by VistaGlazz.\n\nDo you want to run the Windows Resource Checker to check the integrity of your system files (patched files will revert to their originals)?",
                        "Unsupported files found", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
            }

            if (sfcAnswer)
            {
                // Run SFC if the user confirmed.
                this.Cursor = Cursors.WaitCursor;
                LogLine("Windows Resource Checker has started.");
                // With UseShellExecute, Process.Start can return null, hence the check.
                // WaitForExit blocks the UI thread until sfc closes, which is why the wait cursor
                // is shown.
                using (Process uxthemeCheck = Process.Start(new ProcessStartInfo()
                    {
                        FileName = "sfc",
                        Arguments = "/scannow",
                        UseShellExecute = true,
                        WindowStyle = ProcessWindowStyle.Normal
                    }))
                {
                    if (uxthemeCheck != null)
                    {
                        uxthemeCheck.WaitForExit();
                        LogLine("Windows Resource Checker has finished (exitcode: " + uxthemeCheck.ExitCode + ")");
                        LogLine();
                    }
                }
                this.Cursor = Cursors.Default;
            }

            LogLine("END OF DIAGNOSTIC", Color.SteelBlue);

            btnDiagnose.Enabled = true;
            chkAutoFix.Enabled = true;

            // Copy the whole log to the clipboard and select all the text in the box.
            // Not SelectAll: under Mono it selects nothing when the text ends with a line break.
            txtLog.Select(0, txtLog.TextLength);
            // Copy takes only the selection, so the whole text must be selected first.
            txtLog.Copy();
            txtLog.DeselectAll();

            txtLog.SelectionStart = 0; // Scroll to the top.

            // The reboot note is added whenever sfc ran or auto-fix was checked, whether or not
            // anything was actually repaired.
            MessageBox.Show("The diagnosis of your system and styles has been completed.\nYour clipboard contains a copy of the log, for your convenience."
                + (sfcAnswer || chkAutoFix.Checked ? "\n\nSome of the repair actions might require a system restart, please reboot before starting VistaGlazz again." : ""),
                "Diagnosis complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #region Private utility methods

        /// <summary>
        /// Uses "couldn't determine" as the failure text.
        /// </summary>
        private void DiagnoseAction(string textIntro, Func<string> action)
        {
            DiagnoseAction(textIntro, "couldn't determine", action);
        }

        /// <summary>
        /// The intro and the result are written on the same line. Any exception is caught and
        /// printed as the failure text, a tab and the exception type in Firebrick, such as
        /// "couldn't determine\t(System.IO.FileNotFoundException)", so one failing probe never
        /// stops the run.
        /// </summary>
        private void DiagnoseAction(string textIntro, string textNotGood, Func<string> action)
        {
            Log(textIntro);

            try
            {
                LogLine(action());
            }
            catch (Exception ex)
            {
                LogLine(textNotGood + "\t(" + ex.GetType() + ")", Color.Firebrick);
            }
        }

        /// <summary>
        /// Returns one of three strings, and FixAndCleanFile is called only when the file is in use
        /// and breakFree is true. For example, a locked file that is freed by the fix gives
        /// "accessible (was in use)", while one still locked gives "in use".
        /// </summary>
        private static string IsFileInUse(string file, bool breakFree, bool tryDelete)
        {
            string result = "accessible";

            if (CommonUtilities.FileInUse(file))
            {
                result = "in use";
                if (breakFree)
                {
                    CommonUtilities.FixAndCleanFile(file, tryDelete);
                    if (!CommonUtilities.FileInUse(file))
                        result = "accessible (was in use)";
                }
            }

            return result;
        }

        private void ClearLog()
        {
            txtLog.Clear();
        }

        private void LogLine()
        {
            LogLine(string.Empty);
        }

        private void LogLine(string text)
        {
            Log(text + Environment.NewLine);
        }

        private void LogLine(string text, Color color)
        {
            Log(text + Environment.NewLine, color);
        }

        private void Log(string text)
        {
            Log(text, Color.Black);
        }

        /// <summary>
        /// Invoke blocks the worker until the UI thread has appended the text. The "!" red-marking
        /// convention applies only to black text, so LogLine calls with an explicit colour print a
        /// leading "!" literally.
        /// </summary>
        private void Log(string text, Color color)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, Color>(Log), new object[] { text, color });
                return;
            }

            // For example, "!file exists and accessible" plus a newline is appended as "file
            // exists and accessible" in Firebrick.
            if (text.StartsWith("!") && color == Color.Black)
            {
                text = text.Substring(1);
                color = Color.Firebrick;
            }

            // SelectionColor is set before AppendText, so the appended text takes this colour.
            txtLog.SelectionColor = color;
            txtLog.AppendText(text);
        }

        #endregion
    }
}
