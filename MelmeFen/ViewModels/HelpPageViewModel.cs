using GalaSoft.MvvmLight;

namespace MelmeFen.ViewModels
{
    /// <summary>
    /// A help article for a tag, shown in the help popup.
    /// </summary>
    public class HelpPageViewModel : ViewModelBase
    {
        private string _html;
        private string _title;
        private string _url;
        private string _videoUrl;

        public HelpPageViewModel()
        {
        }

        public HelpPageViewModel(long helpId)
        {
            HelpId = helpId;
        }

        public long HelpId { get; }

        public string Html
        {
            get => _html;
            set => Set(ref _html, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Url
        {
            get => _url;
            set => Set(ref _url, value);
        }

        public string VideoUrl
        {
            get => _videoUrl;
            set => Set(ref _videoUrl, value);
        }
    }
}
