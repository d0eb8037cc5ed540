/*
 * Immutable description of one writing goal for a document type: which text stats feed it, how its
 * value is calculated and compared, the bounds that mark it good, close or out of range, and the
 * texts and alert data shown for it. FromSDKModel builds it from the service model, mapping the
 * service enums onto local ones and filling missing bounds from neighbouring ones.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace BrideDor.Goals
{
   /// <summary>
   /// The debugger shows the goal by its DisplayName.
   /// </summary>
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
      /// <summary>
      /// DenominatorDivider defaults to 0 when the model has none; GetStat passes it on only for
      /// Fraction goals.
      /// </summary>
      public double                 DenominatorDivider { get; init; }
      public string                 DescriptionGood    { get; init; }
      public string                 DescriptionTooHigh { get; init; }
      public string                 DescriptionTooLow  { get; init; }
      public string                 DisplayName        { get; init; }
      public GoalCalculationType    GoalCalculation    { get; init; }
      public double                 GoalLowerBound     { get; init; }
      public double                 GoalLowerCloseBound{ get; init; }
      /// <summary>
      /// GoalMaxBound and GoalUpperBound have private setters because FromSDKModel derives them
      /// after the object initializer, one from the other.
      /// </summary>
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

      /// <summary>
      /// Yields the denominator name first, then the numerator name; either can be null when the
      /// model left it out.
      /// </summary>
      public IEnumerable<string> GetTextStats()
      {
         yield return Denominator;
         yield return Numerator;
      }

      /// <summary>
      /// The goal as the service describes it. A missing maximum is the upper bound, and a missing
      /// upper bound is the maximum.
      /// </summary>
      public static DocumentTypeGoal FromSDKModel(TelroRia.SDK.Model.DocumentTypeGoalModel model)
      {
         // Nullable numbers default to 0 and nullable flags to false. A calculation or comparison
         // that is not listed, including null, falls to Raw or Informational. GoalUpperCloseBound
         // falls back to the upper bound, then the maximum, and GoalLowerCloseBound to the lower
         // bound. HelpArticleId, IsSidebarOnly, RealtimeCategory and the unit texts are not set
         // here and keep their defaults.
         var goal = new DocumentTypeGoal
         {
            Id = model.Id ?? 0,
            DocumentTypeId = model.DocumentTypeId ?? 0,
            DisplayName = model.DisplayName,
            Numerator = model.NumeratorName,
            Denominator = model.DenominatorName,
            DenominatorDivider = model.DenominatorDivider ?? 0,
            GoalCalculation = model.GoalCalculation switch
            {
               TelroRia.SDK.Model.DocumentTypeGoalModel.GoalCalculationEnum.RatioPer100W => GoalCalculationType.Percentage,
               TelroRia.SDK.Model.DocumentTypeGoalModel.GoalCalculationEnum.RatioPer10K => GoalCalculationType.Fraction,
               TelroRia.SDK.Model.DocumentTypeGoalModel.GoalCalculationEnum.FleschKincaid => GoalCalculationType.FleschKincaidGradeLevel,
               TelroRia.SDK.Model.DocumentTypeGoalModel.GoalCalculationEnum.SentenceVariety => GoalCalculationType.SentenceVariety,
               _ => GoalCalculationType.Raw
            },
            ComparisonType = model.ComparisonType switch
            {
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.BetweenInclusive => GoalStatComparison.Between,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.MoreThanInclusive => GoalStatComparison.GreaterThanOrEquals,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.MoreThanExclusive => GoalStatComparison.GreaterThan,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.LessThanExclusive => GoalStatComparison.LessThan,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.LessThanInclusive => GoalStatComparison.LessThanOrEquals,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.EqualTo => GoalStatComparison.Equals,
               TelroRia.SDK.Model.DocumentTypeGoalModel.ComparisonTypeEnum.NotEqualTo => GoalStatComparison.NotEquals,
               _ => GoalStatComparison.Informational
            },
            GoalMinBound = model.GoalMinBound ?? 0,
            GoalLowerBound = model.GoalLowerBound ?? 0,
            GoalLowerCloseBound = model.GoalLowerCloseBound ?? model.GoalLowerBound ?? 0,
            GoalUpperCloseBound = model.GoalUpperCloseBound ?? model.GoalUpperBound ?? model.GoalMaxBound ?? 0,
            DescriptionGood = model.DescriptionGood,
            DescriptionTooLow = model.DescriptionTooLow,
            DescriptionTooHigh = model.DescriptionTooHigh,
            IsSummaryOnly = model.IsSummaryOnly ?? false,
            HelpId = model.HelpId,
            Priority = model.Priority ?? 0,
            ReportNames = model.ReportNames,
            AlertStat = model.AlertStat,
            AlertText = model.AlertText,
            AlertLink = model.AlertLink,
            AlertCanShowAnyway = model.AlertCanShowAnyway ?? false,
         };
         // Must run before the next line, which reads goal.GoalMaxBound. With GoalMaxBound null
         // and GoalUpperBound 40, both end up 40; with GoalMaxBound 100 and GoalUpperBound null,
         // both end up 100; with both null, both are 0.
         goal.GoalMaxBound = model.GoalMaxBound ?? model.GoalUpperBound ?? 0;
         // A given upper bound is kept even when a maximum exists, so max 100 and upper 60 stay
         // apart, which GoalEvaluation.ValueAsPercentage uses to scale values above 60 toward 100.
         goal.GoalUpperBound = model.GoalUpperBound ?? goal.GoalMaxBound;
         return goal;
      }
   }
}
