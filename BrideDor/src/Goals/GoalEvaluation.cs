/*
 * Holds the outcome of checking one goal against the text stats: the goal itself, raw and scaled
 * values, display strings and achieved, close and alert flags, all set by callers after
 * construction. ValueAsPercentage turns the raw value into a progress fraction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MelmeFen.Realtime.Scores;

namespace BrideDor.Goals
{
    public class GoalEvaluation
    {
        public GoalEvaluation(DocumentTypeGoal goal)
        {
            Goal = goal;
        }

        public ApiTextStat DenominatorStat { get; set; }
        public string      Description     { get; set; }
        public string      DisplayName     { get; set; }
        public string      DisplayValue    { get; set; }

        public string     DisplayValueLowerBound { get; set; }
        public string     DisplayValueUpperBound { get; set; }
        public DocumentTypeGoal Goal         { get; }
        public bool       IsAchieved         { get; set; }
        public bool       IsClose            { get; set; }
        public bool       NeedsAlert         { get; set; }
        public ApiTextStat NumeratorStat      { get; set; }
        public double     RawValue           { get; set; }
        public double     ScaledLowerBound   { get; set; }
        public double     ScaledLowerCloseBound { get; set; }
        public double     ScaledUpperBound   { get; set; }
        public double     ScaledUpperCloseBound { get; set; }
        public double     ScaledValue        { get; set; }

        public override string ToString()
        {
            return DisplayName ?? "";
        }

        /// <summary>
        /// Achieved goals report 1 and percentage-type goals report the raw value. Otherwise a
        /// value at or below the lower bound scales from min to lower, e.g. min 0, lower 10, raw 5
        /// gives 0.5; at or above the upper bound it scales down toward max, e.g. upper 60, max
        /// 100, raw 80 gives 0.5. A value strictly between the bounds gives 0.
        /// </summary>
        public double ValueAsPercentage()
        {
            if (IsAchieved)
            {
                return 1;
            }

            if (Goal.GoalCalculation == GoalCalculationType.NormalizedPercentage || Goal.GoalCalculation == GoalCalculationType.Percentage)
            {
                return RawValue;
            }

            if (RawValue <= Goal.GoalLowerBound)
            {
                return (RawValue - Goal.GoalMinBound) / (Goal.GoalLowerBound - Goal.GoalMinBound);
            }

            if (RawValue >= Goal.GoalUpperBound)
            {
                return (Goal.GoalMaxBound - RawValue) / (Goal.GoalMaxBound - Goal.GoalUpperBound);
            }

            return 0;
        }

    }
}
