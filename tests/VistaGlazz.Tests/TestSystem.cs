using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share the current folder and the definitions file beside VistaGlazz.exe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VistaGlazz.Tests
{
    /// <summary>
    /// A made-up Windows in a temporary current folder, where the code's Windows paths (such as
    /// "\uxtheme.dll") are plain file names, with a definitions file of the test's own.
    /// </summary>
    public sealed class TestSystem : IDisposable
    {
        public const string UxTheme = @"\uxtheme.dll";
        public const string Aero = @"C:\Windows\Resources\Themes\Aero\aero.msstyles";
        public const string ThemeUI = @"\themeui.dll";

        public const string Definitions = @"<Definitions>
  <File Name='uxtheme.dll'><Original>2C-53-8C-BA-73-2A-A0-0F-7F-23-F6-5E-EE-BE-13-7E-BA-6B-A8-0F</Original></File>
  <File Name='themeui.dll'><Original>2C-53-8C-BA-73-2A-A0-0F-7F-23-F6-5E-EE-BE-13-7E-BA-6B-A8-0F</Original></File>
  <Resource Name='Themes\Aero\aero.msstyles'><Patched>BB-D4-34-74-63-76-9B-E9-08-B9-5C-54-0A-B9-B3-3C-67-CD-15-41</Patched></Resource>
</Definitions>";

        public static readonly string DefinitionsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definitions.xml");

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _oldFolder = Environment.CurrentDirectory;
        private readonly string _shippedDefinitions = File.ReadAllText(DefinitionsPath);

        public TestSystem()
        {
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = _folder;
            Environment.SetEnvironmentVariable("SystemRoot", @"C:\Windows");
            File.WriteAllText(DefinitionsPath, Definitions);
            File.WriteAllText(UxTheme, "original uxtheme");
            File.WriteAllText(Aero, "patched aero");
            File.WriteAllText(ThemeUI, "unknown themeui");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldFolder;
            File.WriteAllText(DefinitionsPath, _shippedDefinitions);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Clicks "Diagnose my system" in the diagnostic window and closes each message box that
        /// it shows. Returns the log, the message boxes' captions and the clipboard's text.
        /// </summary>
        public static DiagnosticRun Diagnose(bool autoFix)
        {
            DiagnosticRun run = new DiagnosticRun();
            // Named in full: VistaGlazz.exe holds the older screen as DiagForm in the global namespace.
            using (VistaGlazz.Diagnostic.DiagForm form = new VistaGlazz.Diagnostic.DiagForm())
            using (Timer timer = new Timer { Interval = 100 })
            {
                ((CheckBox)Field(form, "chkAutoFix")).Checked = autoFix;
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (box == form)
                            continue;
                        run.Boxes.Add(box.Text);
                        box.Close();
                        if (box.Text == "Diagnosis complete")
                        {
                            run.Log = ((RichTextBox)Field(form, "txtLog")).Text;
                            run.Clipboard = Clipboard.GetText();
                            form.BeginInvoke(new MethodInvoker(form.Close));
                        }
                    }
                };
                form.Shown += delegate
                {
                    timer.Start();
                    ((Button)Field(form, "btnDiagnose")).PerformClick();
                };
                Application.Run(form);
                run.InvalidFound = (bool)Field(form, "_invalidFound");
            }
            return run;
        }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }

    public class DiagnosticRun
    {
        public string Log;
        public string Clipboard;
        public bool InvalidFound;
        public List<string> Boxes = new List<string>();
    }
}
