using System;

namespace VistaGlazz.Business
{
    /// <summary>
    /// A resource file, named relative to the Windows Resources folder.
    /// </summary>
    public class ResourceDefinitionHolder : DefinitionHolder
    {
        public ResourceDefinitionHolder(string fileName)
            : base(fileName)
        {
        }

        internal override string FullPath
        {
            get { return Environment.GetEnvironmentVariable("SystemRoot") + @"\Resources\" + FileName; }
        }
    }
}
