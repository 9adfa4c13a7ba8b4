/*
 * Keeps a key-to-object dictionary of settings in a file under the local application data folder.
 * The dictionary is serialized with BinaryFormatter and, for instances built with encryption,
 * passed through a crypto stream keyed by the current user. Every constructor loads the file at
 * once, so SubFolderPath must be set before the first instance is created, and the folder path is
 * then cached for the process. Changes stay in memory until Save rewrites the whole file.
 * Synchronized methods and the indexer's lock(this) use the same monitor, so they exclude each
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using ActivationException = CommonServiceLocator.ActivationException;
using GalaSoft.MvvmLight.Ioc;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Extensions;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Windows.WPF.Services
{
	public class SettingsProvider : ISettingsProvider
	{
		private const string DefaultSettingsFile = "settings.cfg";
		
		public static string CompanyDirectory = "MeldaRix";
		/// <summary>
		/// Set only by the two-argument constructor; the other constructors leave it false, so of
		/// the shared instances only FaxSettings encrypts.
		/// </summary>
		private readonly bool usesEncryption;
		/// <summary>
		/// True only while ResetSettings runs its Save, so the emptied file is written without
		/// encryption.
		/// </summary>
		private bool isResetting;
		private Dictionary<string, object> settings;
		private static string localStorageRootDirectoryPath;

		public static string[] CommandLineArgs { get; set; }

		public static bool IsFirstInstance { get; set; }

		/// <summary>
		/// Your application name. This is typically the application name.
		/// </summary>
		public static string SubFolderPath { get; set; }

		private readonly string settingsFile = DefaultSettingsFile;

		private static SettingsProvider uiSettings;
		private static SettingsProvider faxSettings;

		[PreferredConstructor]
		public SettingsProvider()
		{
			Load();
		}

		public SettingsProvider(string settingsFile) : this(settingsFile, false)
		{
		}

		public SettingsProvider(string settingsFile, bool useEncryption)
		{
			this.usesEncryption = useEncryption;
			this.settingsFile = settingsFile;
			Load();
		}

		/// <summary>
		/// Returns false with default(T) for a missing key; a stored value of another type makes
		/// the cast throw instead of returning false.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool TryGetValue<T>(string key, out T value)
		{
			object outValue;
			if (settings.TryGetValue(key, out outValue))
			{
				value = (T)outValue;
				return true;
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// Throws if the key already exists, unlike the indexer setter, which overwrites.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Add<T>(string key, T value)
		{
			settings.Add(key, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Remove(string key)
		{
			return settings.Remove(key);
		}

		/// <summary>
		/// Replaces the whole file with the current dictionary. A missing service is logged and
		/// serialization or encryption errors are dropped; other exceptions, such as IO errors,
		/// reach the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Save()
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				using (FileStream settingsFile = GetSettingsFile(readOnly: false))
				using (Stream encrpytedOrDirectStream = !isResetting && usesEncryption ? TryWrapStream(settingsFile) : settingsFile)
					formatter.Serialize(encrpytedOrDirectStream, settings);
			}
			catch (ActivationException ex)
			{
				var logger = ServiceLocator.Current.GetInstance<ILogger>();
				logger.Error(ex, "Unable to find service when saving settings.");
			}
			catch (Exception ex) when (ex is SerializationException || ex is CryptographicException)
			{
				// Intentionally swallowing serialization exceptions because we don't want these to interupt app execution
			}
		}

		/// <summary>
		/// Picks the direction from the stream. Save opens the file ReadWrite and so gets an
		/// encrypting stream, while Load opens it read-only and gets a decrypting one. Key and salt
		/// come from the current user, so data saved under one user cannot be decrypted under
		/// another.
		/// </summary>
		private Stream TryWrapStream(Stream sourceStream)
		{
			var appService = ServiceLocator.Current.GetInstance<IAppService>();
			var currentUser = ((ICoreAppService)appService).CurrentUser;
            var cryptoStreamService = ServiceLocator.Current.GetInstance<ICryptoStreamService>();
			var salt = currentUser.GetEncryptionSalt();
			var key = currentUser.GetEncryptionKey();
			return sourceStream.CanWrite ? cryptoStreamService.CreateWritableEncryptionStream(sourceStream, key, salt) : cryptoStreamService.CreateReadableEncryptionStream(sourceStream, key, salt);
		}

		public IEnumerable<string> Keys => settings.Keys;

		public object this[string key]
		{
			get
			{
				lock (this)
				{
					return settings[key];
				}
			}
			set
			{
				lock (this)
				{
					settings[key] = value;
				}
			}
		}

		/// <summary>
		/// Builds LocalApplicationData\CompanyDirectory\SubFolderPath, for example
		/// ...\MeldaRix\&lt;SubFolderPath&gt;, and creates the folder when it is missing.
		/// </summary>
		public static DirectoryInfo GetSettingsDirectory()
		{
			if (string.IsNullOrEmpty(SubFolderPath))
				throw new InvalidOperationException(string.Format("You must set {0} before using settings. This is typically the app name.", nameof(SubFolderPath)));

			DirectoryInfo result = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyDirectory, SubFolderPath));

			if (result.Exists)
				return result;
			result.Create();
			return result;
		}

		/// <summary>
		/// A zero-length file gives an empty dictionary, and that is what OpenOrCreate leaves when
		/// no file existed. A missing service, unreadable data or a failed decryption also gives an
		/// empty dictionary.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void Load()
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
                using (FileStream settingsFile = GetSettingsFile(readOnly: true))
				{
                    if (settingsFile.Length == 0)
                        this.settings = new Dictionary<string, object>();
                    else
                    {
                        using (Stream decryptedOrDirectStream = usesEncryption ? TryWrapStream(settingsFile) : settingsFile)
                            this.settings = (Dictionary<string, object>)formatter.Deserialize(decryptedOrDirectStream);
                    }
				}
			}
			catch (ActivationException ex)
			{
				var logger = ServiceLocator.Current.GetInstance<ILogger>();
				logger.Error(ex, "Unable to find service when loading settings.");
				this.settings = new Dictionary<string, object>();
				return;
			}
			catch (Exception ex) when (ex is SerializationException || ex is CryptographicException)
			{
				// Intentionally swallowing serialization exceptions because we don't want these to interupt app execution
				this.settings = new Dictionary<string, object>();
			}
		}

		private FileStream GetSettingsFile(bool readOnly)
		{
			var fileInfo = new FileInfo(Path.Combine(LocalStorageRootDirectoryPath, settingsFile));
			// Reading opens or creates the file without truncating it; writing uses Create, which
			// empties an existing file before serialization starts.
			FileMode openMode = readOnly ? FileMode.OpenOrCreate : FileMode.Create;
			FileAccess accessMode = readOnly ? FileAccess.Read : FileAccess.ReadWrite;
			return fileInfo.Open(openMode , accessMode);
		}
		
		/// <summary>
		/// A missing key reads as false, because TryGetValue leaves the default value.
		/// </summary>
		bool ISettingsProvider.PauseTransfers
		{
			get
			{
				bool pauseTransfers;
				this.TryGetValue("PauseTransfers", out pauseTransfers);
                return pauseTransfers;
			}

			set
			{
				this["PauseTransfers"] = value;
			}
		}

		public static string LocalStorageRootDirectoryPath
		{
			get
			{
				// Computed once, on first access, and kept for the process; later changes to
				// SubFolderPath or CompanyDirectory do not move it.
				return localStorageRootDirectoryPath ?? (localStorageRootDirectoryPath = GetSettingsDirectory().FullName);
			}
		}

		string ISettingsProvider.LocalStorageRootDirectoryPath => LocalStorageRootDirectoryPath;

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void ResetSettings()
		{
			// Replacing the dictionary and then saving it empties the file on disk as well.
			settings = new Dictionary<string, object>();
			isResetting = true;
			Save();
			isResetting = false;
		}

		/// <summary>
		/// Each is created on first access and then reused; the fax instance encrypts, so loading
		/// it needs the current user from the service locator.
		/// </summary>
		public static SettingsProvider UISettings => uiSettings ?? (uiSettings = new SettingsProvider("ui_settings.cfg"));

		public static SettingsProvider FaxSettings => faxSettings ?? (faxSettings = new SettingsProvider("fax_settings.cfg", useEncryption: true));
	}
}
