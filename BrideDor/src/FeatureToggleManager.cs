/*
 * Answers whether a named feature is on for the signed-in user (user features, with the settings'
 * FeatureOverrides taking precedence) and sends a FeatureStateChangedMessage for every feature whose
 * state changes when the user details or the overrides change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using BrideDor.Messages;

namespace BrideDor
{
    public class FeatureToggleManager
    {
        private static readonly Lazy<FeatureToggleManager> _instance = new Lazy<FeatureToggleManager>(() => new FeatureToggleManager(AuthenticationService.Current.User));
        private readonly User _user;
        /// <summary>
        /// Last snapshot of feature name to HasFeature result, case-insensitive; Refresh compares
        /// the next snapshot against it.
        /// </summary>
        private Dictionary<string, bool> _states;

        public static FeatureToggleManager Instance => _instance.Value;

        internal FeatureToggleManager(User user)
        {
            _user = user;
            // Taken before the handlers are attached, so the first Refresh already has a baseline
            // to compare with.
            _states = CurrentStates();
            _user.DetailsChanged += (s, e) => Refresh();
            PwaSettings.Instance.PropertyChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Asks the user directly rather than the snapshot, so it answers for names that no
        /// snapshot lists.
        /// </summary>
        public bool IsFeatureEnabled(string featureName) => _user.HasFeature(featureName);

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PritenoSettings.FeatureOverrides)) Refresh();
        }

        internal void Refresh()
        {
            var old = _states;
            _states = CurrentStates();
            // The union covers names that dropped out of either snapshot; a missing name reads as
            // off. Example: old {Rephrase: true}, new {} sends Rephrase with false.
            foreach (var name in old.Keys.Union(_states.Keys, StringComparer.OrdinalIgnoreCase).ToList())
            {
                old.TryGetValue(name, out var wasOn);
                _states.TryGetValue(name, out var isOn);
                if (wasOn != isOn)
                    Messenger.Default.Send(new FeatureStateChangedMessage(name, isOn));
            }
        }

        private Dictionary<string, bool> CurrentStates()
        {
            // Names come from the loaded user's features plus the override keys; a repeated name
            // just overwrites the same key.
            var names = (_user.IsLoaded ? _user.Details.Features ?? new List<string>() : new List<string>())
                .Concat(PwaSettings.Instance.FeatureOverrides?.Keys ?? Enumerable.Empty<string>());
            var states = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in names)
                states[name] = _user.HasFeature(name);
            return states;
        }
    }
}
