/*
 * The entry point enables visual styles and hands startup to SingleInstanceManager, so a second
 * launch re-activates the open window.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using VistaGlazz.Business;
using VistaGlazz.Diagnostic.Business;

namespace VistaGlazz.Diagnostic
{
    public static class Program
    {
        /// <summary>
        /// This initializer runs before Main, and the static field keeps the mutex referenced.
        /// </summary>
        static Mutex _mutex = AssemblyMutex.CreateMutex();

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }
    }
}
