using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace BrideDor.Goals
{
   [DebuggerDisplay("{" + nameof(DisplayName) + "}")]
   public class DocumentTypeGoal
   {
      public long                   Id                 { get; init; }
      public long                   DocumentTypeId     { get; init; }
      public long?                  HelpId             { get; init; }
      public bool                   AlertCanShowAnyway { get; init; }
      public string                 AlertLink          { get; init; }
      public string                 AlertStat          { get; init; }
      public string                 AlertText          { get; init; }
      public GoalStatComparison     ComparisonType     { get; init; }
      public string                 Denominator        { get; init; }
      public double                 DenominatorDivider { get; init; }
      public string                 DescriptionGood    { get; init; }
      public string                 DescriptionTooHigh { get; init; }
      public string                 DescriptionTooLow  { get; init; }
      public string                 DisplayName        { get; init; }
      public GoalCalculationType    GoalCalculation    { get; init; }
      public double                 GoalLowerBound     { get; init; }
      public double                 GoalLowerCloseBound{ get; init; }
      public double                 GoalMaxBound       { get; private set; }
      public double                 GoalMinBound       { get; init; }
      public double                 GoalUpperBound     { get; private set; }
      public double                 GoalUpperCloseBound{ get; init; }
      public string                 HelpArticleId      { get; init; }
      public bool                   IsSidebarOnly      { get; init; }
      public bool                   IsSummaryOnly      { get; init; }
      public string                 Numerator          { get; init; }
      public int                    Priority           { get; init; }
      public string                 RealtimeCategory   { get; init; }
      public string                 ReportNames        { get; init; }
      public string                 Unit               { get; init; }
      public string                 SingularUnit       { get; init; }
      public string                 PluralUnit         { get; init; }

      public IEnumerable<string> GetTextStats()
      {
         yield return Denominator;
         yield return Numerator;
      }
   }
}
