/*
 * Caches capability feeds as JSON files in a cache/capabilities folder under local storage, one
 * file per host and provider pair. Reads return an empty feed when no file exists. Saves are
 * tracked by file name for the life of the instance, so each pair is written at most once and
 * later saves for it return without touching disk. The query overload gets the host and provider
 * from the composed request URI and then calls the string overload.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PCLStorage;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Sync.Extensions;

namespace MeldaRix.Client.Sync.Services
{
    public class CapabilityCacheService : ICapabilityCacheService
    {
        private readonly MeldaRix.Client.Services.ISettingsProvider settings;
        /// <summary>
        /// File names this instance has already saved; only the keys are used, and each value is
        /// true.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> capabilitiesWritten;

        public CapabilityCacheService(MeldaRix.Client.Services.ISettingsProvider settings)
        {
            this.settings = settings;
            this.capabilitiesWritten = new ConcurrentDictionary<string, bool>();
        }

        /// <summary>
        /// Reads any existing file for the pair, including one this instance never wrote, and
        /// otherwise returns a new feed holding an empty list.
        /// </summary>
        [Interceptor]
        public async Task<ODataFeed<Capability>> GetCachedCapabilitiesAsync(string host, string provider)
        {
            var cacheFolder = await this.GetCapabilitiesFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var fileName = this.GetCapabilityStorageFileName(host, provider);
            ODataFeed<Capability> capabilities = new ODataFeed<Capability> {Feed = new List<Capability>()};

            // Only a result of FileExists leads to a read; any other check result keeps the empty
            // feed.
            if (await cacheFolder.CheckExistsAsync(fileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext) == ExistenceCheckResult.FileExists)
            {
                var file = await cacheFolder.GetFileAsync(fileName).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                using (var stream = await file.OpenStreamForReadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                using (var fileReader = new StreamReader(stream))
                using (var reader = new JsonTextReader(fileReader))
                {
                    capabilities = this.GetSerializer().Deserialize<ODataFeed<Capability>>(reader);
                }
            }

            return capabilities;
        }

        /// <summary>
        /// The host and provider come from the composed URI, so the pair only matches a later read
        /// if the caller passes the same host and provider strings.
        /// </summary>
        [Interceptor]
        public async Task SaveCapabilitiesAsync(QueryBase query, ODataFeed<Capability> capabilities)
        {
            var uri = ApiRequest.FromQuery(query, null).GetComposedUri();
            await this.SaveCapabilitiesAsync(uri.Host, MeldaRixClient.GetProvider(uri), capabilities).
                ConfigureAwait(AppConfig.ContinueOnCapturedContext);
        }

        [Interceptor]
        public async Task SaveCapabilitiesAsync(string host, string provider, ODataFeed<Capability> capabilities)
        {
            var cacheFolder = await this.GetCapabilitiesFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var fileName = this.GetCapabilityStorageFileName(host, provider);
            // The check and the add run under one lock, so two concurrent saves for the same name
            // cannot both go on to write. The name is recorded before the file is written, so if
            // the write then fails, later saves for that name are still skipped.
            lock (this.capabilitiesWritten)
            {
                bool hasHost;
                if (this.capabilitiesWritten.TryGetValue(fileName, out hasHost))
                {
                    return;
                }

                this.capabilitiesWritten.TryAdd(fileName, true);
            }

            // ReplaceExisting overwrites any file already there, so the first save of each pair in
            // an instance always rewrites it.
            var file = await cacheFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            using (var stream = await file.OpenStreamForWriteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
            using (var fileWriter = new StreamWriter(stream))
            using (var writer = new JsonTextWriter(fileWriter))
            {
                this.GetSerializer().Serialize(writer, capabilities);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed.")]
        [Interceptor]
        protected async Task<IFolder> GetCapabilitiesFolderAsync()
        {
            // OpenIfExists lets each call reuse the cache and capabilities folders, creating them
            // only when they are missing.
            var localStorage = await this.settings.GetLocalStorageFolderAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var cacheFolder = await localStorage.CreateFolderAsync("cache", CreationCollisionOption.OpenIfExists).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            var capabilityFolder =
                await cacheFolder.CreateFolderAsync("capabilities", CreationCollisionOption.OpenIfExists)
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            return capabilityFolder;
        }

        protected string GetCapabilityStorageFileName(string host, string provider)
        {
            // The parts are joined with no separator: host "h1" and provider "p" give "h1p.json",
            // and so would host "h" with provider "1p".
            return host + provider + ".json";
        }

        protected JsonSerializer GetSerializer()
        {
            // Each call builds a new serializer, so reads and writes always use the same converter
            // setup.
            var settings = new JsonSerializer();
            settings.Converters.Add(new ODataConverter()); // Must be first otherwise the base type converters will win
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new SafeEnumConverter());
            // Null members are left out of the JSON that is written, and null values are skipped
            // when reading.
            settings.NullValueHandling = NullValueHandling.Ignore;
            return settings;
        }
    }
}
