using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using VistaGlazz.Utilities;

namespace VistaGlazz.Business
{
    /// <summary>
    /// Holds the files and resources that VistaGlazz patches, as listed in the definitions file.
    /// </summary>
    public class ModificationManager
    {
        #region Fields

        /// <summary>
        /// The definitions file, in the program's folder, beside VistaGlazz.exe.
        /// </summary>
        private static readonly string DefinitionsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definitions.xml");

        private List<FileDefinitionHolder> _fileDefinitions = new List<FileDefinitionHolder>();
        private List<ResourceDefinitionHolder> _resourceDefinitions = new List<ResourceDefinitionHolder>();

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the definitions file; throws when it is missing or unreadable.
        /// </summary>
        public ModificationManager()
        {
            XElement definitions = XDocument.Load(DefinitionsPath).Root;
            foreach (XElement element in definitions.Elements("File"))
                _fileDefinitions.Add(Load(new FileDefinitionHolder((string)element.Attribute("Name")), element));
            foreach (XElement element in definitions.Elements("Resource"))
                _resourceDefinitions.Add(Load(new ResourceDefinitionHolder((string)element.Attribute("Name")), element));
        }

        #endregion

        #region Public Properties

        public List<FileDefinitionHolder> FileDefinitions
        {
            get { return _fileDefinitions; }
        }

        public List<ResourceDefinitionHolder> ResourceDefinitions
        {
            get { return _resourceDefinitions; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the SHA1 hash of the definition's file.
        /// </summary>
        public string ComputeHash(DefinitionHolder definition)
        {
            return CommonUtilities.ComputeSha1Hash(File.ReadAllBytes(definition.FullPath));
        }

        /// <summary>
        /// Gets the state of the definition's file. A file matching neither known form, or that
        /// can't be read, is Corrupt.
        /// </summary>
        public PatchState GetState(DefinitionHolder definition)
        {
            string hash;
            try
            {
                hash = ComputeHash(definition);
            }
            catch
            {
                return PatchState.Corrupt;
            }
            if (definition.HashesOriginal.Contains(hash))
                return PatchState.Original;
            if (definition.HashesPatched.Contains(hash))
                return PatchState.Patched;
            return PatchState.Corrupt;
        }

        /// <summary>
        /// Gets a value that indicates whether Windows has a file rename pending, to be done at the
        /// next reboot, for one of the definitions' files.
        /// </summary>
        public bool RebootRequired()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                string[] renames = key == null ? null : key.GetValue("PendingFileRenameOperations") as string[];
                if (renames == null)
                    return false;
                // Entries read like "\??\C:\Windows\system32\uxtheme.dll", sometimes with a
                // leading "!", so the file's path is matched at their end.
                List<DefinitionHolder> definitions = new List<DefinitionHolder>(_fileDefinitions);
                definitions.AddRange(_resourceDefinitions);
                foreach (string rename in renames)
                    foreach (DefinitionHolder definition in definitions)
                        if (rename.EndsWith(definition.FullPath, StringComparison.OrdinalIgnoreCase))
                            return true;
                return false;
            }
        }

        #endregion

        #region Private Methods

        private static T Load<T>(T definition, XElement element) where T : DefinitionHolder
        {
            foreach (XElement hash in element.Elements("Original"))
                definition.HashesOriginal.Add(hash.Value.Trim().ToUpperInvariant());
            foreach (XElement hash in element.Elements("Patched"))
                definition.HashesPatched.Add(hash.Value.Trim().ToUpperInvariant());
            return definition;
        }

        #endregion
    }
}
