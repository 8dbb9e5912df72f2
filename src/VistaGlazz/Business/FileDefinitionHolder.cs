using System;

namespace VistaGlazz.Business
{
    /// <summary>
    /// A system file, named relative to the system folder.
    /// </summary>
    public class FileDefinitionHolder : DefinitionHolder
    {
        public FileDefinitionHolder(string fileName)
            : base(fileName)
        {
        }

        internal override string FullPath
        {
            get { return Environment.SystemDirectory + @"\" + FileName; }
        }
    }
}
