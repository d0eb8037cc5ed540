/*
 * Two view models of identical shape, each holding one string ReturnValue that raises
 * PropertyChanged only when the new value differs by ordinal comparison.
 */
using System;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.AACommon
{
    public class NewDictionaryViewModel : ViewModelBase
    {
        private string _returnValue;
        public string ReturnValue
        {
            get
            {
                return _returnValue;
            }

            set
            {
                // Ordinal equality treats null and empty as different, so switching between them
                // still notifies, while an identical string raises no event.
                if (string.Equals(_returnValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _returnValue = value;
                // The name passed here must match the property name for bindings to refresh.
                RaisePropertyChanged("ReturnValue");
            }
        }
    }

    public class SingleStringReturnValueModel : ViewModelBase
    {
        private string _returnValue;
        public string ReturnValue
        {
            get
            {
                return _returnValue;
            }

            set
            {
                if (string.Equals(_returnValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _returnValue = value;
                RaisePropertyChanged("ReturnValue");
            }
        }
    }
}
