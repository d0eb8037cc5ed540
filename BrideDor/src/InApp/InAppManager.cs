/*
 * Fetches at most one in-app message at a time from the server, drops it if a required feature is
 * off or this assembly is older than the minimum version, and hands it on for display in a popup.
 * After Initialize has set the package name, CheckForMessageAsync allows one server check per five
 * minutes. It runs the fetch on a pool thread under an async lock and raises RequestShowMessage on
 * the TaskRunner thread. A subscriber then calls TryShowMessageAsync, which allows only one active
 * popup. The popup reports opens, clicks, closes and consumption through the Track methods and
 * ConsumeAsync, and frees the active slot when it is disposed.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRITENO.UI;
using MelmeFen.Utils;
using BrideDor.PritenoService;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PRITENOOfficeMonitor;


namespace BrideDor.InApp;


public class InAppManager : ObservableObject
{
    /// <summary>
    /// The single shared instance, created by the static constructor; the private constructor stops
    /// other code from making more.
    /// </summary>
    public static InAppManager Current { get; }

    /// <summary>
    /// Serializes CheckForMessageAsyncCore runs so that testing and setting _checkingForMessage
    /// happen for one caller at a time.
    /// </summary>
    private readonly AsyncLock _checkForMessageLock = new();

    private static readonly TimeSpan CheckForMessageInterval = TimeSpan.FromMinutes(5);
    private bool _initialized;
    private InAppMessagePopup _activePopup;
    /// <summary>
    /// UTC time of the last fetch that returned without throwing; null until then, which lets the
    /// first check through without throttling.
    /// </summary>
    private DateTime? _lastChecked;
    /// <summary>
    /// True while a fetch runs. CheckForMessageAsync tests it to skip scheduling work, and it is
    /// tested again under the lock.
    /// </summary>
    private bool _checkingForMessage;

    static InAppManager()
    {
        Current = new InAppManager();
    }

    private InAppManager()
    {
    }

    private string packageName;
    /// <summary>
    /// Sent to the server when asking for the next message. Only Initialize sets it, and
    /// PropertyChanged is raised only when the value differs by ordinal comparison.
    /// </summary>
    public string PackageName
    {
        get => packageName;
        private set
        {
            if (string.Equals(packageName, value, StringComparison.Ordinal))
                return;

            packageName = value;
            RaisePropertyChanged(nameof(PackageName));
        }
    }

    /// <summary>
    /// Messages are fetched and shown only while the session is valid. It is checked when
    /// scheduling, on the TaskRunner thread before raising the event, and in TryShowMessageAsync,
    /// because the session can end between those points.
    /// </summary>
    private bool CanShowMessage => AuthenticationService.Current.HasValidSession;

    /// <summary>
    /// Must be called once before any check. A second call throws InvalidOperationException. A null
    /// name throws before _initialized is set, so the call can be repeated with a valid name.
    /// </summary>
    public void Initialize(string packageName)
    {
        if (_initialized)
            throw new InvalidOperationException();

        PackageName = packageName ?? throw new ArgumentNullException(nameof(packageName));

        _initialized = true;
    }

    /// <summary>
    /// Returns a completed task without calling the server when not initialized, already fetching,
    /// within five minutes of the last fetch, or without a session; e.g. last check at 10:00 UTC, a
    /// call at 10:04 is skipped and one at 10:05 runs.
    /// </summary>
    public Task CheckForMessageAsync()
    {
        if (!_initialized || _checkingForMessage)
            return Task.CompletedTask;

        if (_lastChecked is DateTime lastChecked && DateTime.UtcNow - lastChecked < CheckForMessageInterval)
            return Task.CompletedTask;

        if (!CanShowMessage)
            return Task.CompletedTask;

        // Runs the fetch on a pool thread, so the caller's thread is not held while the network
        // request runs.
        return Task.Run(CheckForMessageAsyncCore);
    }

    /// <summary>
    /// Raised on the TaskRunner thread with a message that passed every filter; the handler picks
    /// where to show it.
    /// </summary>
    public event EventHandler<RequestShowMessageEventArgs> RequestShowMessage;

    /// <summary>
    /// Must run on the TaskRunner thread, which VerifyAccess enforces. Returns false when a popup
    /// is already active or there is no session. Otherwise it creates the popup, records it as
    /// active and returns whether it actually opened.
    /// </summary>
    public async Task<bool> TryShowMessageAsync(InAppMessageInfo message, FrameworkElement target, TeachingTipPlacementMode placement, CancelEventHandler openingHandler, DependencyPropertyChangedEventHandler isOpenChangedHandler, CancellationToken ct)
    {
        if (message is null)
            throw new ArgumentNullException(nameof(message));

        TaskRunner.Instance.VerifyAccess();

        // Do not show messages if already showing a message or if user is not ready to handle them
        if (_activePopup is not null || !CanShowMessage)
            return false;

        _activePopup = new InAppMessagePopup(message, placement, new Thickness(10));
        // The Disposed subscription is what clears _activePopup, so the next message can be shown
        // once this popup closes or fails.
        _activePopup.Disposed += OnPopupDisposed;

        // Setting Target subscribes to the target's visibility, so hiding the target disposes the
        // popup.
        _activePopup.Target = target;

        return await _activePopup.ShowAsync(openingHandler, isOpenChangedHandler, ct).WithUIContext();
    }

    /// <summary>
    /// Each tracking or consume call sends one request with the message id and logs any exception
    /// instead of throwing, so callers can discard the returned task.
    /// </summary>
    public async Task TrackOpenAsync(string messageId)
    {
        try
        {
            var api = PritenoApiFactory.InAppApi();
            var request = new InAppMessageActionRequest(messageId);
            await api.RaiseAnOpenEventForAnInAppMessageAsync(request);
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogError(ex);
        }
    }

    /// <summary>
    /// Also sends the URL that was clicked with the event.
    /// </summary>
    public async Task TrackClickAsync(string messageId, string url)
    {
        try
        {
            var api = PritenoApiFactory.InAppApi();
            var request = new InAppMessageActionRequest(messageId, url);
            await api.RaiseAClickEventForAnInAppMessageAsync(request);
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogError(ex);
        }
    }

    public async Task TrackCloseAsync(string messageId)
    {
        try
        {
            var api = PritenoApiFactory.InAppApi();
            var request = new InAppMessageActionRequest(messageId);
            await api.RaiseACloseEventForAnInAppMessageAsync(request);
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogError(ex);
        }
    }

    public async Task ConsumeAsync(string messageId)
    {
        try
        {
            var api = PritenoApiFactory.InAppApi();
            var request = new InAppMessageActionRequest(messageId);
            await api.ConsumesOrDeletesAnInAppMessageFromTheServer_Async(request);
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogError(ex);
        }
    }

    private async Task CheckForMessageAsyncCore()
	{
		InAppMessageInfo message;

        // ConfigureAwait(false) keeps the continuation off the UI thread. The flag is tested again
        // inside the lock because two callers can both pass the early test in
        // CheckForMessageAsync.
        using (await _checkForMessageLock.LockAsync().ConfigureAwait(false))
		{
            if (_checkingForMessage)
                return;

            _checkingForMessage = true;

			try
			{
				message = await GetNextMessageAsync().ConfigureAwait(false);

				// Set only when the fetch returns without throwing, so a failed request does not
				// start the five-minute wait.
				_lastChecked = DateTime.UtcNow;

                if (message is not null)
                {
                    // Hands the message to the TaskRunner thread, the thread that
                    // TryShowMessageAsync's VerifyAccess expects handlers to call from.
                    TaskRunner.Instance.BeginInvoke(() =>
                    {
                        // Do not show the message if the user didn't log in
                        if (CanShowMessage)
                            OnRequestShowMessage(message);
                    }, throwIfNotStarted: false);
                }
            }
			catch (Exception)
			{
                // Ignore
			}
            finally
            {
                // Reset even after a failure, so later checks are not blocked.
                _checkingForMessage = false;
            }
		}
	}

	/// <summary>
	/// Returns null when the response is not a JSON object, has no HTML, names a disabled feature,
	/// or needs a newer version than this assembly. Parse errors are logged and also give null, but
	/// a failing server request at the start is not caught here.
	/// </summary>
	private async Task<InAppMessageInfo> GetNextMessageAsync()
	{
        var api = PritenoApiFactory.InAppApi();
        var raw = await api.GetNextMessageForAUserAsync(PackageName).ConfigureAwait(false);
		try
		{
			var inAppMessage = (raw as JObject)?.ToObject<InAppMessage>();
			if (inAppMessage is not null && !string.IsNullOrEmpty(inAppMessage.Html))
			{
                // Payload is a JSON string inside the message. If it deserializes to null, both
                // filters are skipped and the message is still returned.
                var payload = JsonConvert.DeserializeObject<InAppMessagePayload>(inAppMessage.Payload);
                if (payload is not null)
                {
                    // Payload is stringified json with the following members:
                    //
                    //   RequiredFeatures -- list of features that need to be enabled
                    //   MinimumVersions -- list of minimum versions per application
                    //
                    // The message is ignored if any of the required features is not enabled,
                    // or if the current version is below the minimum version of this application.

                    // Handle RequiredFeatures
                    if (payload.RequiredFeatures is not null)
                    {
                        // One disabled feature is enough to drop the message; an empty list drops
                        // nothing.
                        foreach (var feature in payload.RequiredFeatures)
                        {
                            if (!FeatureToggleManager.Instance.IsFeatureEnabled(feature))
                                return null;
                        }
                    }

                    // Handle MinimumVersions
                    var appMinVersion = payload.MinimumVersions?.Find(x => x.App == "EWWin");
                    if (appMinVersion is not null && Version.TryParse(appMinVersion.MinVersion, out var minVersion))
                    {
                        // Get the current version of the application
                        var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                        // If the current version is smaller than the minimum version then don't display the message
                        if (currentVersion < minVersion)
                            return null;
                    }
                }

                // Create the message info object
                return new InAppMessageInfo(inAppMessage);
            }
		}
		catch (Exception ex)
		{
            GlobalExceptionHandler.LogError(ex);
        }

        return null;
	}

    private void OnRequestShowMessage(InAppMessageInfo message)
	{
		RequestShowMessage?.Invoke(this, new RequestShowMessageEventArgs(message));
	}

    /// <summary>
    /// Clears the active popup so TryShowMessageAsync can show the next one; the null check makes a
    /// repeated notification harmless.
    /// </summary>
    private void OnPopupDisposed(object sender, EventArgs e)
    {
        if (_activePopup is not null)
        {
            _activePopup.Disposed -= OnPopupDisposed;
            _activePopup = null;
        }
    }
}


public class RequestShowMessageEventArgs
{
    internal RequestShowMessageEventArgs(InAppMessageInfo message)
	{
		// Rejects null, so RequestShowMessage handlers can rely on Message being set.
		Message = message ?? throw new ArgumentNullException(nameof(message));
	}

	public InAppMessageInfo Message { get; }
}
