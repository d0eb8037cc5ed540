using System;

namespace PRITENOServiceShared
{
    /// <summary>A report the service runs: its API name, the name shown to the user and where it is listed.</summary>
    public class PritenoReport
    {
        public PritenoReport(string name, string displayName, string description, bool isPremium,
            WritingStyleShared[] styles = null, int order = 0, string group = null)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            IsPremium = isPremium;
            Styles = styles ?? new WritingStyleShared[0];
            Order = order;
            Group = group;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool IsPremium { get; }
        /// <summary>The writing styles the report is meant for; empty for all.</summary>
        public WritingStyleShared[] Styles { get; }
        public int Order { get; }
        public string Group { get; }

        public override string ToString() => DisplayName;
    }

    /// <summary>One report that runs several: its name is the comma-separated names of the parts.</summary>
    public class FullReport : PritenoReport
    {
        public FullReport(string name, string displayName, string description, bool isPremium, WritingStyleShared[] styles = null)
            : base(name, displayName, description, isPremium, styles, int.MinValue)
        {
        }
    }

    /// <summary>The report of the user's (or team's) own house-style patterns.</summary>
    public class HouseStyleReport : PritenoReport
    {
        public const string ReportName = "house";

        public HouseStyleReport()
            : base(ReportName, "House Style", "Checks your writing against your house style patterns.", true, null, 80, "House")
        {
        }
    }

    public class AnalysisException : Exception
    {
        public AnalysisException(string message) : base(message)
        {
        }
    }

    /// <summary>ExternalTagDiff.Operation values of a rephrase suggestion.</summary>
    public enum DocTagDiffOperation
    {
        DiffTagUnchanged = 0,
        DiffTagRequired = 1,
        DiffTagToAdd = 2,
    }

    /// <summary>AppUserDetails.PremiumType values.</summary>
    public enum PremiumLicenceType
    {
        None = 0,
        Trial = 1,
        Subscription = 2,
        Lifetime = 3,
        Enterprise = 4,
    }

    /// <summary>AppUserDetails.PremiumPlanType values.</summary>
    public enum PlanType
    {
        Free = 0,
        Premium = 1,
        PremiumPro = 2,
    }
}
