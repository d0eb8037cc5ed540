// Stand-in for the vendor SDK: the help article of a suggestion.
namespace TelroRia.SDK.Model
{
    public class ExtendedHelpModel
    {
        public string Title { get; set; }
        public string Html { get; set; }
        public string Url { get; set; }
        public string VideoUrl { get; set; }
    }
}
