/*
 * Declares Word COM interop types: an enumeration of document story kinds with fixed values, and a
 * Window interface exposing its caption through dispatch ID 0.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [Guid("28594D1A-A83A-3372-A275-C1700CFB7D42")]
    public enum WdStoryType
    {
        /// <summary>
        /// The explicit values are what crosses the COM boundary, so each member must keep its
        /// number.
        /// </summary>
        wdMainTextStory = 1,
        wdFootnotesStory = 2,
        wdEndnotesStory = 3,
        wdCommentsStory = 4,
        wdTextFrameStory = 5,
        wdEvenPagesHeaderStory = 6,
        wdPrimaryHeaderStory = 7,
        wdEvenPagesFooterStory = 8,
        wdPrimaryFooterStory = 9,
        wdFirstPageHeaderStory = 10,
        wdFirstPageFooterStory = 11,
        wdFootnoteSeparatorStory = 12,
        wdFootnoteContinuationSeparatorStory = 13,
        wdFootnoteContinuationNoticeStory = 14,
        wdEndnoteSeparatorStory = 15,
        wdEndnoteContinuationSeparatorStory = 16,
        wdEndnoteContinuationNoticeStory = 17,
    }
    [ComImport]
    [Guid("00020962-0000-0000-C000-000000000046")]
    [DefaultMember("Caption")]
    public partial interface Window
    {
        /// <summary>
        /// Dispatch ID 0 makes Caption the default member, matching the DefaultMember attribute on
        /// the interface.
        /// </summary>
        [DispId(0)]
        string Caption
        {
            // Both accessors are runtime-implemented COM calls that marshal the string as a BSTR.
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
