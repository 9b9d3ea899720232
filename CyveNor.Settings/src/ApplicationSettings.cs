/*
 * Keeps application settings as key/value pairs in a per-instance memory cache backed by
 * IsolatedStorageSettings.ApplicationSettings, and separately caches whole objects as JSON files
 * in the isolated store. Reads check memory first, then persisted settings, copying any hit into
 * memory. Writes update both and save. A static lock guards the settings methods but not the file
 * methods, and failures are swallowed by returning false or default, or by clearing the key or all
 * settings.
 */
namespace CyveNor.Settings
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.IsolatedStorage;
	using System.Runtime.Serialization.Json;
	using System.Security;

	public abstract class ApplicationSettings
	{
		/// <summary>
		/// Static, so one lock serializes settings access across every instance, though each
		/// instance has its own cache.
		/// </summary>
		private static readonly object LockObject = new object();
		private readonly Dictionary<string, object> inMemorySettings = new Dictionary<string, object>();

		protected ApplicationSettings()
		{

		}

		private IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();

		protected bool CacheToDisk(object dataToCache, string fileName, IEnumerable<Type> knownTypes = null)
		{
			try
			{
				// A null object means remove the file, and that counts as success.
				if (dataToCache == null)
				{
					if (Store.FileExists(fileName))
					{
						Store.DeleteFile(fileName);
					}

					return true;
				}

				var serializer = new DataContractJsonSerializer(dataToCache.GetType(), knownTypes);
				using (IsolatedStorageFileStream isoStream = Store.OpenFile(fileName, FileMode.Create, FileAccess.Write))
				{
					serializer.WriteObject(isoStream, dataToCache);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void ClearAllSettings()
		{
			lock (LockObject)
			{
				inMemorySettings.Clear();
				try
				{
					IsolatedStorageSettings.ApplicationSettings.Clear();
					IsolatedStorageSettings.ApplicationSettings.Save();
				}
				catch
				{
				}
			}
		}

		protected void ClearInMemorySetting(string settingKey)
		{
			lock (LockObject)
			{
				if (inMemorySettings.ContainsKey(settingKey))
				{
					inMemorySettings.Remove(settingKey);
				}
			}
		}

		protected void ClearSetting(string settingKey)
		{
			lock (LockObject)
			{
				try
				{
					ClearInMemorySetting(settingKey);

					if (IsolatedStorageSettings.ApplicationSettings.Contains(settingKey))
					{
						IsolatedStorageSettings.ApplicationSettings.Remove(settingKey);
						IsolatedStorageSettings.ApplicationSettings.Save();
					}
				}
				catch
				{
					// The lock is reentrant, so this nested call does not deadlock, and any
					// storage error wipes every setting.
					ClearAllSettings();
				}
			}
		}

		protected T LoadFromDisk<T>(string fileName, IEnumerable<Type> knownTypes = null)
		{
			try
			{
				var serializer = new DataContractJsonSerializer(typeof(T), knownTypes);

				if (Store.FileExists(fileName))
				{
					using (IsolatedStorageFileStream isoStream = Store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
					{
						return (T) serializer.ReadObject(isoStream);
					}
				}
				
				// A missing file and a failed read both give default(T), so callers cannot tell
				// them apart.
				return default(T);
			}

			catch (Exception)
			{
				return default(T);
			}
		}

		protected T RetrieveSetting<T>(string settingKey)
		{
			lock (LockObject)
			{
				object value;

				try
				{
					if (inMemorySettings.TryGetValue(settingKey, out value))
					{
						return (T)value;
					}
				}
				catch
				{
					// A cached value of the wrong type is dropped, and the lookup falls through to
					// persisted storage.
					ClearInMemorySetting(settingKey);
				}

				try
				{
					if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(settingKey, out value))
					{
						inMemorySettings[settingKey] = value;

						try
						{
							return (T)value;
						}
						catch
						{
							// The value was cached above, so this clears it from memory and from
							// storage.
							ClearSetting(settingKey);
						}
					}
				}
				catch
				{
					ClearAllSettings();
				}

				return default(T);
			}
		}

		protected bool ValueExists(string settingKey)
		{
			lock (LockObject)
			{
				// Only persisted storage is checked, so a value whose save failed in WriteSetting
				// reports false.
				return IsolatedStorageSettings.ApplicationSettings.Contains(settingKey);
			}

		}

		protected void WriteSetting(string settingKey, object value)
		{
			lock (LockObject)
			{
				// Memory is set first, so the value stays readable this session even if saving
				// throws.
				inMemorySettings[settingKey] = value;

				try
				{
					IsolatedStorageSettings.ApplicationSettings[settingKey] = value;
					IsolatedStorageSettings.ApplicationSettings.Save();
				}
				catch
				{
				}
			}
		}
	}
}
