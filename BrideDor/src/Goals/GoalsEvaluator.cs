/*
 * Computes goal values from text stats: GetStat picks a calculation by the goal's GoalCalculation,
 * IsAchieved wraps it and reports null when the value cannot be computed, and GetRoundedValue and
 * GetActualValue round and format values per calculation type. GetStatRaw, GetFleschKincaid,
 * GetSentenceVariety and GetStatBalancedPercentage return false with value 0 when a needed stat is
 * absent, so callers check the bool before using the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelmeFen.Realtime;
using MelmeFen.Realtime.Scores;
using MelmeFen.Utils;
using MelmeFen.ViewModels;

namespace BrideDor.Goals
{
    internal static partial class GoalsEvaluator
    {
        /// <summary>
        /// Returns false when either stat is absent. The value is (n - d) / (n + d) only when n + d
        /// exceeds 2, otherwise 0: n 6 and d 2 give 0.5, n 2 and d 6 give -0.5, and n 1 and d 1
        /// give 0. The sign tells which side dominates; GetActualValue shows only its size.
        /// </summary>
        public static bool GetStatBalancedPercentage(string numerator, string denominator, ApiTextStats stats, out double value)
        {
            value = 0;
            var numeratorStat   = stats.GetDocumentStat(numerator);
            var denominatorStat = stats.GetDocumentStat(denominator);
            if (numeratorStat == null || denominatorStat == null)
            {
                return false;
            }
            value = numeratorStat.Value != 0 || denominatorStat.Value != 0
                        ? denominatorStat.Value + numeratorStat.Value > 2 ? (numeratorStat.Value - denominatorStat.Value) / (numeratorStat.Value + denominatorStat.Value) : 0
                        : 0;
            return true;

        }

        /// <summary>
        /// Formatting follows the current culture, so a Percentage of 0.456 shows as 46 with that
        /// culture's percent sign; FleschKincaid rounds to a whole number first, and
        /// BalancePercentage drops the sign.
        /// </summary>
        private static string GetActualValue(double value, GoalCalculationType goalCalculationType)
        {
            switch (goalCalculationType)
            {
                case GoalCalculationType.FleschKincaidGradeLevel:
                    return ((int)Math.Round(value)).ToString("N0");

                case GoalCalculationType.SentenceVariety:
                    return value.ToString("N1");

                case GoalCalculationType.Fraction:
                    return value.ToString("N1");

                case GoalCalculationType.Percentage:
                    return value.ToString("P0");

                case GoalCalculationType.NormalizedPercentage:
                    return value.ToString("P0");

                case GoalCalculationType.Raw:
                    return value.ToString("N0");

                case GoalCalculationType.BalancePercentage:
                    return Math.Abs(value).ToString("P0");

                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even, so a Raw value of 2.5 becomes 2 and 3.5 becomes 4.
        /// BalancePercentage falls to the default and is returned unrounded.
        /// </summary>
        private static double GetRoundedValue(double value, GoalCalculationType goalCalculationType)
        {
            switch (goalCalculationType)
            {
                case GoalCalculationType.FleschKincaidGradeLevel:
                    return Math.Round(value);

                case GoalCalculationType.SentenceVariety:
                    return Math.Round(value, 1);

                case GoalCalculationType.Fraction:
                    return Math.Round(value, 1);

                case GoalCalculationType.Percentage:
                    return Math.Round(value, 2);

                case GoalCalculationType.NormalizedPercentage:
                    return Math.Round(value, 2);

                case GoalCalculationType.Raw:
                    return Math.Round(value);

                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns null, with all outs reset, when GetStat cannot compute the value, so callers can
        /// tell a missing stat apart from a missed goal.
        /// </summary>
        private static bool? IsAchieved(DocumentTypeGoal goal, ApiTextStats stats, out bool tooHigh, out double value, out bool isClose)
        {
            if (GetStat(goal, stats, out var statValue))
            {
                value = statValue;
                return IsAchieved(goal, statValue, out tooHigh, out isClose);
            }

            tooHigh = false;
            value = 0;
            isClose = false;
            return null;
        }

        /// <summary>
        /// Fraction goals pass their DenominatorDivider while Percentage goals pass 0; an unknown
        /// calculation type reports no value.
        /// </summary>
        private static bool GetStat(DocumentTypeGoal goalGoalStat, ApiTextStats stats, out double value)
        {
            switch (goalGoalStat.GoalCalculation)
            {
                case GoalCalculationType.FleschKincaidGradeLevel:
                    return GetFleschKincaid(stats, out value);

                case GoalCalculationType.Fraction:
                    return GetStatPer(goalGoalStat.Numerator, goalGoalStat.Denominator, goalGoalStat.DenominatorDivider, stats, out value);

                case GoalCalculationType.Percentage:
                    return GetStatPer(goalGoalStat.Numerator, goalGoalStat.Denominator, 0, stats, out value);

                case GoalCalculationType.Raw:
                    return GetStatRaw(goalGoalStat.Numerator, stats, out value);

                case GoalCalculationType.SentenceVariety:
                    return GetSentenceVariety(stats, out value);

                case GoalCalculationType.NormalizedPercentage:
                    return GetNormalizedPercentage(goalGoalStat.Numerator, stats, out value);
                case GoalCalculationType.BalancePercentage:
                    return GetStatBalancedPercentage(goalGoalStat.Numerator, goalGoalStat.Denominator, stats, out value);


                default:
                    value = 0;
                    return false;
            }
        }

        /// <summary>
        /// Relative spread of sentence lengths: standard deviation times 10 over the mean, with a
        /// mean of 0 or below treated as 1. For mean 20 and deviation 5 the value is 2.5. A NaN
        /// deviation counts as 0.
        /// </summary>
        private static bool GetSentenceVariety(ApiTextStats stats, out double value)
        {
            var sentenceLengths = GetSentenceLengths(stats);
            if (sentenceLengths == null)
            {
                value = 0;
                return false;
            }

            var stdDev   = sentenceLengths.StdDev(out var mean);
            if (double.IsNaN(stdDev))
                stdDev = 0;
               
            var percentage = stdDev * 10 / (mean > 0 ? mean : 1);
            value = percentage;
            return true;
        }

        /// <summary>
        /// Without a SentenceLength stat this returns an empty list.
        /// </summary>
        private static List<double> GetSentenceLengths(ApiTextStats stats)
        {
            var sentenceLengthStats = stats.GetDocumentStat("SentenceLength");
            if (sentenceLengthStats == null)
            {
                return new List<double>();
            }

            return sentenceLengthStats.Values.ToList();
        }

        /// <summary>
        /// Needs word, sentence and syllable counts; they are truncated to int before the grade
        /// level is computed, and the result is raised to at least 5.
        /// </summary>
        private static bool GetFleschKincaid(ApiTextStats stats, out double value)
        {
            value = 0;

            var sentences = stats.GetDocumentStat("SentenceCount");
            var syllables = stats.GetDocumentStat("SyllableCount");
            var words     = stats.GetDocumentStat("WordCount");
            if (words == null || sentences == null || syllables == null)
            {
                return false;
            }

            value = ScoreBuilder.FleschKincaidGradeLevel((int)words.Value, (int)sentences.Value, (int)syllables.Value);
            value = Math.Max(value, 5);

            return true;
        }

        /// <summary>
        /// Uses the numerator stat's document value as is.
        /// </summary>
        private static bool GetStatRaw(string statType, ApiTextStats stats, out double value)
        {
            if (stats.GetDocumentStat(statType) is not { } numeratorStat)
            {
                value = 0;
                return false;
            }

            value = numeratorStat.Value;
            return true;
        }
    }
}
