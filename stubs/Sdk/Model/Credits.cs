// Stand-in for the vendor SDK: models of the paid AI-credit balance.
namespace TelroRia.SDK.Model
{
    public enum BundleType { Credits, OxygenBetaPracticeSkills }

    public class UserCreditsResponse
    {
        public int? CurrentCredits { get; set; }
        public int? PreviousCredits { get; set; }
    }
}
