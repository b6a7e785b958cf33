using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Tallerel.Collections
{
    /// <summary>
    /// A string dictionary kept in a file between runs: the file is read when the dictionary is
    /// created and rewritten on every change. The constructor throws when the file exists but
    /// does not hold a dictionary.
    /// </summary>
    public class PersistentDictionary : DictionaryBase<string, string>
    {
        private readonly string _fileName;
        private readonly Dictionary<string, string> _entries;

        public PersistentDictionary(string fileName)
        {
            _fileName = fileName;
            _entries = new Dictionary<string, string>();
            if (File.Exists(fileName))
            {
                var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(fileName));
                if (entries == null)
                {
                    throw new InvalidDataException("The file does not hold a dictionary: " + fileName);
                }
                _entries = entries;
            }
        }

        /// <summary>
        /// Deletes the file of a dictionary, for instance a corrupt one; true when no file is left.
        /// </summary>
        public static bool Clear(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public override string this[string key]
        {
            get
            {
                lock (_entries)
                {
                    return _entries[key];
                }
            }
            set
            {
                lock (_entries)
                {
                    _entries[key] = value;
                    Save();
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (_entries)
                {
                    return _entries.Count;
                }
            }
        }

        public override void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
                Save();
            }
        }

        public override bool Remove(string key)
        {
            lock (_entries)
            {
                if (!_entries.Remove(key))
                {
                    return false;
                }
                Save();
                return true;
            }
        }

        public override bool TryGetValue(string key, out string value)
        {
            lock (_entries)
            {
                return _entries.TryGetValue(key, out value);
            }
        }

        public override IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            lock (_entries)
            {
                // A copy, so the dictionary may change while the caller enumerates.
                return new List<KeyValuePair<string, string>>(_entries).GetEnumerator();
            }
        }

        private void Save()
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(_fileName));
            Directory.CreateDirectory(folder);
            File.WriteAllText(_fileName, JsonConvert.SerializeObject(_entries));
        }
    }
}
