using System.IO;
using Talnotix.Shared;
using Talnotix.Common.Watchers;
using System;

namespace Talnotix.Common.IO
{
    /// <summary>
    /// Provides an <see cref="IDisposable"/> wrapper around a file. On
    /// Dispose, this class will destroy the file, if it exists.
    /// </summary>
    public class AutoDeleteFile : IDisposable
    {
        private readonly string filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoDeleteFile"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file to provide disposal on.</param>
        public AutoDeleteFile(string fileName)
        {
            // The path is kept as given; a relative path resolves against the current directory at
            // disposal, not at construction.
            filePath = fileName;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the wrapped file, if it exists.
        /// </summary>
        /// <param name="disposing">If called from the Dispose() method this is true, 
        /// otherwise it is false.</param>
        /// <remarks>You should not invoke this method directly unless you are overriding
        /// it within a derived class.</remarks>
        protected virtual void Dispose(bool disposing)
        {
            // File.Exists returns false for a null or invalid path, so disposal then does nothing;
            // File.Delete can still throw if the file is in use.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
