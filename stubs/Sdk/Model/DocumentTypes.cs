// Stand-in for the vendor SDK: models of the document-type catalogue and its writing goals.
namespace TelroRia.SDK.Model
{
    public class DocumentTypeModel
    {
        public long? Id { get; set; }
        public string DisplayName { get; set; }
        public string CategoryDisplayName { get; set; }
        public string StyleString { get; set; }

        public override bool Equals(object obj) =>
            obj is DocumentTypeModel other && Id == other.Id && DisplayName == other.DisplayName
            && CategoryDisplayName == other.CategoryDisplayName && StyleString == other.StyleString;

        public override int GetHashCode() => (Id ?? 0).GetHashCode() ^ (DisplayName ?? "").GetHashCode();
    }

    public class DocumentTypeGoalModel
    {
        public enum GoalCalculationEnum { Raw, RatioPer100W, RatioPer10K, FleschKincaid, SentenceVariety }

        public enum ComparisonTypeEnum
        {
            EqualTo, NotEqualTo, LessThanExclusive, LessThanInclusive, MoreThanExclusive, MoreThanInclusive, BetweenInclusive
        }

        public long? Id { get; set; }
        public long? DocumentTypeId { get; set; }
        public string DisplayName { get; set; }
        public string NumeratorName { get; set; }
        public string DenominatorName { get; set; }
        public double? DenominatorDivider { get; set; }
        public GoalCalculationEnum? GoalCalculation { get; set; }
        public ComparisonTypeEnum? ComparisonType { get; set; }
        public double? GoalMinBound { get; set; }
        public double? GoalMaxBound { get; set; }
        public double? GoalLowerBound { get; set; }
        public double? GoalUpperBound { get; set; }
        public double? GoalLowerCloseBound { get; set; }
        public double? GoalUpperCloseBound { get; set; }
        public string DescriptionGood { get; set; }
        public string DescriptionTooLow { get; set; }
        public string DescriptionTooHigh { get; set; }
        public bool? IsSummaryOnly { get; set; }
        public long? HelpId { get; set; }
        public int? Priority { get; set; }
        public string ReportNames { get; set; }
        public string AlertStat { get; set; }
        public string AlertText { get; set; }
        public string AlertLink { get; set; }
        public bool? AlertCanShowAnyway { get; set; }
    }
}
