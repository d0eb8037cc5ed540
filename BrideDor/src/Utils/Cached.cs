/*
 * Caches one value from an async factory, and can also keep a JSON copy in a file so a later run
 * can start from it. The first GetValueAsync call runs GetValueImpl once through a Lazy, and every
 * caller shares that task. GetValueImpl first tries the file. If the file gives nothing, it calls
 * the factory until it gets a value and then saves it. If the file does give a value, that value
 * is returned at once and one background Refresh fetches a newer one. Refresh stores the new
 * value, swaps in a new Lazy, rewrites the file and raises Refreshed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BrideDor.Utils
{
    public class Cached<T> where T : class
    {
        private readonly Func<Task<T>> _valueFactory;
        private readonly string _directoryPath;
        private readonly string _filePath;
        private readonly bool _useFileCache;
        private readonly SemaphoreSlim _fileSemaphore;
        /// <summary>
        /// Replaced by Refresh after it stores a new value, so later callers get a task that
        /// already holds the refreshed value.
        /// </summary>
        private Lazy<Task<T>> _getValueTask;
        private T _value;
        private CancellationTokenSource _refreshCts;
        /// <summary>
        /// Starts true, so only the first value read from the file triggers a background refresh; a
        /// successful factory call in GetValueImpl clears it.
        /// </summary>
        private bool _needsRefresh = true;

        public event EventHandler Refreshed;

        /// <summary>
        /// A null or empty fileName turns off the file cache; otherwise the file goes in a Cache
        /// folder under the user's local application data directory.
        /// </summary>
        public Cached(Func<Task<T>> valueFactory, string fileName = null)
        {
            _valueFactory = valueFactory ?? throw new ArgumentNullException(nameof(valueFactory));

            if (!string.IsNullOrEmpty(fileName))
            {
                _directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ProWritingAid",
                    "Cache");
                _filePath = Path.Combine(_directoryPath, fileName);
                _useFileCache = true;
            }

            _fileSemaphore = new SemaphoreSlim(1, 1);
            _getValueTask = new Lazy<Task<T>>(GetValueImpl);
        }

        public Task<T> GetValueAsync() => _getValueTask.Value;

        /// <summary>
        /// Lets callers write await cached instead of await cached.GetValueAsync().
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        // ReSharper disable once UnusedMember.Global - allows awaiting it
        public TaskAwaiter<T> GetAwaiter() => GetValueAsync().GetAwaiter();

        private async Task<T> GetValueImpl()
        {
            if (_value == null)
            {
                if (_useFileCache)
                {
                    try
                    {
                        _value = await LoadFromFile(_filePath).ConfigureAwait(false);
                    }
                    catch
                    {
                        // Ignore any file IO errors
                    }
                }

                if (_value == null)
                {
                    // The factory is about to supply a fresh value, so any background refresh
                    // still running is told to drop its result.
                    _refreshCts?.Cancel();
                    // Retries until the factory returns a non-null value, waiting one second after
                    // each exception or null. There is no retry limit, so the task stays pending
                    // for as long as the factory keeps failing.
                    do
                    {
                        try
                        {
                            _value = await _valueFactory().ConfigureAwait(false);
                            _needsRefresh = false;
                        }
                        catch
                        {
                            // Ignore any errors
                        }

                        if (_value == null)
                        {
                            await Task.Delay(1000).ConfigureAwait(false);
                        }
                    } while (_value == null);

                    if (_useFileCache)
                    {
                        try
                        {
                            await SaveToFile(_filePath).ConfigureAwait(false);
                        }
                        catch
                        {
                            // Ignore any file IO errors
                        }
                    }
                }
                else
                {
                    // A value read from the file may be out of date. It is returned straight away,
                    // and a single refresh runs in the background without being awaited.
                    if (_needsRefresh)
                    {
                        _needsRefresh = false;
                        _refreshCts = new CancellationTokenSource();
#pragma warning disable 4014
                        // Not awaited on purpose; Refresh catches its own exceptions.
                        Refresh(_refreshCts.Token);
#pragma warning restore 4014
                    }
                }
            }

            return _value;
        }

        private async Task Refresh(CancellationToken cancellationToken)
        {
            try
            {
                var value = await _valueFactory().ConfigureAwait(false);

                // The fetch was cancelled meanwhile, so the value already in place is kept.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _value = value;
                // The next GetValueAsync runs GetValueImpl again, which sees the non-null _value
                // and returns it immediately.
                _getValueTask = new Lazy<Task<T>>(GetValueImpl);

                if (_useFileCache)
                {
                    await SaveToFile(_filePath, cancellationToken).ConfigureAwait(false);
                }

                // Raised only after the value has been stored and the file save has finished; a
                // failed save skips it.
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // Ignored;
            }
            finally
            {
                _refreshCts = null;
            }
        }

        private async Task<T> LoadFromFile(string path, CancellationToken cancellationToken = default)
        {
            // Serializes reads and writes of the cache file within this instance.
            await _fileSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return JsonConvert.DeserializeObject<T>(await FileEx.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false));
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }

        private async Task SaveToFile(string path, CancellationToken cancellationToken = default)
        {
            await _fileSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Serializes whatever _value holds at this moment, which may be newer than when
                // the save was requested.
                var json = JsonConvert.SerializeObject(_value, Formatting.Indented);
                Directory.CreateDirectory(_directoryPath);
                await FileEx.WriteAllTextAsync(path, json, cancellationToken);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }
    }
}
