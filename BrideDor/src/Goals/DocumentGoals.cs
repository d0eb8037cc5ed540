/*
 * Enums for how a goal statistic is calculated and how it is compared; their values are explicit
 * and start at 1, so 0 matches no member.
 */
using TelroRia.SDK.Model;

namespace BrideDor.Goals
{
    public enum GoalCalculationType
    {
        Fraction = 1,
        Raw = 2,
        FleschKincaidGradeLevel = 3,
        Percentage = 4,
        SentenceVariety = 5,
        NormalizedPercentage = 6,
        BalancePercentage = 7
    }

    public enum GoalStatComparison
    {
        GreaterThan = 1,
        GreaterThanOrEquals = 2,
        LessThan = 3,
        LessThanOrEquals = 4,
        Between = 5,
        Equals = 6,
        NotEquals = 7,
        Informational = 8
    }
}
