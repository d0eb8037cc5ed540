/*
 * Immutable whole-number scores, overall and for grammar, spelling and style, as built by
 * ScoreBuilder.GetDashboardScore.
 */
namespace MelmeFen.Realtime.Scores
{
    public struct DashboardScore
    {
        public DashboardScore(int overall, int grammar, int spelling, int style)
        {
            Overall = overall;
            Grammar = grammar;
            Spelling = spelling;
            Style = style;
        }

        public int Overall { get; }

        public int Grammar { get; }

        public int Spelling { get; }

        public int Style { get; }
    }
}
