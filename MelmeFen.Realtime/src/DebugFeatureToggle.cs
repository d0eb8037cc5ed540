/*
 * Static switches that any code in the process can read or set; most start false, so the behaviour
 * each one names runs until a caller flips it at runtime to skip it.
 */
namespace MelmeFen.Realtime
{
  public static class DebugFeatureToggle
  {
    public static bool UseMockApi {get;set;} = false;
    public static bool DontUseRevisions {get;set;} = false;
    public static bool DontUserFormatting {get;set;} = false;
    public static bool DontGetHelp {get;set;} = false;
    public static bool DontRaiseTagsChanged {get;set;} = false;
    public static bool DontUpdateVisibility {get;set;} = false;
    /// <summary>
    /// One of two flags that start true, so this paragraph-info check is skipped unless a caller
    /// sets the flag to false.
    /// </summary>
    public static bool DontCheckParagraphInfoForVisibility {get;set;} = true;
    public static bool DontforceRdrawOnActivate {get;set;} = false;
    public static bool DontDoCleverHighlights {get;set;} = true;
    public static bool DontDoubleCheckBlocks {get;set;} = false;
    public static bool DontDoubleCheckTidyTags {get;set;} = false;
    public static bool DontDoubleCheckBlocksLength {get;set;} = false;
    public static bool IgnoreShapesAndFields {get;set;} = false;
  }
}
