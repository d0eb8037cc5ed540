/*
 * Holds one goal's display state for binding: its name, description, achieved and close flags, a
 * formatted value, and a measured value and four bounds already scaled for a 0–100 bar.
 * GoalsViewModel.UpdateFromStats creates these, matched by goal Id, and pushes fresh values into
 * them on each pass. Every settable property compares against the stored value first and raises
 * PropertyChanged only when it differs, so feeding the same stats again causes no change
 * notifications.
 */
using System;
using GalaSoft.MvvmLight;

namespace BrideDor.Goals {
    public class GoalViewModel : ViewModelBase {

        /// <summary>
        /// Set once in the constructor; UpdateFromStats matches instances to goal definitions by
        /// this value, so a live instance keeps the same identity across updates.
        /// </summary>
        private readonly long? _id;
        private bool _isAchieved;
        private string _displayName;
        private string _description;

        /// <summary>
        /// The scaled fields hold the goal bounds and the measured value multiplied by 100 / (max −
        /// min). Only ScaledValue is clamped to 0–100 by the caller, so the bounds can fall outside
        /// that range.
        /// </summary>
        private double scaledUpperBound;
        private double scaledLowerBound;
        private double scaledUpperCloseBound;
        private double scaledLowerCloseBound;
        private bool isClose;
        private double scaledValue;
        private string displayValue;

        public GoalViewModel(long? id) {
            _id = id;
        }

        public string DisplayName {
            get { return _displayName; }
            set {
                if (_displayName != value) {
                    _displayName = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string Description {
            get { return _description; }
            set {
                if (_description != value) {
                    _description = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsAchieved {
            get { return _isAchieved; }
            set {
                if (value != _isAchieved) {
                    _isAchieved = value;
                    RaisePropertyChanged();
                }
            }
        }

        public long? Id {
            get { return _id; }
        }
        public double ScaledUpperBound {
            get { return scaledUpperBound; }
            set {
                // Plain double equality is used here. NaN never equals itself, so assigning NaN
                // raises the change event on every set.
                if (scaledUpperBound == value) {
                    return;
                }
                scaledUpperBound = value;
                RaisePropertyChanged();
            }
        }
        public double ScaledLowerBound {
            get { return scaledLowerBound; }
            set {
                if (scaledLowerBound == value) {
                    return;
                }
                scaledLowerBound = value;
                RaisePropertyChanged();
            }
        }
        public double ScaledUpperCloseBound {
            get { return scaledUpperCloseBound; }
            set {
                if (scaledUpperCloseBound == value) {
                    return;
                }
                scaledUpperCloseBound = value;
                RaisePropertyChanged();
            }
        }
        public double ScaledLowerCloseBound {
            get { return scaledLowerCloseBound; }
            set {
                if (scaledLowerCloseBound == value) {
                    return;
                }
                scaledLowerCloseBound = value;
                RaisePropertyChanged();
            }
        }
        public bool IsClose {
            get { return isClose; }
            set {
                if (isClose == value) {
                    return;
                }
                isClose = value;
                RaisePropertyChanged();
            }
        }
        public double ScaledValue {
            get { return scaledValue; }
            set {
                if (scaledValue == value) {
                    return;
                }
                scaledValue = value;
                RaisePropertyChanged();
            }
        }
        public string DisplayValue {
            get { return displayValue; }
            set {
                // An ordinal comparison means strings that differ only in case still count as a
                // change. Null compared to null is equal and raises nothing.
                if (String.Equals(displayValue, value , StringComparison.Ordinal)) {
                    return;
                }
                displayValue = value;
                RaisePropertyChanged();
            }
        }        
    }
}
