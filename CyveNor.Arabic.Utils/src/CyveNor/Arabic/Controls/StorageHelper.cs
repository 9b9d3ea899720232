/*
 * Thin wrapper over the application's IsolatedStorageSettings for storing, reading and saving
 * values by key.
 */
using System;
using System.IO.IsolatedStorage;

namespace CyveNor.Arabic.Controls
{
    public class StorageHelper
    {
        public StorageHelper()
        {
            try
            {
                _isolatedstore = IsolatedStorageSettings.ApplicationSettings;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A new key is added first; the key's value is then set through the indexer.
        /// </summary>
        public void AddOrUpdateValue(string Key, object value)
        {
            if (!_isolatedstore.Contains(Key))
            {
                _isolatedstore.Add(Key, value);
            }

            _isolatedstore[Key] = value;
        }

        /// <summary>
        /// Returns default(T) when the key is missing, the stored value isn't a T, or the lookup
        /// fails in any other way.
        /// </summary>
        public T GetValue<T>(string Key)
        {
            try
            {
                return (T)_isolatedstore[Key];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Writes the current settings to isolated storage.
        /// </summary>
        public void Save()
        {
            _isolatedstore.Save();
        }
        IsolatedStorageSettings _isolatedstore;
    }
}
