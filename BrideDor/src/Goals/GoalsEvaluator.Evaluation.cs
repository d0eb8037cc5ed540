/*
 * Turns document-type goals and the current text statistics into GoalEvaluation objects and the
 * short texts built from them. UpdateFromStats asks an IsAchieved overload that takes the
 * statistics for the achievement, the value and the near-miss flags. It then fills each
 * evaluation, whose scaled and display fields feed the text helpers below. The private helpers
 * look up statistics by name and derive ratios per denominator or per word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelmeFen.Realtime.Scores;

namespace BrideDor.Goals
{
    /// <summary>
    /// Evaluates the goals of a document type against the text statistics: whether each goal is met,
    /// too high or close, its value and bounds scaled onto 0..100 between GoalMinBound and
    /// GoalMaxBound, and the texts the goals panel shows.
    /// </summary>
    internal static partial class GoalsEvaluator
    {
        /// <summary>
        /// The evaluations keep the order of the goals. A goal whose achievement comes back null is
        /// left out.
        /// </summary>
        public static List<GoalEvaluation> UpdateFromStats(IEnumerable<DocumentTypeGoal> goals, ApiTextStats stats)
        {
            var result = new List<GoalEvaluation>();
            foreach (var goal in goals)
            {
                if (!(IsAchieved(goal, stats, out var tooHigh, out var value, out var isClose) is bool achieved))
                    continue;

                var range = goal.GoalMaxBound - goal.GoalMinBound;
                // Maps GoalMinBound..GoalMaxBound linearly onto 0..100 and clamps the result. With
                // min 0 and max 40, a value of 30 gives 75 and a value of 50 is held at 100. When
                // the range is zero or negative, every point scales to 0.
                double Scale(double x) => range > 0 ? Math.Max(0, Math.Min(100, (x - goal.GoalMinBound) * 100 / range)) : 0;

                var alertStat = string.IsNullOrEmpty(goal.AlertStat) ? null : stats.GetDocumentStat(goal.AlertStat);
                // Description takes the good text when the goal is met, and otherwise the too-high
                // or the too-low text by tooHigh. NeedsAlert needs a positive alert statistic and
                // either a missed goal or AlertCanShowAnyway.
                result.Add(new GoalEvaluation(goal)
                {
                    DisplayName = goal.DisplayName,
                    IsAchieved = achieved,
                    IsClose = isClose,
                    RawValue = value,
                    Description = achieved ? goal.DescriptionGood : tooHigh ? goal.DescriptionTooHigh : goal.DescriptionTooLow,
                    DisplayValue = GetActualValue(GetRoundedValue(value, goal.GoalCalculation), goal.GoalCalculation),
                    DisplayValueLowerBound = GetActualValue(goal.GoalLowerBound, goal.GoalCalculation),
                    DisplayValueUpperBound = GetActualValue(goal.GoalUpperBound, goal.GoalCalculation),
                    NumeratorStat = Stat(stats, goal.Numerator),
                    DenominatorStat = Stat(stats, goal.Denominator),
                    NeedsAlert = alertStat != null && alertStat.Value > 0 && (!achieved || goal.AlertCanShowAnyway),
                    ScaledValue = Scale(value),
                    ScaledLowerBound = Scale(goal.GoalLowerBound),
                    ScaledUpperBound = Scale(goal.GoalUpperBound),
                    ScaledLowerCloseBound = Scale(goal.GoalLowerCloseBound),
                    ScaledUpperCloseBound = Scale(goal.GoalUpperCloseBound),
                });
            }
            return result;
        }

        /// <summary>What the writer should do to meet the goal; null when it is met or only informs.</summary>
        public static string GetActionToResolve(this GoalEvaluation evaluation)
        {
            // Informational goals never ask for a change, even when not achieved.
            if (evaluation.IsAchieved || evaluation.Goal.ComparisonType == GoalStatComparison.Informational)
                return null;
            // Between 5 and 10 gives a target of 7.5, so a value of 12 gives "Decrease" and a
            // value of 3 gives "Increase".
            return evaluation.RawValue > Target(evaluation.Goal) ? "Decrease" : "Increase";
        }

        /// <summary>The value against its target, e.g. "12 (target 5 - 10)", or only the target part.</summary>
        public static string GetComparisonToTarget(this GoalEvaluation evaluation, bool withValue)
        {
            var goal = evaluation.Goal;
            string target;
            // Greater-than forms and NotEquals show the lower bound, and less-than forms show the
            // upper bound. Equals and any other comparison fall to the default, which shows the
            // lower bound alone.
            switch (goal.ComparisonType)
            {
                case GoalStatComparison.Between:
                    target = $"{evaluation.DisplayValueLowerBound} - {evaluation.DisplayValueUpperBound}";
                    break;
                case GoalStatComparison.GreaterThan:
                    target = $"more than {evaluation.DisplayValueLowerBound}";
                    break;
                case GoalStatComparison.GreaterThanOrEquals:
                    target = $"at least {evaluation.DisplayValueLowerBound}";
                    break;
                case GoalStatComparison.LessThan:
                    target = $"less than {evaluation.DisplayValueUpperBound}";
                    break;
                case GoalStatComparison.LessThanOrEquals:
                    target = $"at most {evaluation.DisplayValueUpperBound}";
                    break;
                case GoalStatComparison.NotEquals:
                    target = $"not {evaluation.DisplayValueLowerBound}";
                    break;
                case GoalStatComparison.Informational:
                    return withValue ? evaluation.DisplayValue : null;
                default:
                    target = evaluation.DisplayValueLowerBound;
                    break;
            }
            // With a display value of 12 and bounds 5 and 10 under Between, this gives "12 (target
            // 5 - 10)", or "target 5 - 10" without the value.
            return withValue ? $"{evaluation.DisplayValue} (target {target})" : $"target {target}";
        }

        /// <summary>
        /// Less-than forms aim at the upper bound, Between at the midpoint, and all other
        /// comparisons at the lower bound.
        /// </summary>
        private static double Target(DocumentTypeGoal goal) =>
            goal.ComparisonType == GoalStatComparison.LessThan || goal.ComparisonType == GoalStatComparison.LessThanOrEquals
                ? goal.GoalUpperBound
                : goal.ComparisonType == GoalStatComparison.Between ? (goal.GoalLowerBound + goal.GoalUpperBound) / 2 : goal.GoalLowerBound;

        /// <summary>
        /// The close bounds mark a near-miss zone just outside the target. isClose is only set for
        /// a missed goal, and a comparison this switch does not know returns null.
        /// </summary>
        private static bool? IsAchieved(DocumentTypeGoal goal, double value, out bool tooHigh, out bool isClose)
        {
            double lower = goal.GoalLowerBound, upper = goal.GoalUpperBound;
            switch (goal.ComparisonType)
            {
                case GoalStatComparison.Between:
                    tooHigh = value > upper;
                    // With bounds 5..10 and close bounds 3 and 12: a value of 4 is missed but
                    // close, 11 is close and too high, and 13 is too high but not close.
                    isClose = (value < lower && value >= goal.GoalLowerCloseBound) || (value > upper && value <= goal.GoalUpperCloseBound);
                    return value >= lower && value <= upper;
                case GoalStatComparison.GreaterThan:
                    tooHigh = false;
                    // Only a too-low failure is possible here, so tooHigh stays false; the
                    // near-miss zone lies between the lower close bound and the bound itself.
                    isClose = value <= lower && value > goal.GoalLowerCloseBound;
                    return value > lower;
                case GoalStatComparison.GreaterThanOrEquals:
                    tooHigh = false;
                    isClose = value < lower && value >= goal.GoalLowerCloseBound;
                    return value >= lower;
                case GoalStatComparison.LessThan:
                    // A value equal to the upper bound fails here and counts as too high.
                    tooHigh = value >= upper;
                    isClose = value >= upper && value < goal.GoalUpperCloseBound;
                    return value < upper;
                case GoalStatComparison.LessThanOrEquals:
                    tooHigh = value > upper;
                    isClose = value > upper && value <= goal.GoalUpperCloseBound;
                    return value <= upper;
                case GoalStatComparison.Equals:
                    // The lower bound is the exact target; any value above it counts as too high,
                    // and a miss within both close bounds is close.
                    tooHigh = value > lower;
                    isClose = value != lower && value >= goal.GoalLowerCloseBound && value <= goal.GoalUpperCloseBound;
                    return value == lower;
                case GoalStatComparison.NotEquals:
                    tooHigh = false;
                    isClose = false;
                    return value != lower;
                case GoalStatComparison.Informational:
                    tooHigh = false;
                    isClose = false;
                    return true;
                default:
                    tooHigh = false;
                    isClose = false;
                    return null;
            }
        }

        /// <summary>Numerator per denominator, times the divider when there is one (e.g. per 100 words).</summary>
        private static bool GetStatPer(string numerator, string denominator, double divider, ApiTextStats stats, out double value)
        {
            // Returns false only when a statistic is missing. A zero denominator still returns
            // true, with a value of 0. For example, 6 over 200 words with a divider of 100 gives
            // 3, and a divider of 0 or less counts as 1.
            value = 0;
            var numeratorStat = Stat(stats, numerator);
            var denominatorStat = Stat(stats, denominator);
            if (numeratorStat == null || denominatorStat == null)
                return false;
            if (denominatorStat.Value != 0)
                value = numeratorStat.Value / denominatorStat.Value * (divider > 0 ? divider : 1);
            return true;
        }

        /// <summary>The statistic as a share of the words of the document, between 0 and 1.</summary>
        private static bool GetNormalizedPercentage(string numerator, ApiTextStats stats, out double value)
        {
            value = 0;
            var numeratorStat = Stat(stats, numerator);
            if (numeratorStat == null)
                return false;
            var words = stats.WordCount();
            // With no words the value stays 0. Otherwise it is capped at 1: 30 of 120 words gives
            // 0.25.
            if (words > 0)
                value = Math.Min(1, numeratorStat.Value / words);
            return true;
        }

        /// <summary>
        /// An empty or null name gives null without a lookup.
        /// </summary>
        private static ApiTextStat Stat(ApiTextStats stats, string name) => string.IsNullOrEmpty(name) ? null : stats.GetDocumentStat(name);
    }
}
