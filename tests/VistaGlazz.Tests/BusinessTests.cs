using System.IO;
using Microsoft.Win32;
using VistaGlazz.Business;
using VistaGlazz.Utilities;
using Xunit;

namespace VistaGlazz.Tests
{
    public class BusinessTests
    {
        [Fact]
        public void FileInUseOnlyWhenHeldOpen()
        {
            using (new TestSystem())
            {
                // A missing file counts as not in use, and so does an existing one until a handle
                // is held open on it.
                Assert.False(CommonUtilities.FileInUse("missing.dll"));
                Assert.False(CommonUtilities.FileInUse(TestSystem.UxTheme));
                using (File.OpenRead(TestSystem.UxTheme))
                    Assert.True(CommonUtilities.FileInUse(TestSystem.UxTheme));
            }
        }

        [Fact]
        public void RebootRequiredWhenADefinitionsFileRenameIsPending()
        {
            using (new TestSystem())
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                ModificationManager manager = new ModificationManager();
                try
                {
                    // Renaming a file outside the definitions must not ask for a reboot.
                    key.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\Temp\other.dll", "" }, RegistryValueKind.MultiString);
                    Assert.False(manager.RebootRequired());

                    // A pending rename onto aero.msstyles, a file the definitions cover, must
                    // require one.
                    key.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\Temp\new.msstyles", @"!\??\" + TestSystem.Aero }, RegistryValueKind.MultiString);
                    Assert.True(manager.RebootRequired());
                }
                finally
                {
                    // The value is removed even on failure so later tests see no pending renames;
                    // false skips the error when it is already gone.
                    key.DeleteValue("PendingFileRenameOperations", false);
                }
            }
        }
    }
}
