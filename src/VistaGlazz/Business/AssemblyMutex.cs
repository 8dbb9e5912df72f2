using System.Reflection;
using System.Threading;

namespace VistaGlazz.Business
{
    /// <summary>
    /// Marks the running program with a mutex named after its entry assembly, so that a setup
    /// program can tell that it runs.
    /// </summary>
    public static class AssemblyMutex
    {
        /// <summary>
        /// The caller must keep the returned mutex referenced for the life of the process.
        /// </summary>
        public static Mutex CreateMutex()
        {
            return new Mutex(false, Assembly.GetEntryAssembly().GetName().Name);
        }
    }
}
