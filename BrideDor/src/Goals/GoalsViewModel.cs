/*
 * Turns text statistics into a list of goal view models. For each goal definition it computes a
 * metric from the stats, judges it against the goal's bounds, and updates the matching
 * GoalViewModel in an observable collection. UpdateFromStats drives everything: GetStat picks a
 * calculation by GoalCalculation, the two IsAchieved overloads turn the metric into achieved,
 * too-high and close flags, and GetActualValue formats it. A null result on that path leaves the
 * goal out, and the final sweep drops its view model. The same collection is reused across calls,
 * so bound views keep their surviving items.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using TelroRia.SDK.Model;
using MelmeFen.Utils;
using MelmeFen.Realtime.Scores;

namespace BrideDor.Goals {
    public class GoalsViewModel : ViewModelBase {
        private ObservableCollection<GoalViewModel> _goals = new ObservableCollection<GoalViewModel>();

        /// <summary>
        /// Goal definitions walked on each update. UpdateFromStats enumerates this array directly,
        /// so it has to hold an array before the first call.
        /// </summary>
        private DocumentTypeGoalModel[] _goalGoalStats;

        public void UpdateFromStats(TextStats stats) {
            var used = new System.Collections.Generic.List<GoalViewModel>();
            foreach (var goal in _goalGoalStats) {
                // Matching by Id uses lifted equality, so a definition with a null Id pairs with a
                // view model whose Id is null. Two definitions with the same Id share one view
                // model, and the later one wins.
                var vm = _goals.FirstOrDefault(x => x.Id == goal.Id);

                bool tooHigh;
                double value;
                bool isClose;
                var achieved = IsAchieved(goal, stats, out tooHigh, out value, out isClose);
                // Null means the stat could not be computed, or the comparison type is unset or
                // unknown. Such a goal is not added, and any earlier view model for it is removed
                // by the sweep below.
                if (achieved != null) {
                    if (vm == null) {
                        vm = new GoalViewModel(goal.Id);
                        _goals.Add(vm);
                    }
                    vm.IsAchieved = (bool) achieved;
                    vm.DisplayName = goal.DisplayName;

                    if (vm.IsAchieved) {
                        vm.Description = goal.DescriptionGood;
                    }
                    else {
                        // tooHigh only picks the message for a missed goal. For the less-than
                        // comparisons it is always true, so any miss reads as too high.
                        if (tooHigh) {
                            vm.Description = goal.DescriptionTooHigh;
                        }
                        else {
                            vm.Description = goal.DescriptionTooLow;
                        }
                    }
                    //Now to calculate the scaled values.
                    //First calculate the scaling factor.
                    var high = goal.GoalMaxBound - goal.GoalMinBound;
                    // Positions are measured from zero, not from the minimum. With min 0, max 20
                    // and upper bound 15, the scale is 5 and ScaledUpperBound is 75. If max or min
                    // is null, the division yields null and the scale falls back to 0, so every
                    // scaled value becomes 0.
                    var scale = (100 / high) ?? 0;

                    //Now calculate the scaled values
                    vm.ScaledUpperBound = (goal.GoalUpperBound ?? 0) * (double) scale;
                    vm.ScaledLowerBound = (goal.GoalLowerBound ?? 0) * (double) scale;
                    vm.ScaledUpperCloseBound = (goal.GoalUpperCloseBound ?? 0) * (double) scale;
                    vm.ScaledLowerCloseBound = (goal.GoalLowerCloseBound ?? 0) * (double) scale;
                    vm.IsClose = isClose;
                    // Continuing the example, a measured value of 12 scales to 60. Only this value
                    // is clamped to 0–100.
                    vm.ScaledValue = (double) (value * scale);
                    if (vm.ScaledValue < 0) {
                        vm.ScaledValue = 0;
                    }
                    else if (vm.ScaledValue > 100) {
                        vm.ScaledValue = 100;
                    }

                    // The display text is built from the unscaled value.
                    vm.DisplayValue = GetActualValue(value, goal.GoalCalculation);

                    used.Add(vm);
                }
            }

            // Walking backwards keeps the indices of items not yet visited stable when RemoveAt
            // shifts the later ones.
            for (var i = _goals.Count - 1; i >= 0; i--) {
                if (!used.Contains(_goals[i])) {
                    _goals.RemoveAt(i);
                }
            }
        }

        private string GetActualValue(double value, DocumentTypeGoalModel.GoalCalculationEnum? goalCalculationType) {
            if (goalCalculationType != null) {
                // Formatting follows the current culture. FleschKincaid rounds first and shows a
                // whole number, so 7.6 becomes 8. RatioPer100W uses the percent format, which
                // multiplies by 100, so 0.05 becomes 5%. A null or unlisted type falls back to
                // plain ToString().
                switch (goalCalculationType) {
                    case DocumentTypeGoalModel.GoalCalculationEnum.FleschKincaid:
                        return ((int) System.Math.Round(value)).ToString("N0");
                    case DocumentTypeGoalModel.GoalCalculationEnum.SentenceVariety:
                        return value.ToString("N1");
                    case DocumentTypeGoalModel.GoalCalculationEnum.RatioPer10K:
                        return value.ToString("N1");
                    case DocumentTypeGoalModel.GoalCalculationEnum.RatioPer100W:
                        return value.ToString("P0");
                    case DocumentTypeGoalModel.GoalCalculationEnum.Raw:
                        return value.ToString("N0");
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// When the metric is unavailable, all outputs are reset and null is returned so the goal
        /// is skipped.
        /// </summary>
        private bool? IsAchieved(DocumentTypeGoalModel goal, TextStats stats, out bool tooHigh,
            out double value, out bool isClose) {
            if (GetStat(goal, stats, out value)) {
                return IsAchieved(goal, value, out tooHigh, out isClose);
            }
            tooHigh = false;
            value = 0;
            isClose = false;
            return null;
        }

        private bool? IsAchieved(DocumentTypeGoalModel goal, double value, out bool tooHigh, out bool isClose) {
            // Comparisons against nullable bounds are lifted, so any ordering test with a null
            // bound is false. The one-sided and equality cases use GoalLowerBound as their
            // threshold. Example for BetweenInclusive with bounds 10–20 and close bounds 8 and 22:
            // a value of 9 is missed, not too high, and close, so the TooLow description is shown.
            if (goal.ComparisonType != null) {
                switch (goal.ComparisonType.Value) {
                    case DocumentTypeGoalModel.ComparisonTypeEnum.BetweenInclusive:
                        tooHigh = value > goal.GoalUpperBound && goal.GoalUpperBound != null;
                        isClose = (value < goal.GoalLowerBound && goal.GoalLowerBound != null 
                            && value >= goal.GoalLowerCloseBound && goal.GoalLowerCloseBound != null) ||
                                  (value > goal.GoalUpperBound && goal.GoalUpperBound != null
                            && value <= goal.GoalUpperCloseBound && goal.GoalUpperCloseBound != null);
                        return value >= goal.GoalLowerBound && value <= goal.GoalUpperBound
                               && goal.GoalLowerBound != null && goal.GoalUpperBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.MoreThanInclusive:
                        tooHigh = value > goal.GoalLowerBound && goal.GoalLowerBound != null;
                        // Here tooHigh can be true only when the goal is achieved, so a missed
                        // MoreThanInclusive goal always gets the TooLow description.
                        isClose = value != goal.GoalLowerBound && 
                                  value >= goal.GoalLowerCloseBound && goal.GoalLowerCloseBound != null &&
                                  value <= goal.GoalUpperBound && goal.GoalUpperBound != null;
                        return value >= goal.GoalLowerBound && goal.GoalLowerBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.MoreThanExclusive:
                        tooHigh = false;
                        isClose = value <= goal.GoalLowerBound && goal.GoalLowerBound != null &&
                                  value > goal.GoalLowerCloseBound && goal.GoalLowerCloseBound != null;
                        return value > goal.GoalLowerBound && goal.GoalLowerBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.LessThanExclusive:
                        tooHigh = true;
                        isClose = value < goal.GoalLowerBound && goal.GoalLowerBound != null
                            && value > goal.GoalLowerCloseBound && goal.GoalLowerCloseBound != null;
                        return value < goal.GoalLowerBound && goal.GoalLowerBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.LessThanInclusive:
                        tooHigh = true;
                        isClose = value >= goal.GoalLowerBound && goal.GoalLowerBound != null
                            && value < goal.GoalUpperCloseBound && goal.GoalUpperCloseBound != null;
                        return value <= goal.GoalLowerBound && goal.GoalLowerBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.EqualTo:
                        tooHigh = value > goal.GoalLowerBound && goal.GoalLowerBound != null;
                        isClose = value > goal.GoalLowerBound && goal.GoalLowerBound != null
                            && value < goal.GoalUpperCloseBound && goal.GoalUpperCloseBound != null;
                        // Exact double equality: the value must match the bound precisely to count
                        // as achieved.
                        return value == goal.GoalLowerBound && goal.GoalLowerBound != null;
                    case DocumentTypeGoalModel.ComparisonTypeEnum.NotEqualTo:
                        tooHigh = value > goal.GoalLowerBound && goal.GoalLowerBound != null;
                        isClose = false;
                        // Lifted inequality is true against a null bound, so with no
                        // GoalLowerBound every value counts as achieved.
                        return value != goal.GoalLowerBound;
                }
            }
            // An enum value outside the listed cases also ends up here and yields null.
            tooHigh = false;
            isClose = false;
            return null;
        }

        private bool GetStat(DocumentTypeGoalModel goalGoalStat, TextStats stats, 
            out double value) {
            if (goalGoalStat.GoalCalculation != null) {
                switch (goalGoalStat.GoalCalculation) {
                    case DocumentTypeGoalModel.GoalCalculationEnum.FleschKincaid: 
                        return GetFleschKincaid(stats, out value);
                    case DocumentTypeGoalModel.GoalCalculationEnum.RatioPer10K:
                        return GetStatPer(goalGoalStat.NumeratorName, 
                            goalGoalStat.DenominatorName, 
                            goalGoalStat.DenominatorDivider, stats, out value);
                    // Passing 0 makes GetStatPer divide by 1. That gives a plain ratio, which
                    // GetActualValue shows as a percentage.
                    case DocumentTypeGoalModel.GoalCalculationEnum.RatioPer100W:
                        return GetStatPer(goalGoalStat.NumeratorName, 
                            goalGoalStat.DenominatorName, 
                            0, stats, out value);
                    case DocumentTypeGoalModel.GoalCalculationEnum.Raw:
                        return GetStatRaw(goalGoalStat.NumeratorName, stats, out value);
                    case DocumentTypeGoalModel.GoalCalculationEnum.SentenceVariety:
                        return GetSentenceVariety(stats, out value);
                }
            }
            value = 0;
            return false;
        }

        private bool GetSentenceVariety(TextStats stats, out double value) {
            var data = GetSentenceLengths(stats);
            if (data == null) {
                value = 0;
                return false;
            }
            double mean;
            var stdDev = data.StdDev(out mean);
            // A NaN spread is treated as no variety.
            if (double.IsNaN(stdDev)) {
                stdDev = 0;
            }
            // This is the standard deviation relative to the mean, times ten; a mean of zero or
            // less divides by 1 instead. A standard deviation of 5 with a mean of 15 gives about
            // 3.33.
            var result = stdDev * 10 / (mean > 0 ? mean : 1);
            value = result;
            return true;
        }

        private System.Collections.Generic.List<double> GetSentenceLengths(TextStats stats) {
            var analysis = new System.Collections.Generic.List<double>();
            foreach (var paragraphStat in stats.ByParagraph) {
                var sentenceLengths = paragraphStat.FirstOrDefault(x => x.TextStatName == "SentenceLength");
                // One paragraph without a SentenceLength entry makes the whole metric unavailable,
                // even if other paragraphs have one. Otherwise, lengths from every paragraph are
                // pooled into one list.
                if (sentenceLengths == null) {
                    return null;
                }
                analysis.AddRange(sentenceLengths.Values.Select(x => x.Value));
            }
            return analysis;
        }

        private bool GetFleschKincaid(TextStats stats, out double value) {
            value = 0;
            var sentenceLength = stats.ForDocument.FirstOrDefault(
                x => x.StatType == TextStat.StatTypeEnum.SentenceLengthSummary);
            var wordCount = stats.ForDocument.FirstOrDefault(
                x => x.StatType == TextStat.StatTypeEnum.WordCountTotal);
            var syllableCount = stats.ForDocument.FirstOrDefault(
                x => x.StatType == TextStat.StatTypeEnum.SyllableCountTotal);

            // All three document stats must exist, but only the syllable count's Value is checked
            // for null. A null word or sentence Value becomes 0, and the int casts drop any
            // fraction.
            if (syllableCount == null || sentenceLength == null || syllableCount.Value == null || wordCount == null) {
                return false;
            }
            value = ScoreBuilder.FleschKincaidGradeLevel(
                    (int)(wordCount.Value ?? 0), (int)(sentenceLength.Value ?? 0), (int)(syllableCount.Value ?? 0));
            return true;
        }

        private bool GetStatRaw(string statType, TextStats stats, out double value) {
            var wantedGoal = stats.ForDocument.FirstOrDefault(x => x.TextStatName == statType);
            // A missing stat, or one without a value, makes the goal unavailable.
            if (wantedGoal == null || !wantedGoal.Value.HasValue) {
                value = 0;
                return false;
            }
            value = (double)wantedGoal.Value;
            return true;
        }

        private bool GetStatPer(string numerator, string denominator, double? denominatorDivisor, 
            TextStats stats, out double value) {
            //Initialize value, the numerator and denominator.
            value = 0;
            var num = stats.ForDocument.FirstOrDefault(x => x.TextStatName == numerator);
            var den = stats.ForDocument.FirstOrDefault(x => x.TextStatName == denominator);
            // Only a missing stat or a null denominator value makes the metric unavailable.
            if (den == null || num == null || den.Value == null) {
                //Denominator does not exist
                return false;
            }
            // If either value is zero or negative, or the numerator is null, the method still
            // reports success with value 0, so the goal is judged against 0. Example for
            // RatioPer10K: numerator 30, denominator 20000 and divider 10000 give 30 / 2 = 15.
            if (den.Value > 0 && num.Value > 0) {
                // A null divider does not equal 0, so it stays null. The division then yields
                // null, and the value becomes 0.
                var denominatorDividerUsed = denominatorDivisor == 0 ? 1 : denominatorDivisor; //0==>1
                value = (num.Value / (den.Value / denominatorDividerUsed)) ?? 0;
            }
            return true;
        }

        public ObservableCollection<GoalViewModel> Goals {
            get { return _goals; }
            set {
                // Replacing the collection changes which collection later updates modify and
                // raises the change event under the name Goals.
                if (Equals(_goals, value)) {
                    return;
                }
                _goals = value;
                RaisePropertyChanged("Goals");
            }
        }
    }
}
