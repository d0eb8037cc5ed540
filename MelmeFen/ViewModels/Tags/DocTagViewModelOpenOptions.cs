/*
 * Options passed to DocTagViewModel.Open and the arguments of its Opened event. Null options mean
 * these defaults: bring into view, no popup. Open copies only BringIntoView and OpenPopup into the
 * event arguments.
 */
using System;

namespace MelmeFen.ViewModels.Tags
{
    public class DocTagViewModelOpenOptions
    {
        public bool OpenPopup { get; set; }

        public bool SetFocus { get; set; } = true;

        public bool BringIntoView { get; set; } = true;
    }

    public class DocTagViewModelOpenedEventArgs : EventArgs
    {
        public DocTagViewModelOpenedEventArgs(bool bringIntoView, bool openPopup)
        {
            BringIntoView = bringIntoView;
            OpenPopup = openPopup;
        }

        public bool BringIntoView { get; }

        public bool OpenPopup { get; }
    }
}
