/*
 * Plain mutable holder for an update's version string and changelog text; neither property is
 * validated, and both stay null until set.
 */
namespace BrideDor.Models.SoftwareUpdate
{
    public class UpdateInfo
    {
        #region Private Variables

        private string _updateVersion;
        private string _changelog;

        #endregion Private Variables

        #region Public Properties

        public string UpdateVersion
        {
            get { return _updateVersion; }
            set { _updateVersion = value; }
        }

        public string Changelog
        {
            get { return _changelog; }
            set { _changelog = value; }
        }

        #endregion Public Properties
    }
}
