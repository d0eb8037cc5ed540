// Stand-in for the Squirrel update manager: the update feed it stands for serves no packages, so a
// check always finds the running version as the newest one and nothing is downloaded or applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(Version version, long filesize)
        {
            Version = version;
            Filesize = filesize;
        }

        /// <summary>
        /// This is a System.Version, whereas Squirrel's ReleaseEntry carries a NuGet
        /// SemanticVersion.
        /// </summary>
        public Version Version { get; }

        public long Filesize { get; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply.OrderBy(r => r.Version).ToList();
        }

        public ReleaseEntry CurrentlyInstalledVersion { get; }

        public List<ReleaseEntry> ReleasesToApply { get; }

        public ReleaseEntry FutureReleaseEntry => ReleasesToApply.LastOrDefault() ?? CurrentlyInstalledVersion;
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _updateUrlOrPath;
        private bool _disposed;

        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory = null)
        {
            _updateUrlOrPath = urlOrPath;
            RootAppDirectory = rootDirectory
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
        }

        public string RootAppDirectory { get; }

        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            ThrowIfDisposed();
            // The installed version comes from the entry assembly, or from the calling assembly
            // when there is no entry assembly. Squirrel instead reads it from the local release
            // list under RootAppDirectory.
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
            progress?.Invoke(100);
            // The feed lists no release, so nothing is newer than the running version.
            return Task.FromResult(new UpdateInfo(new ReleaseEntry(version, 0), Enumerable.Empty<ReleaseEntry>()));
        }

        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null, bool ignoreDeltaUpdates = false)
        {
            var info = await CheckForUpdate(ignoreDeltaUpdates).ConfigureAwait(false);
            if (info.ReleasesToApply.Count == 0)
            {
                progress?.Invoke(100);
                return null;
            }

            await DownloadReleases(info.ReleasesToApply, progress).ConfigureAwait(false);
            await ApplyReleases(info, progress).ConfigureAwait(false);
            return info.FutureReleaseEntry;
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            ThrowIfDisposed();
            if (releasesToDownload.Any())
                throw new InvalidOperationException($"The update feed '{_updateUrlOrPath}' serves no release packages.");
            progress?.Invoke(100);
            return Task.CompletedTask;
        }

        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            ThrowIfDisposed();
            if (updateInfo.ReleasesToApply.Count > 0)
                throw new InvalidOperationException("No downloaded release to apply.");
            progress?.Invoke(100);
            return Task.FromResult(Path.Combine(RootAppDirectory, "app-" + updateInfo.CurrentlyInstalledVersion.Version));
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(UpdateManager));
        }
    }
}
