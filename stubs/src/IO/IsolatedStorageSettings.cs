// Stand-in for the Windows Phone 7 host: the phone's application settings store.
// A dictionary; Save writes it to a file in the user's isolated store, and it is read back on first use.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// This stub implements only IEnumerable, with no Count, Keys or Values, and nothing is written
    /// until Save is called, unlike the phone's IsolatedStorageSettings, which implements
    /// IDictionary&lt;string, object&gt; and also saves when the application closes.
    /// </summary>
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private const string FileName = "__ApplicationSettings.xml";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    var settings = new IsolatedStorageSettings();
                    settings.Load();
                    System.Threading.Interlocked.CompareExchange(ref applicationSettings, settings, null);
                }
                return applicationSettings;
            }
        }

        private static IsolatedStorageFile Store
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        private void Load()
        {
            using (var store = Store)
            {
                if (!store.FileExists(FileName)) return;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (var entry in XDocument.Load(stream).Root.Elements("Entry"))
                    {
                        var type = Type.GetType((string)entry.Attribute("Type"));
                        if (type == null) continue;
                        var serializer = new DataContractSerializer(type);
                        using (var reader = entry.Elements().First().CreateReader())
                        {
                            values[(string)entry.Attribute("Key")] = serializer.ReadObject(reader);
                        }
                    }
                }
            }
        }

        public void Save()
        {
            var root = new XElement("Settings");
            lock (values)
            {
                foreach (var pair in values)
                {
                    if (pair.Value == null) continue;
                    var type = pair.Value.GetType();
                    var content = new XDocument();
                    using (var writer = content.CreateWriter())
                    {
                        new DataContractSerializer(type).WriteObject(writer, pair.Value);
                    }
                    root.Add(new XElement("Entry", new XAttribute("Key", pair.Key),
                        new XAttribute("Type", type.AssemblyQualifiedName), content.Root));
                }
                // Still under the lock, so saves from two threads never write the file at once.
                using (var store = Store)
                using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                {
                    root.Save(stream);
                }
            }
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            lock (values)
            {
                if (values.TryGetValue(key, out stored) && stored is T)
                {
                    value = (T)stored;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public object this[string key]
        {
            get { lock (values) return values[key]; }
            set { lock (values) values[key] = value; }
        }

        public void Add(string key, object value) { lock (values) values.Add(key, value); }
        public bool Remove(string key) { lock (values) return values.Remove(key); }
        public void Clear() { lock (values) values.Clear(); }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { lock (values) return new List<KeyValuePair<string, object>>(values).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
