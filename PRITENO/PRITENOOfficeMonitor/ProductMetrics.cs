namespace PRITENOOfficeMonitor
{
    /// <summary>Where in the product a tracked event happened; its name goes into tracking URLs.</summary>
    public enum ProductMetricsLocation
    {
        None,
        CopyRephraseSuggestion,
        Download,
        EndOfOnboarding,
        ErrorsAssistant,
        ErrorsPanel,
        FakeDoor,
        HomeRibbon,
        HomeRibbonPane,
        HomeTab,
        InlineErrors,
        LiveReportSidebar,
        MSWord,
        MainRibbon,
        ManuscriptAnalysisIntro,
        MiniToolbar,
        PopupSmartTemplate,
        PopupWindow,
        RealtimeSidebarControls,
        RephraseSmartTemplate,
        ReportEditor,
        ReportReadyPopup,
        Reports,
        SJUT,
        Settings,
        Sidebar,
        SmartTemplate,
        SmartTemplates,
        Spark,
        Spotlight,
        StoredReportWindow,
        StoryEdit,
        StoryEditReport,
        TextUnitPopup,
        ToneDetector,
        UpgradeButton_GoalsPanel,
    }

    /// <summary>The kind of a tracked event.</summary>
    public enum ProductMetricsType
    {
        None,
        Action,
        ActionClick,
        Application,
        Boot,
        ClickedButton,
        Default,
        EditAction,
        Engagement,
        Event,
        EventFocus,
        HighLevelEvents,
        Menu,
        Product,
        Ribbon,
        SmartViewInteraction,
        SubscriptionCoreMetrics,
        UI,
        UIAction,
        UIActions,
        Usage,
        UserAction,
    }

    /// <summary>The feature a tracked event belongs to.</summary>
    public enum FeatureName
    {
        ChapterCritique,
        Rephrase,
        RephraseCopy,
        SparksComplete,
        SparksEditor,
        // Older names of the sparks features: the same values as the names above.
        Continue = SparksComplete,
        ContinueRephrase = SparksComplete,
        Spark = SparksEditor,
    }

    public static class AnalyticEvents
    {
        public const string StartSession = "Start Session";
    }
}
