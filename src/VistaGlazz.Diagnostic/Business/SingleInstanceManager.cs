/*
 * Lets only one copy of the diagnostic run. The first launch runs DiagForm's message loop inside
 * OnStartup and returns false when that loop ends. Later launches re-activate the existing form.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;

namespace VistaGlazz.Diagnostic.Business
{
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private DiagForm _app;

        public SingleInstanceManager()
        {
            IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs e)
        {
            _app = new DiagForm();
            Application.Run(_app);

            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            _app.Activate();
        }
    }
}
