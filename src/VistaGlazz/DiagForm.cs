using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using VistaGlazz.Utilities;

public partial class DiagForm : Form {
    public DiagForm() {
        InitializeComponent();
    }

    private void btnDiagnose_Click(object sender, EventArgs e) {
        // Also removes the initial prompt text set by the designer.
        ClearLog();

        // Force the enUs locale, like this all number conversion
        // will be done using a dot (.) as decimal separator
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

        // Starting the diagnostic process
        LogLine("DIAGNOSTIC - " + DateTime.Now.ToLongDateString() + " at " + DateTime.Now.ToLongTimeString(), Color.SteelBlue);
        LogLine();
        // Disabled so a second run cannot overlap this one. DiagnoseResult enables it again.
        btnDiagnose.Enabled = false;
        AsyncExecution.BeginInvoke(Diagnose, DiagnoseResult);
    }

    /// <summary>
    /// This method must be executed asynchrone
    /// </summary>
    private void Diagnose() {
        LogLine("Global information", Color.Green);
        LogLine("Windows version:\t\t" + Environment.OSVersion);
        LogLine("Windows architecture:\t" + (CommonUtilities.IsSystem64Bit ? "64 bit" : "32 bit") + " mode");
        LogLine();

        // 1. Check file version.
        Function<String> programVersionFunc = delegate() {
            // If the executable is missing, this throws, and the line reads "couldn't determine
            // (System.IO.FileNotFoundException)".
            return FileVersionInfo.GetVersionInfo(Environment.GetEnvironmentVariable("ProgramFiles") + @"\TalmeVan\VistaGlazz\VistaGlazz.exe").FileVersion;
        };
        DiagnoseAction("VistaGlazz version:\t\t", programVersionFunc);
        VistaGlazz.Business.ModificationManager manager = null;

        // 2. Loading definitions.
        Function<String> loadDefinitionsFunc = delegate() {
            manager = new VistaGlazz.Business.ModificationManager();
            return "loaded propertly";
        };
        DiagnoseAction("VistaGlazz definitions:\t", loadDefinitionsFunc);
        // The constructor threw and DiagnoseAction caught it, so manager stayed null. Every later
        // step needs it, so the run ends here.
        if (manager == null) {
            return;
        }

        // 3. Loaded correctly. Checking if reboot is required.
        Function<String> rebootFunc = delegate() {
            // The "!" prefix shows a pending reboot in red.
            return (manager.RebootRequired()) ? "!required" : "not required";
        };
        DiagnoseAction("VistaGlazz reboot required:\t", rebootFunc);
        LogLine();

        // 4. Check if the files on the system match the files we have in the library.
        String fileName;
        foreach (VistaGlazz.Business.FileDefinitionHolder filedef in manager.FileDefinitions) {
            // fileName is declared outside the loop and captured by the delegates below. This
            // works only because every delegate runs within the same iteration.
            fileName = Environment.SystemDirectory + @"\" + filedef.FileName;
            LogLine("Processing SYSTEM \t" + fileName, Color.Green);

            Function<String> fileExistsFunc = delegate() {
                return File.Exists(fileName) ? "file exists" : "!file doesn't exist";
            };
            DiagnoseAction("Checking if file exists:\t", fileExistsFunc);

            Function<String> patchStateFunc = delegate() {
                // Only a state name that begins with "corrupt" turns red. If "corrupt" appears
                // later in the name, the inserted "!" stays in the text.
                return manager.GetState(filedef).ToString().ToLower().Replace("corrupt", "!corrupt");
            };
            DiagnoseAction("Checking file patch state:\t", patchStateFunc);
            LogLine();

            Function<String> fileVersionFunc = delegate() {
                return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
            };
            DiagnoseAction("File version of the file:\t", fileVersionFunc);

            Function<String> accessFunc = delegate() {
                return CommonUtilities.FileInUse(fileName) ? "file is in use" : "file is accessible";
            };
            DiagnoseAction("File access rights:\t\t", accessFunc);

            Function<String> hashFunc = delegate() {
                return manager.ComputeHash(filedef);
            };
            DiagnoseAction("File sha1 hash code:\t", hashFunc);
            LogLine();

            // Each delegate reads tempName when it is called, not when it is created.
            // DiagnoseAction runs it at once, so each check must run before tempName is
            // reassigned.
            string tempName = fileName + ".vgorg";
            Function<String> vgorgFunc = delegate() {
                // A leftover .vgorg is not flagged, unlike .vgpat, .vgtmp and .vgtmp2 below, which
                // are prefixed with "!" so they show in red.
                return (!File.Exists(tempName)) ? "doesn't exist" : "file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgorg:\t\t", vgorgFunc);

            tempName = fileName + ".vgpat";
            Function<String> vgpatFunc = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgpat:\t\t", vgpatFunc);

            tempName = fileName + ".vgtmp";
            Function<String> vgtmpFunc = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgtmp:\t\t", vgtmpFunc);

            tempName = fileName + ".vgtmp2";
            Function<String> vgtmp2Func = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgtmp2:\t\t", vgtmp2Func);
            LogLine();
        }

        // 5. Check if the files on the system match the files we have in the library.
        foreach (VistaGlazz.Business.ResourceDefinitionHolder resdef in manager.ResourceDefinitions) {
            // Resource files are looked up under %SystemRoot%\Resources, not under
            // Environment.SystemDirectory.
            fileName = Environment.GetEnvironmentVariable("SystemRoot") + @"\Resources\" + resdef.FileName;
            LogLine("Processing RESOURCE \t" + fileName, Color.Green);

            Function<String> fileExistsFunc = delegate() {
                return File.Exists(fileName) ? "file exists" : "!file doesn't exist";
            };
            DiagnoseAction("Checking if file exists:\t", fileExistsFunc);

            Function<String> patchStateFunc = delegate() {
                return manager.GetState(resdef).ToString().ToLower().Replace("corrupt", "!corrupt");
            };
            DiagnoseAction("Checking file patch state:\t", patchStateFunc);
            LogLine();

            Function<String> fileVersionFunc = delegate() {
                return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
            };
            DiagnoseAction("File version of the file:\t", fileVersionFunc);

            Function<String> accessFunc = delegate() {
                return CommonUtilities.FileInUse(fileName) ? "file is in use" : "file is accessible";
            };
            DiagnoseAction("File access rights:\t\t", accessFunc);

            Function<String> hashFunc = delegate() {
                return manager.ComputeHash(resdef);
            };
            DiagnoseAction("File sha1 hash code:\t", hashFunc);
            LogLine();

            string tempName = fileName + ".vgorg";
            Function<String> vgorgFunc = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgorg:\t\t", vgorgFunc);

            tempName = fileName + ".vgpat";
            Function<String> vgpatFunc = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgpat:\t\t", vgpatFunc);

            tempName = fileName + ".vgtmp";
            Function<String> vgtmpFunc = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgtmp:\t\t", vgtmpFunc);

            tempName = fileName + ".vgtmp2";
            Function<String> vgtmp2Func = delegate() {
                return (!File.Exists(tempName)) ? "doesn't exist" : "!file exists and " + (CommonUtilities.FileInUse(tempName) ? "in use" : "accessible");
            };
            DiagnoseAction("Extension .vgtmp2:\t\t", vgtmp2Func);
            LogLine();
        }
    }

    // This method is invoked when the asycnhrone diagnosis has finished
    private void DiagnoseResult(AsyncExecutionState result) {
        AsyncExecution.EndInvoke(result);
        // The log, button and clipboard belong to the UI thread, so all of this is marshalled
        // there. Copy puts the whole log, selected just before, on the clipboard.
        Invoke(new Method(delegate() {
            LogLine("END OF DIAGNOSTIC", Color.SteelBlue);
            btnDiagnose.Enabled = true;
            txtLog.SelectAll();
            txtLog.Copy();
            txtLog.DeselectAll();
            txtLog.SelectionStart = 0;
            MessageBox.Show("The diagnosis of your system and styles has been completed.\nYour clipboard contains a copy of the log, for your convenience.", "Diagnosis complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }));
    }

    #region diagnose action related

    /// <summary>
    /// This performs a diagnose action.
    /// It writes down the introduction of the diagnosis, and on failure a default message.
    /// </summary>
    /// <param name="textIntro">The introduction string</param>
    /// <param name="action">The diagnose action</param>
    private void DiagnoseAction(string textIntro, Function<String> action) {
        // Uses "couldn't determine" as the failure text.
        DiagnoseAction(textIntro, "couldn't determine", action);
    }

    /// <summary>
    /// This performs a diagnose action.
    /// It writes down the introduction of the diagnosis, and on failure a custom message.
    /// </summary>
    /// <param name="textIntro">The introduction string</param>
    /// <param name="action">The diagnose action</param>
    /// <param name="textNotGood">The bad message</param>
    private void DiagnoseAction(string textIntro, string textNotGood, Function<String> action) {
        Log(textIntro);
        try {
            // The intro has already been written without a newline, so the result or the failure
            // text finishes that same line.
            LogLine(action());
        }
        catch (Exception ex) {
            // Only the exception type is logged, not its message.
            LogLine(textNotGood + "\t(" + ex.GetType() + ")", Color.Firebrick);
        }
    }

    #endregion

    #region richtextbox logging

    /// <summary>
    /// Clears the log window
    /// </summary>
    private void ClearLog() {
        txtLog.Clear();
    }

    /// <summary>
    /// Writes down an empty line.
    /// </summary>
    private void LogLine() {
        LogLine(String.Empty);
    }

    /// <summary>
    /// Writes down a std string with a new line
    /// </summary>
    /// <param name="text">The text</param>
    private void LogLine(String text) {
        // A null text concatenates to just the newline. A missing FileVersion therefore logs an
        // empty value instead of throwing.
        Log(text + Environment.NewLine);
    }

    /// <summary>
    /// Writes down a colored test with a new line
    /// </summary>
    /// <param name="text"></param>    
    private void LogLine(String text, Color color) {
        Log(text + Environment.NewLine, color);
    }

    /// <summary>
    /// Writes down a std string
    /// </summary>
    /// <param name="text">The text</param>
    private void Log(String text) {
        Log(text, Color.Black);
    }

    /// <summary>
    /// Writes down a colored string.
    /// This method is thread save. (An invocation will be done if required.)
    /// </summary>
    /// <param name="text">The text</param>    
    private void Log(String text, Color color) {
        // Diagnose runs off the UI thread. Invoke blocks until the UI thread has appended the
        // text, so log entries keep the order they were written in.
        if (InvokeRequired) {
            Invoke(new Method<String, Color>(Log), new object[] { text, color });
        }
        else {
            // A leading "!" marks a result as a problem: it is stripped and the text turns
            // Firebrick. This only happens for default Black text, so a "!" in a line logged with
            // an explicit color stays visible.
            if (text.StartsWith("!") && color == Color.Black) {
                text = text.Substring(1);
                color = Color.Firebrick;
            }
            txtLog.SelectionColor = color;
            txtLog.AppendText(text);
        }
    }

    #endregion
}
