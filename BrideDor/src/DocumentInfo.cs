/*
 * Defines an immutable record that carries a document's text, optional style and type, language,
 * metadata and word count together.
 */
using PRITENOServiceShared;

using TOM = PRITENOTextObjectModel.TOM;

using WinFormControl  = System.Windows.Forms.Control;
using WindowsForm = System.Windows.Forms.Form;
using PRITENOOfficeMonitor;
using MelmeFen.Realtime.ApiClasses;
using TelroRia.SDK;
using TelroRia.SDK.Model;

namespace BrideDor
{
    #region Records

    /// <summary>
    /// Record equality compares every positional value; Style and DocumentType may be null.
    /// </summary>
    public record DocumentInfo(string Text, WritingStyleShared? Style, long? DocumentType, ApiLanguageEnum Language, DocumentMetadataRequest Metadata, int WordCount);

    #endregion
}
