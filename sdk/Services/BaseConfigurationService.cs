/*
 * Abstract settings store for a type T kept as XML in the host's configs directory. Load tries
 * ConfigFileName, then BaseConfigFileName, then the subclass's defaults. Get keeps the loaded
 * value in LazyCache under ConfigFileName. Save writes ConfigFileName and removes that cache entry
 * so the next Get reads the file again.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Settings kept as XML in the host's configs directory: the config file, else the base file, else the defaults.
    /// </summary>
    public abstract class BaseConfigurationService<T>
        where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        public virtual T Load()
        {
            // The config file is tried before the base file, so a saved config wins over the
            // shipped base one.
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName })
            {
                var path = GetPath(fileName);

                if (!File.Exists(path))
                {
                    continue;
                }

                try
                {
                    using (var stream = File.OpenRead(path))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
                catch (Exception exception)
                {
                    // A file that fails to open or deserialize is logged and the next one is
                    // tried; if both fail, the defaults are returned instead of throwing.
                    _logger.Error(exception, "Не удалось прочитать настройки {Path}", path);
                }
            }

            return GetDefaultConfig();
        }

        public T Get()
        {
            // Load runs only when nothing is cached under ConfigFileName; otherwise the cached
            // object is returned as is.
            return _appCache.GetOrAdd(ConfigFileName, Load);
        }

        public void Save(T config)
        {
            var path = GetPath(ConfigFileName);
            // Creates the configs directory if it is missing, so File.Create below has a folder to
            // write into.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // File.Create overwrites any existing config file.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }

            // Eviction comes after the write, so the next Get loads what was just saved.
            _appCache.Remove(ConfigFileName);
        }

        private string GetPath(string fileName)
        {
            return Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);
        }
    }
}
