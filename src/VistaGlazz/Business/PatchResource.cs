using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using VistaGlazz.Utilities;

namespace VistaGlazz.Business
{
    /// <summary>
    /// Represents a file that can be patched by the program.
    /// </summary>
    public class PatchResource
    {
        #region Nested Types

        private class PatchResourceEntry
        {
            #region Fields

            private string _hashOriginal;
            private string _hashPatched;
            private ushort _language;
            private string _name;
            private List<PatchByte> _patchBytes;
            private string _type;

            #endregion

            #region Constructors

            private PatchResourceEntry(string hashOriginal, string hashPatched, string name, string type, ushort language)
            {
                _hashOriginal = hashOriginal;
                _hashPatched = hashPatched;
                _name = name;
                _type = type;
                _language = language;
                _patchBytes = new List<PatchByte>();
            }

            #endregion

            #region Public Methods

            public void ApplyPatch(ResourceLibrary library)
            {
                // The resource is read fully into memory and the library closed before it is
                // reopened for writing.
                library.OpenRead();
                byte[] resource = library.ReadResource(_name, _type);
                library.Close(false);
                foreach (PatchByte patchByte in _patchBytes)
                {
                    patchByte.ApplyPatch(resource);
                }
                library.OpenWrite();
                library.WriteResource(_name, _type, _language, resource);
                library.Close(true);
            }

            public static PatchResourceEntry GetPatchResourceEntry(PatchResourceEntryType entryType)
            {
                switch (entryType)
                {
                    case PatchResourceEntryType.AeroGlazzFullScreen:
                        return GetAeroGlazzFullScreen();
                    default:
                        // Any other entry type yields null.
                        return null;
                }
            }

            public PatchState GetState(ResourceLibrary library)
            {
                // Expects the library to be open already; the State getter opens it once for all
                // entries. A hash that matches neither known value counts as Corrupt.
                byte[] resource = library.ReadResource(_name, _type);
                string hash = CommonUtilities.ComputeSha1Hash(resource);
                if (hash == _hashOriginal)
                    return PatchState.Original;
                if (hash == _hashPatched)
                    return PatchState.Patched;
                return PatchState.Corrupt;
            }

            /// <summary>
            /// Undoes only the listed bytes, so any other changes in the resource are left as they
            /// are.
            /// </summary>
            public void RevertToOriginal(ResourceLibrary library)
            {
                library.OpenRead();
                byte[] resource = library.ReadResource(_name, _type);
                library.Close(false);
                foreach (PatchByte patchByte in _patchBytes)
                {
                    patchByte.RevertToOriginal(resource);
                }
                library.OpenWrite();
                library.WriteResource(_name, _type, _language, resource);
                library.Close(true);
            }

            #endregion

            #region Private Methods

            private static PatchResourceEntry GetAeroGlazzFullScreen()
            {
                PatchResourceEntry patch = new PatchResourceEntry(
                    "C4-1B-96-B9-88-32-AF-D8-80-2F-3B-9F-EE-1B-75-2D-70-42-2F-CF",
                    "F9-63-8A-4D-40-02-AC-B9-35-87-0F-46-40-62-9A-B9-1A-92-CF-A4",
                    "NORMAL",
                    "VARIANT",
                    1033);
                // Turn off full screen check
                patch._patchBytes.Add(new PatchByte(146499, 0xFF, 0x00));
                return patch;
            }

            #endregion
        }

        private enum PatchResourceEntryType
        {
            AeroGlazzFullScreen
        }

        #endregion

        #region Fields

        private List<PatchResourceEntry> _entries;
        private static PatchResource _aeroGlazz;

        private string _pathBackupOriginal;
        private string _pathBackupPatch;
        private string _pathOriginal;
        private string _pathTemp;
        private PatchState? _state;

        #endregion

        #region Static Properties

        /// <summary>
        /// Gets the full screen patch for the AERO theme.
        /// </summary>
        public static PatchResource AeroGlazzFullScreen
        {
            get
            {
                if (_aeroGlazz == null)
                    _aeroGlazz = GetMSStyleAero();
                return _aeroGlazz;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value that indicates whether the patch file exists.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(_pathOriginal); }
        }

        /// <summary>
        /// Gets the state of the patch.
        /// </summary>
        public PatchState State
        {
            get
            {
                if (_state == null)
                {
                    // Starts as Patched and only moves downward: any Original entry lowers the
                    // result to Original, and the first Corrupt entry ends the check at once. With
                    // no entries the result stays Patched. The result is cached until ResetState
                    // clears it.
                    _state = PatchState.Patched;
                    try
                    {
                        using (ResourceLibrary library = new ResourceLibrary(_pathOriginal))
                        {
                            library.OpenRead();
                            foreach (PatchResourceEntry entry in _entries)
                            {
                                switch (entry.GetState(library))
                                {
                                    case PatchState.Corrupt:
                                        _state = PatchState.Corrupt;
                                        return PatchState.Corrupt;
                                    case PatchState.Original:
                                        _state = PatchState.Original;
                                        break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        _state = PatchState.Corrupt;
                        return PatchState.Corrupt;
                    }
                }
                return _state.Value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the VistaGlazz.Business.PatchResource class.
        /// </summary>
        /// <remarks>Uses SystemRoot\Resources as a parent folder.</remarks>
        public PatchResource(string path)
            : this(path, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VistaGlazz.Business.PatchResource class.
        /// </summary>
        /// <remarks>Uses regular path if parameter fullPath = true.</remarks>
        public PatchResource(string path, bool fullPath)
        {
            _entries = new List<PatchResourceEntry>();
            // The relative path is appended as is, so it must begin with a backslash:
            // "\Themes\Aero\aero.msstyles" becomes
            // "%SystemRoot%\Resources\Themes\Aero\aero.msstyles".
            _pathOriginal = fullPath ? path : Environment.GetEnvironmentVariable("SystemRoot") + @"\Resources" + path;
            // Helper files sit beside the target, such as "aero.msstyles.vgorg",
            // "aero.msstyles.vgpat" and "aero.msstyles.vgtmp".
            _pathBackupOriginal = _pathOriginal + ".vgorg";
            _pathBackupPatch = _pathOriginal + ".vgpat";
            _pathTemp = _pathOriginal + ".vgtmp";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <returns>Returns a value that indicates whether the patch was applied.</returns>
        public bool ApplyPatch()
        {
            // Restart the theme service if its to blame...
            if (CommonUtilities.FileInUse(_pathBackupOriginal) || CommonUtilities.FileInUse(_pathTemp))
                CommonUtilities.RestartThemeService();
            // Clean up any left over files
            if (File.Exists(_pathBackupOriginal))
                File.Delete(_pathBackupOriginal);
            // File.Copy and File.Move throw if the destination exists, so leftovers from an
            // earlier run are removed first.
            if (File.Exists(_pathTemp))
                File.Delete(_pathTemp);
            // Start patching...
            CommonUtilities.ObtainFullFileAccess(_pathOriginal);
            // The patch is written to a copy so the live file is only swapped out after every
            // entry has succeeded.
            File.Copy(_pathOriginal, _pathTemp);
            using (ResourceLibrary library = new ResourceLibrary(_pathTemp))
            {
                foreach (PatchResourceEntry entry in _entries)
                {
                    entry.ApplyPatch(library);
                }
            }
            // The unpatched file becomes the .vgorg backup before the patched copy takes its
            // place. This backup is what RevertToOriginal(true) restores.
            File.Move(_pathOriginal, _pathBackupOriginal);
            File.Move(_pathTemp, _pathOriginal);
            // Restart service so the changes take effect
            CommonUtilities.RestartThemeService();
            // Re-reads the hashes at once so State reflects the file now in place.
            ResetState(true);
            return true;
        }

        /// <summary>
        /// Gets a value that indicates whether the original backup exists
        /// </summary>
        public bool HasOriginalBackup()
        {
            return File.Exists(_pathBackupOriginal);
        }

        /// <summary>
        /// Resets the current state to force re-evaluation next time State is called.
        /// </summary>
        public void ResetState(bool reloadAfterReset)
        {
            _state = null;
            if (reloadAfterReset)
                _ = State;
        }

        /// <summary>
        /// Removes the patch.
        /// </summary>
        /// <param name="useBackupFile">Indicates whether to just use the original backup which was saved when the patch was applied.</param>
        /// <returns>Returns a value that indicates whether the patch was removed.</returns>
        public bool RevertToOriginal(bool useBackupFile)
        {
            // Use the original package...
            if (useBackupFile)
            {
                if (!HasOriginalBackup())
                    return false;
                // Restart the theme service if its to blame...
                if (CommonUtilities.FileInUse(_pathBackupOriginal) || CommonUtilities.FileInUse(_pathTemp))
                    CommonUtilities.RestartThemeService();
                // Clean up any left over files
                if (File.Exists(_pathTemp))
                    File.Delete(_pathTemp);
                // Start un-patching...
                CommonUtilities.ObtainFullFileAccess(_pathOriginal);
                // The current file is moved aside, not deleted, until the service has restarted on
                // the restored one.
                File.Move(_pathOriginal, _pathTemp);
                File.Move(_pathBackupOriginal, _pathOriginal);
                CommonUtilities.RestartThemeService();
                // The displaced file is deleted only after the restart.
                File.Delete(_pathTemp);
                ResetState(true);
                return true;
            }
            else
            {
                // Forces a fresh hash check, because the file may have changed since State was
                // last read.
                ResetState(false);
                // If we're not patched there's no need to revert...
                if (State != PatchState.Patched)
                    return false;
                // Restart the theme service if its to blame...
                if (CommonUtilities.FileInUse(_pathBackupPatch) || CommonUtilities.FileInUse(_pathTemp))
                    CommonUtilities.RestartThemeService();
                // Clean up any left over files
                if (File.Exists(_pathBackupPatch))
                    File.Delete(_pathBackupPatch);
                if (File.Exists(_pathTemp))
                    File.Delete(_pathTemp);
                // Start un-patching...
                CommonUtilities.ObtainFullFileAccess(_pathOriginal);
                // Works on a copy here too, so the live file changes only by the swap below.
                File.Copy(_pathOriginal, _pathTemp);
                using (ResourceLibrary library = new ResourceLibrary(_pathTemp))
                {
                    foreach (PatchResourceEntry entry in _entries)
                    {
                        entry.RevertToOriginal(library);
                    }
                }
                // The patched file is kept as .vgpat until the service has restarted, then
                // removed. The .vgorg backup is not touched on this path.
                File.Move(_pathOriginal, _pathBackupPatch);
                File.Move(_pathTemp, _pathOriginal);
                CommonUtilities.RestartThemeService();
                File.Delete(_pathBackupPatch);
                ResetState(true);
                return true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the AERO theme patch.
        /// </summary>
        private static PatchResource GetMSStyleAero()
        {
            PatchResource style = new PatchResource(@"\Themes\Aero\aero.msstyles");
            // Each listed entry must be non-null, because every entry is used without a null
            // check.
            style._entries.Add(PatchResourceEntry.GetPatchResourceEntry(PatchResourceEntryType.AeroGlazzFullScreen));
            return style;
        }

        #endregion
    }
}
