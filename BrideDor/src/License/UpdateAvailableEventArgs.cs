/*
 * Immutable event payload that carries an UpdateInfo and a flag saying whether the update is a
 * major-version one. Both values are fixed at construction and exposed read-only.
 */
using System;
using Squirrel;

namespace BrideDor.License
{
    public class UpdateAvailableEventArgs : EventArgs
    {
        private readonly UpdateInfo _updateInfo;
        private readonly bool _isMajorVersionUpdate;

        public UpdateAvailableEventArgs(UpdateInfo updateInfo, bool isMajorVersionUpdate)
        {
            _updateInfo = updateInfo;
            _isMajorVersionUpdate = isMajorVersionUpdate;
        }

        public UpdateInfo UpdateInfo
        {
            get { return _updateInfo; }
        }

        public bool IsMajorVersionUpdate
        {
            get { return _isMajorVersionUpdate; }
        }
    }
}
