namespace PRITENOServiceShared
{
    /// <summary>The product an add-in runs as; numbered like the API's product enum.</summary>
    public enum PRITENOProduct
    {
        Word,
        WordFree,
        WordPlugin,
        Outlook,
        OutlookPlugin,
        GoogleDocsAddon,
    }
}
