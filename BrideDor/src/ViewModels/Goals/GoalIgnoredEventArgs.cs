/*
 * Carries the id of an ignored goal, which is set once in the constructor.
 */
using System;

namespace BrideDor.ViewModels.Goals
{
    public class GoalIgnoredEventArgs
    {
        public GoalIgnoredEventArgs(Int64 goalId)
        {
            GoalId = goalId;
        }

        public Int64 GoalId { get; }
    }
}
