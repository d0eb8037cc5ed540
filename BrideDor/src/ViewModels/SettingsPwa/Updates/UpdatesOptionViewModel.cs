/*
 * Describes one choice in an update mode list: a numeric id, a display label, a selected flag and
 * the UpdateModes value it stands for. Each setter notifies only when the value really changes.
 */
using GalaSoft.MvvmLight;
using MelmeFen.Utils;
using PRITENOUtils;
using PRITENOUtils.Settings;
using System;
using System.Windows.Controls;

namespace BrideDor.ViewModels.SettingsPwa.Updates
{
    public class UpdatesOptionViewModel : ViewModelBase
    {
        private int _id;
        private string _label;
        private bool _isSelected;
        private UpdateModes _value;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                // Ordinal comparison, so a change only in letter case still notifies; two nulls
                // count as equal.
                if (String.Equals(_label, value, StringComparison.Ordinal))
                {
                    return;
                }

                _label = value;
                RaisePropertyChanged("Label");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public UpdateModes Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Returns Label, so a control that shows the object as plain text shows the label. This is
        /// null if no label was set.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
