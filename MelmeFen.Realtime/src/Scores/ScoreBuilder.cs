using System;

namespace MelmeFen.Realtime.Scores
{
    public static class ScoreBuilder
    {
        public static double FleschKincaidGradeLevel(int words, int sentences, int syllables)
        {
            if (words <= 0 || sentences <= 0)
            {
                return 0;
            }

            return 0.39 * words / sentences + 11.8 * syllables / words - 15.59;
        }

        /// <summary>
        /// Scores out of 100 from the issues found per 100 words: each issue of a kind costs its weight.
        /// Null while there are no words to score.
        /// </summary>
        public static DashboardScore? GetDashboardScore(int wordCount, int grammar, int typos, int style, int other, bool ignoreStyle)
        {
            if (wordCount <= 0)
            {
                return null;
            }

            int Score(double issues, double weight) => (int)Math.Round(Math.Max(0, 100 - issues * 100 / wordCount * weight));

            var grammarScore = Score(grammar + other, 10);
            var spellingScore = Score(typos, 10);
            var styleScore = ignoreStyle ? 100 : Score(style, 5);
            var overall = ignoreStyle
                ? (grammarScore + spellingScore) / 2
                : (2 * grammarScore + 2 * spellingScore + styleScore) / 5;

            return new DashboardScore(overall, grammarScore, spellingScore, styleScore);
        }
    }
}
