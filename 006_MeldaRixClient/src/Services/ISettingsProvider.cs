/*
 * A key-value settings store. It has an untyped indexer, typed TryGetValue and Add methods, and an
 * explicit Save, plus a flag to pause transfers and the root path for local storage.
 */
namespace MeldaRix.Client.Services
{
    using System.Collections;
    using System.Collections.Generic;

    using MeldaRix.Client.Core;

    public interface ISettingsProvider
    {
        object this[string key] { get; set; }

        IEnumerable<string> Keys { get; }

        bool TryGetValue<T>(string key, out T value);

        void Add<T>(string key, T value);

        bool Remove(string key);

        void Save();

        bool PauseTransfers { get; set; }

        string LocalStorageRootDirectoryPath { get; }
    }
}
