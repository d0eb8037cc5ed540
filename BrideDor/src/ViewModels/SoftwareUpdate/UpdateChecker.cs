/*
 * Runs at most one background update of the add-in at a time through one shared instance.
 * UpdateApp returns early in development or when auto update is off. Otherwise, on the foreground,
 * it starts an UpdateOperation, runs its Squirrel update on the thread pool and resumes on the UI
 * context. A returned release sets PendingRestart; cancellation and DNS failures are swallowed and
 * other errors logged. A non-null operation field blocks new runs, and Dispose cancels it.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Squirrel;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;
using PRITENOUtils;
using PRITENOUtils.Settings;
using log4net.Core;

namespace BrideDor.ViewModels.SoftwareUpdate {
    public class UpdateChecker : ObservableObject, IDisposable {
        public static UpdateChecker Current { get; } = new UpdateChecker();



        private UpdateOperation _currentOperation;
        private bool _pendingRestart = false;
        private bool _isDisposed = false;

        /// <summary>
        /// Evaluated once, on the first read of SupportsAutoUpdate; later reads reuse the cached
        /// result.
        /// </summary>
        private readonly Lazy<bool> _isLmInstallation = new Lazy<bool>(IsLmInstallation);

        private UpdateChecker() { }

        public bool SupportsAutoUpdate => PritenoSettings.Instance.AllowAutoUpdate && !_isLmInstallation.Value;

        public bool PendingRestart {
            get { return _pendingRestart; }
            private set {
                if (_pendingRestart == value) return;
                _pendingRestart = value;
                RaisePropertyChanged();
            }
        }

        public bool IsDisposed {
            get { return _isDisposed; }
            private set {
                if (_isDisposed == value) return;
                _isDisposed = value;
                RaisePropertyChanged();
            }
        }

        public async Task UpdateApp() {
            if (CommonUtils.IsDevelopment || !SupportsAutoUpdate) return;

            await ThreadSwitcher.ResumeForeground();

            // Checked after the switch to the foreground, so this guard and the assignment below
            // run on that context; a second call while an update runs returns at once.
            if (this.IsDisposed || _currentOperation != null) return;

            _currentOperation = new UpdateOperation();

            try {
                var release =
                    await Task.Run(_currentOperation.Run)
                        .WithUIContext();

                // A null release leaves PendingRestart unchanged, so only an installed release
                // asks for a restart.
                if (release != null) {
                    PendingRestart = true;
                    AppInsights.TrackEvent($"Updated to {release.Version}");
                }
            } catch (OperationCanceledException) {
            } catch (System.Net.WebException webEx) when (webEx.Status == System.Net.WebExceptionStatus.NameResolutionFailure) {
                //ignore DNS failures during upgrade due to waking up from standby/hibernation
            } catch (Exception error) {
                GlobalExceptionHandler.LogError(error);
            } finally {
                // Runs after success and after every caught error, clearing the field so a later
                // UpdateApp call can start a new operation.
                _currentOperation.Dispose();
                _currentOperation = null;
            }
        }

        private class UpdateOperation : IDisposable {
            private readonly UpdateManager _mgr;
            private readonly System.Threading.CancellationTokenSource _cts;
            public UpdateOperation() {
                _mgr = CreateUpdateManager();
                _cts = new System.Threading.CancellationTokenSource();
            }

            public async Task<ReleaseEntry> Run() {
                return await _mgr.UpdateApp(null, false).WithCancellation(_cts.Token);
            }

            /// <summary>
            /// Cancels the token that Run waits on, then releases the manager; a failing Cancel is
            /// ignored so the manager is still disposed.
            /// </summary>
            public void Dispose() {
                try {
                    _cts.Cancel();
                } catch { }

                _mgr.Dispose();
            }


            private UpdateManager CreateUpdateManager() {
                var settings = SettingsProvider.LoadSettings();
                return new UpdateManager(settings.OverrideUpdateUrl, "TelroRiaOfficeAddIn");
            }
        }

        /// <summary>
        /// True when the base directory lies under either Program Files folder, compared in lower
        /// case; an exception in either check only skips that check.
        /// </summary>
        private static bool IsLmInstallation() {
            var assmPath = "";
            try {
                assmPath = AppDomain.CurrentDomain.BaseDirectory;
                var progFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (assmPath.ToLower().Contains(progFilesx86.ToLower())) return true;
            } catch {}
            try {
                var progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (assmPath.ToLower().Contains(progFiles.ToLower())) return true;
            } catch {}

            return false;
        }

        /// <summary>
        /// Marks the instance disposed so later UpdateApp calls return early, and cancels any
        /// running operation.
        /// </summary>
        public void Dispose() {
            this.IsDisposed = true;

            _currentOperation?.Dispose();
        }
    }
}
