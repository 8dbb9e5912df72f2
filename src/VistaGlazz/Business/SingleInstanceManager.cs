/*
 * Limits the program to one running copy through the Visual Basic application framework; the first
 * launch starts a diagnostic executable or builds and runs the WPF app, and later launches
 * reactivate its window.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace VistaGlazz.Business {
    internal class SingleInstanceManager : WindowsFormsApplicationBase {
        private VistaGlazz.App _app;

        public SingleInstanceManager() {
            IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs) {
            bool startDiag = false;
            // Contains matches whole arguments exactly, so the switch must be its own argument.
            if (eventArgs.CommandLine.Contains("-diag") || eventArgs.CommandLine.Contains("/diag")) {
                try {
                    System.Diagnostics.Process.Start("VistaGlazzDiag.exe");
                    startDiag = true;
                } catch (Exception) {
                }
            }

            if (!startDiag) {
                _app = new VistaGlazz.App();
                _app.InitializeComponent();
                _app.Run();
            }
            // Returning false stops the framework from running its own Windows Forms message loop.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs) {
            base.OnStartupNextInstance(eventArgs);
            _app.Activate();
        }
    }
}
