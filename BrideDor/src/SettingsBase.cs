/*
 * Keeps a subclass's settings as JSON at a path the subclass supplies, and can reload them when
 * the file changes on disk. The constructor loads any existing file into Root. If reloading is
 * requested, it then starts a FileSystemWatcher whose events are debounced for 500 ms and handed
 * to TaskRunner, where Reload raises Reloading, loads the file and raises Reloaded. Save sets a
 * flag so that the change caused by its own write is skipped once.
 */
using System;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;

namespace BrideDor
{
    public abstract class SettingsBase : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Replace makes objects and collections read from the file overwrite the existing defaults
        /// rather than add to them. IgnoreAndPopulate leaves default-valued members out of the
        /// written JSON and fills missing members from their default values when loading.
        /// </summary>
        private static readonly JsonSerializerSettings
            _defaultSerializationSettings = new()
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
            };

        private readonly Debouncer _fileChangeDebouncer;

        private FileSystemWatcher _fileWatcher;

        private bool _ignoreNextFileChange;

        #endregion

        #region Properties

        protected abstract string GetSettingsPath();

        #endregion

        #region Constructors

        /// <summary>
        /// Load runs here, before the subclass constructor body, so overrides of GetSettingsPath
        /// and Root must not rely on fields that the subclass sets in its constructor.
        /// </summary>
        protected SettingsBase(bool reloadIfChanged)
        {
            ReloadIfChanged = reloadIfChanged;

            Load();

            if (ReloadIfChanged)
            {
                _fileChangeDebouncer = new();

                StartWatchingFile();
            }
        }

        #endregion

        #region Protected Members

        protected virtual JsonSerializerSettings SerializationSettings => _defaultSerializationSettings;

        protected virtual object Root => this;

        protected bool ReloadIfChanged { get; }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Reloading;
        public event EventHandler Reloaded;

        #endregion

        #region Public Methods

        protected virtual void Load()
        {
            var path = GetSettingsPath();

            if (File.Exists(path))
            {
                // PopulateObject writes into the existing Root object, so when the file is missing
                // every current value stays unchanged.
                JsonConvert.PopulateObject(File.ReadAllText(path), Root, SerializationSettings);
            }
        }

        public virtual void Save()
        {
            var path = GetSettingsPath();

            Directory.CreateDirectory(Path.GetDirectoryName(path));

            var json = JsonConvert.SerializeObject(Root, Formatting.Indented, SerializationSettings);

            // The flag is set before writing so the debounced handler ignores the change this
            // write raises. It is cleared again on failure so that a later outside edit still
            // triggers a reload.
            _ignoreNextFileChange = true;
            try
            {
                File.WriteAllText(path, json);
            }
            catch
            {
                _ignoreNextFileChange = false;

                throw;
            }
        }

        public void Dispose()
        {
            StopWatchingFile();

            // The debouncer is null when reloadIfChanged was false.
            _fileChangeDebouncer?.Dispose();
        }

        #endregion

        #region Private Methods

        private void StartWatchingFile()
        {
            try
            {
                var path = GetSettingsPath();
                var folder = Path.GetDirectoryName(path);
                var filename = Path.GetFileName(path);

                // The folder is created first so the watcher has a directory to watch. If anything
                // here fails, _fileWatcher stays null and reloading is silently off.
                Directory.CreateDirectory(folder);

                _fileWatcher = new(folder, filename)
                {
                    NotifyFilter = NotifyFilters.LastWrite,
                    EnableRaisingEvents = true,
                };

                _fileWatcher.Created += OnFileChanged;
                _fileWatcher.Changed += OnFileChanged;
            }
            catch
            {
                // ignored
            }
        }

        private void StopWatchingFile()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.Created -= OnFileChanged;
                _fileWatcher.Changed -= OnFileChanged;

                _fileWatcher.Dispose();
                _fileWatcher = null;
            }
        }

        private void Reload()
        {
            Reloading?.Invoke(this, EventArgs.Empty);

            Load();

            Reloaded?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Event Handlers

        [LogAndIgnoreException]
        private void OnFileChanged(object sender, FileSystemEventArgs e) => _fileChangeDebouncer.Debounce(500,
            _ => TaskRunner.Instance.BeginInvoke(() =>
            {
                // The first change that gets through the debounce clears the flag, whatever
                // actually caused that change.
                if (_ignoreNextFileChange)
                {
                    _ignoreNextFileChange = false;
                    return;
                }

                Reload();
            }, false), null);

        #endregion
    }
}
