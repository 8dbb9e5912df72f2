using System.Collections.Generic;

namespace VistaGlazz.Business
{
    /// <summary>
    /// A file listed in the definitions file, with the SHA1 hashes of its known original and
    /// patched forms.
    /// </summary>
    public abstract class DefinitionHolder
    {
        #region Fields

        private string _fileName;
        private List<string> _hashesOriginal = new List<string>();
        private List<string> _hashesPatched = new List<string>();

        #endregion

        #region Constructors

        protected DefinitionHolder(string fileName)
        {
            _fileName = fileName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the file name, relative to the folder that FullPath adds.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        #endregion

        #region Internal Properties

        internal abstract string FullPath { get; }

        internal List<string> HashesOriginal
        {
            get { return _hashesOriginal; }
        }

        internal List<string> HashesPatched
        {
            get { return _hashesPatched; }
        }

        #endregion
    }
}
