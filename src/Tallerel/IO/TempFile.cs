using System;
using System.IO;

namespace Tallerel.IO
{
    /// <summary>
    /// Marks a file as temporary: disposing deletes it.
    /// </summary>
    public class TempFile : IDisposable
    {
        private readonly string _fileName;

        public TempFile(string fileName)
        {
            _fileName = fileName;
        }

        public void Dispose()
        {
            if (File.Exists(_fileName))
            {
                File.Delete(_fileName);
            }
        }
    }
}
