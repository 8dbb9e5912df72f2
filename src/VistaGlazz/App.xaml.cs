/*
 * Main hands startup to a single-instance manager, which creates and runs this WPF application and
 * calls Activate on later launches.
 */
using System;
using System.Windows;
using VistaGlazz.Business;
using System.Threading;


namespace VistaGlazz {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        [STAThread]
        public static void Main(string[] args) {
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }

        private static Mutex _mutex = AssemblyMutex.CreateMutex();

        internal void Activate() {
            // Throws if MainWindow is still null.
            this.MainWindow.Activate();
        }
    }
}
