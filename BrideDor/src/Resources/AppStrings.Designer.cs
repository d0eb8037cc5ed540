namespace BrideDor.Resources {
    using System;
    using System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Resources;
    using global::System.Runtime.CompilerServices;
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AppStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrideDor.Resources.AppStrings", typeof(AppStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string __If_you_are_on_a_network_you_may_need_to_specify_a_proxy_server_in_the_settings_screen__If_your_connection_has_previously_worked_it_may_be_that_the_server_software_is_being_upgraded__Please_try_again_in_a_few_minutes_ {
            get {
                return ResourceManager.GetString("__If_you_are_on_a_network_you_may_need_to_specify_a_proxy_server_in_the_settings_screen__If_your_connection_has_previously_worked_it_may_be_that_the_server_software_is_being_upgraded__Please_try_again_in_a_few_minutes_", resourceCulture);
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AboutHeadline {
            get {
                return ResourceManager.GetString("AboutHeadline", resourceCulture);
            }
        }
        
        public static string AcceptSuggestion {
            get {
                return ResourceManager.GetString("AcceptSuggestion", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string Add_overused_word_checks_ {
            get {
                return ResourceManager.GetString("Add_overused_word_checks_", resourceCulture);
            }
        }
        
        public static string AddToList {
            get {
                return ResourceManager.GetString("AddToList", resourceCulture);
            }
        }
        
        public static string Advice_Message {
            get {
                return ResourceManager.GetString("Advice_Message", resourceCulture);
            }
        }
        
        public static string Analysis {
            get {
                return ResourceManager.GetString("Analysis", resourceCulture);
            }
        }
        
        public static string Analysis_Error {
            get {
                return ResourceManager.GetString("Analysis_Error", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_AddComments_Confirm_Add_Comments {
            get {
                return ResourceManager.GetString("AnalysisViewModel_AddComments_Confirm_Add_Comments", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_AddComments_This_will_add_more_than_100_comments__which_takes_some_time__Do_you_want_to_proceed_anyway_ {
            get {
                return ResourceManager.GetString("AnalysisViewModel_AddComments_This_will_add_more_than_100_comments__which_takes_some_time__Do_you_want_to_proceed_anyway_", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_Analyze_Editing_Text {
            get {
                return ResourceManager.GetString("AnalysisViewModel_Analyze_Editing_Text", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_Analyze_Loading_Text {
            get {
                return ResourceManager.GetString("AnalysisViewModel_Analyze_Loading_Text", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_Analyze_No_improvements {
            get {
                return ResourceManager.GetString("AnalysisViewModel_Analyze_No_improvements", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_Analyze_Processing_Text {
            get {
                return ResourceManager.GetString("AnalysisViewModel_Analyze_Processing_Text", resourceCulture);
            }
        }
        
        public static string AnalysisViewModel_Analyze_We_didn_t_find_any_improvements_to_your_document__Please_try_scanning_a_different_document_ {
            get {
                return ResourceManager.GetString("AnalysisViewModel_Analyze_We_didn_t_find_any_improvements_to_your_document__Please_try_scanning_a_different_document_", resourceCulture);
            }
        }
        
        public static string AutoCorrect {
            get {
                return ResourceManager.GetString("AutoCorrect", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotReadLicense {
            get {
                return ResourceManager.GetString("CannotReadLicense", resourceCulture);
            }
        }
        
        public static string Case {
            get {
                return ResourceManager.GetString("Case", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        public static string ChangeAll {
            get {
                return ResourceManager.GetString("ChangeAll", resourceCulture);
            }
        }
        
        public static string character {
            get {
                return ResourceManager.GetString("character", resourceCulture);
            }
        }
        
        public static string characters {
            get {
                return ResourceManager.GetString("characters", resourceCulture);
            }
        }
        
        public static string Check_reports_you_want_to_see_in_your_combo_report_ {
            get {
                return ResourceManager.GetString("Check_reports_you_want_to_see_in_your_combo_report_", resourceCulture);
            }
        }
        
        public static string CheckAllDocument {
            get {
                return ResourceManager.GetString("CheckAllDocument", resourceCulture);
            }
        }
        
        public static string CheckForUpdates {
            get {
                return ResourceManager.GetString("CheckForUpdates", resourceCulture);
            }
        }
        
        public static string CheckPageRange {
            get {
                return ResourceManager.GetString("CheckPageRange", resourceCulture);
            }
        }
        
        public static string ChoosePageRange {
            get {
                return ResourceManager.GetString("ChoosePageRange", resourceCulture);
            }
        }
        
        public static string Clear_Marking_on_Print {
            get {
                return ResourceManager.GetString("Clear_Marking_on_Print", resourceCulture);
            }
        }
        
        public static string ClickToCorrectYourSpelling {
            get {
                return ResourceManager.GetString("ClickToCorrectYourSpelling", resourceCulture);
            }
        }
        
        public static string ColloquialWords {
            get {
                return ResourceManager.GetString("ColloquialWords", resourceCulture);
            }
        }
        
        public static string Colors {
            get {
                return ResourceManager.GetString("Colors", resourceCulture);
            }
        }
        
        public static string Combo_Report {
            get {
                return ResourceManager.GetString("Combo_Report", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string CommentsAdded {
            get {
                return ResourceManager.GetString("CommentsAdded", resourceCulture);
            }
        }
        
        public static string Connection {
            get {
                return ResourceManager.GetString("Connection", resourceCulture);
            }
        }
        
        public static string Contents {
            get {
                return ResourceManager.GetString("Contents", resourceCulture);
            }
        }
        
        public static string Continue_with_large_text {
            get {
                return ResourceManager.GetString("Continue_with_large_text", resourceCulture);
            }
        }
        
        public static string Copy_Image_To_Clipboard {
            get {
                return ResourceManager.GetString("Copy_Image_To_Clipboard", resourceCulture);
            }
        }
        
        public static string CorrectedTo {
            get {
                return ResourceManager.GetString("CorrectedTo", resourceCulture);
            }
        }
        
        public static string Could_not_connect {
            get {
                return ResourceManager.GetString("Could_not_connect", resourceCulture);
            }
        }
        
        public static string CreateNew {
            get {
                return ResourceManager.GetString("CreateNew", resourceCulture);
            }
        }
        
        public static string day {
            get {
                return ResourceManager.GetString("day", resourceCulture);
            }
        }
        
        public static string days {
            get {
                return ResourceManager.GetString("days", resourceCulture);
            }
        }
        
        public static string DefaultDictionary {
            get {
                return ResourceManager.GetString("DefaultDictionary", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DialectWords {
            get {
                return ResourceManager.GetString("DialectWords", resourceCulture);
            }
        }
        
        public static string Dialogue_Settings {
            get {
                return ResourceManager.GetString("Dialogue_Settings", resourceCulture);
            }
        }
        
        public static string DictionariesLimit {
            get {
                return ResourceManager.GetString("DictionariesLimit", resourceCulture);
            }
        }
        
        public static string Dictionary {
            get {
                return ResourceManager.GetString("Dictionary", resourceCulture);
            }
        }
        
        public static string DictionaryNotExists {
            get {
                return ResourceManager.GetString("DictionaryNotExists", resourceCulture);
            }
        }
        
        public static string DisableRule {
            get {
                return ResourceManager.GetString("DisableRule", resourceCulture);
            }
        }
        
        public static string DisableTip_Subtitle {
            get {
                return ResourceManager.GetString("DisableTip_Subtitle", resourceCulture);
            }
        }
        
        public static string DisableTip_Title {
            get {
                return ResourceManager.GetString("DisableTip_Title", resourceCulture);
            }
        }
        
        public static string DocumentEmptyMessage {
            get {
                return ResourceManager.GetString("DocumentEmptyMessage", resourceCulture);
            }
        }
        
        public static string DoNotInstallaAnyUpdate {
            get {
                return ResourceManager.GetString("DoNotInstallaAnyUpdate", resourceCulture);
            }
        }
        
        public static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        
        public static string DuplicatesEntries {
            get {
                return ResourceManager.GetString("DuplicatesEntries", resourceCulture);
            }
        }
        
        public static string DuplicatesReplacement {
            get {
                return ResourceManager.GetString("DuplicatesReplacement", resourceCulture);
            }
        }
        
        public static string EditContents {
            get {
                return ResourceManager.GetString("EditContents", resourceCulture);
            }
        }
        
        public static string EmptyDocument {
            get {
                return ResourceManager.GetString("EmptyDocument", resourceCulture);
            }
        }
        
        public static string EndingPass {
            get {
                return ResourceManager.GetString("EndingPass", resourceCulture);
            }
        }
        
        public static string Entries {
            get {
                return ResourceManager.GetString("Entries", resourceCulture);
            }
        }
        
        public static string EstimatedDownloadSize {
            get {
                return ResourceManager.GetString("EstimatedDownloadSize", resourceCulture);
            }
        }
        
        public static string Exception {
            get {
                return ResourceManager.GetString("Exception", resourceCulture);
            }
        }
        
        public static string Expired {
            get {
                return ResourceManager.GetString("Expired", resourceCulture);
            }
        }
        
        public static string Expired_license_code {
            get {
                return ResourceManager.GetString("Expired_license_code", resourceCulture);
            }
        }
        
        public static string Extend_License {
            get {
                return ResourceManager.GetString("Extend_License", resourceCulture);
            }
        }
        
        public static string Font {
            get {
                return ResourceManager.GetString("Font", resourceCulture);
            }
        }
        
        public static string ForeignlWords {
            get {
                return ResourceManager.GetString("ForeignlWords", resourceCulture);
            }
        }
        
        public static string found {
            get {
                return ResourceManager.GetString("found", resourceCulture);
            }
        }
        
        public static string FromPage {
            get {
                return ResourceManager.GetString("FromPage", resourceCulture);
            }
        }
        
        public static string Full_Analysis {
            get {
                return ResourceManager.GetString("Full_Analysis", resourceCulture);
            }
        }

        public static string Grammar {
            get {
                return ResourceManager.GetString("Grammar", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string HideSuggestionsTip_Subtitle {
            get {
                return ResourceManager.GetString("HideSuggestionsTip_Subtitle", resourceCulture);
            }
        }
        
        public static string HideSuggestionsTip_Title {
            get {
                return ResourceManager.GetString("HideSuggestionsTip_Title", resourceCulture);
            }
        }
        
        public static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        public static string IgnoreAll {
            get {
                return ResourceManager.GetString("IgnoreAll", resourceCulture);
            }
        }
        
        public static string IgnoreDigits {
            get {
                return ResourceManager.GetString("IgnoreDigits", resourceCulture);
            }
        }
        
        public static string IgnoreRule {
            get {
                return ResourceManager.GetString("IgnoreRule", resourceCulture);
            }
        }
        
        public static string IgnoreUppercase {
            get {
                return ResourceManager.GetString("IgnoreUppercase", resourceCulture);
            }
        }
        
        public static string Impressum {
            get {
                return ResourceManager.GetString("Impressum", resourceCulture);
            }
        }
        
        public static string Installing {
            get {
                return ResourceManager.GetString("Installing", resourceCulture);
            }
        }
        
        public static string InstallLicense {
            get {
                return ResourceManager.GetString("InstallLicense", resourceCulture);
            }
        }
        
        public static string Invalid_license_code {
            get {
                return ResourceManager.GetString("Invalid_license_code", resourceCulture);
            }
        }
        
        public static string issue {
            get {
                return ResourceManager.GetString("issue", resourceCulture);
            }
        }
        
        public static string issues {
            get {
                return ResourceManager.GetString("issues", resourceCulture);
            }
        }
        
        public static string JumpNextError {
            get {
                return ResourceManager.GetString("JumpNextError", resourceCulture);
            }
        }
        
        public static string Layout {
            get {
                return ResourceManager.GetString("Layout", resourceCulture);
            }
        }
        
        public static string LessThanCaption {
            get {
                return ResourceManager.GetString("LessThanCaption", resourceCulture);
            }
        }
        
        public static string LessThanMessage {
            get {
                return ResourceManager.GetString("LessThanMessage", resourceCulture);
            }
        }
        
        public static string letter {
            get {
                return ResourceManager.GetString("letter", resourceCulture);
            }
        }
        
        public static string letters {
            get {
                return ResourceManager.GetString("letters", resourceCulture);
            }
        }
        
        public static string Licence {
            get {
                return ResourceManager.GetString("Licence", resourceCulture);
            }
        }
        
        public static string License_Code__ {
            get {
                return ResourceManager.GetString("License_Code__", resourceCulture);
            }
        }
        
        public static string License_code_in_invalid_format {
            get {
                return ResourceManager.GetString("License_code_in_invalid_format", resourceCulture);
            }
        }
        
        public static string License_Error {
            get {
                return ResourceManager.GetString("License_Error", resourceCulture);
            }
        }
        
        public static string License_has_expired {
            get {
                return ResourceManager.GetString("License_has_expired", resourceCulture);
            }
        }
        
        public static string License_Settings {
            get {
                return ResourceManager.GetString("License_Settings", resourceCulture);
            }
        }
        
        public static string LicensedSeats {
            get {
                return ResourceManager.GetString("LicensedSeats", resourceCulture);
            }
        }
        
        public static string LicensedTo {
            get {
                return ResourceManager.GetString("LicensedTo", resourceCulture);
            }
        }
        
        public static string LicenseExpiration {
            get {
                return ResourceManager.GetString("LicenseExpiration", resourceCulture);
            }
        }
        
        public static string LicenseImported {
            get {
                return ResourceManager.GetString("LicenseImported", resourceCulture);
            }
        }
        
        public static string LicenseImportedOk {
            get {
                return ResourceManager.GetString("LicenseImportedOk", resourceCulture);
            }
        }
        
        public static string LicenseNotImported {
            get {
                return ResourceManager.GetString("LicenseNotImported", resourceCulture);
            }
        }
        
        public static string LicenseService_CheckLicense_Invalid_license__the_supplied_license_file_is_for_version__0___The_installed_version_is__1__ {
            get {
                return ResourceManager.GetString("LicenseService_CheckLicense_Invalid_license__the_supplied_license_file_is_for_version" +
                        "__0___The_installed_version_is__1__", resourceCulture);
            }
        }
        
        public static string LicenseService_CheckLicense_The_supplied_license_file_is_corrupt_or_not_valid_ {
            get {
                return ResourceManager.GetString("LicenseService_CheckLicense_The_supplied_license_file_is_corrupt_or_not_valid_", resourceCulture);
            }
        }
        
        public static string LicenseService_CheckLicense_The_supplied_license_file_is_for_a_different_product___0_ {
            get {
                return ResourceManager.GetString("LicenseService_CheckLicense_The_supplied_license_file_is_for_a_different_product___0_", resourceCulture);
            }
        }
        
        public static string MainRibbon_RunAnalysis_Scanning_Document {
            get {
                return ResourceManager.GetString("MainRibbon_RunAnalysis_Scanning_Document", resourceCulture);
            }
        }
        
        public static string MainRibbon_RunAnalysis_This_document_is_read_only_or_protected__For_the_grammar_checker_to_work_the_document_must_be_writeable_and_unprotected_ {
            get {
                return ResourceManager.GetString("MainRibbon_RunAnalysis_This_document_is_read_only_or_protected__For_the_grammar_checke" +
                        "r_to_work_the_document_must_be_writeable_and_unprotected_", resourceCulture);
            }
        }
        
        public static string MainRibbon_RunAnalysis_You_don_t_have_a_valid_license_for_this_product_ {
            get {
                return ResourceManager.GetString("MainRibbon_RunAnalysis_You_don_t_have_a_valid_license_for_this_product_", resourceCulture);
            }
        }
        
        public static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }
        
        public static string ManuscriptAnalysisDescription {
            get {
                return ResourceManager.GetString("ManuscriptAnalysisDescription", resourceCulture);
            }
        }
        
        public static string ManuscriptAnalysisName {
            get {
                return ResourceManager.GetString("ManuscriptAnalysisName", resourceCulture);
            }
        }
        
        public static string Max_characters_between_highlighted_repeats {
            get {
                return ResourceManager.GetString("Max_characters_between_highlighted_repeats", resourceCulture);
            }
        }
        
        public static string Max_Words {
            get {
                return ResourceManager.GetString("Max_Words", resourceCulture);
            }
        }
        
        public static string NewDictionary {
            get {
                return ResourceManager.GetString("NewDictionary", resourceCulture);
            }
        }
        
        public static string NewDictionaryName {
            get {
                return ResourceManager.GetString("NewDictionaryName", resourceCulture);
            }
        }
        
        public static string NewVersionAvailable {
            get {
                return ResourceManager.GetString("NewVersionAvailable", resourceCulture);
            }
        }
        
        public static string No_license_code {
            get {
                return ResourceManager.GetString("No_license_code", resourceCulture);
            }
        }
        
        public static string No_License_Error {
            get {
                return ResourceManager.GetString("No_License_Error", resourceCulture);
            }
        }
        
        public static string NoErrorsWereFoundInThisCategory {
            get {
                return ResourceManager.GetString("NoErrorsWereFoundInThisCategory", resourceCulture);
            }
        }
        
        public static string NoSuggestions {
            get {
                return ResourceManager.GetString("NoSuggestions", resourceCulture);
            }
        }
        
        public static string NotNow {
            get {
                return ResourceManager.GetString("NotNow", resourceCulture);
            }
        }
        
        public static string NotThisVersion {
            get {
                return ResourceManager.GetString("NotThisVersion", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string OldFashionedWords {
            get {
                return ResourceManager.GetString("OldFashionedWords", resourceCulture);
            }
        }
        
        public static string OnlySentimentWords {
            get {
                return ResourceManager.GetString("OnlySentimentWords", resourceCulture);
            }
        }
        
        public static string Open_Log {
            get {
                return ResourceManager.GetString("Open_Log", resourceCulture);
            }
        }
        
        public static string OpenDictionary {
            get {
                return ResourceManager.GetString("OpenDictionary", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_CreateNewHandler_Cannot_create_dictionary_with_this_name {
            get {
                return ResourceManager.GetString("OptionsViewModel_CreateNewHandler_Cannot_create_dictionary_with_this_name", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_CreateNewHandler_Error {
            get {
                return ResourceManager.GetString("OptionsViewModel_CreateNewHandler_Error", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Conservative {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Conservative", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Extended {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Extended", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Old {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Old", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Press_Agency {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Press_Agency", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Progressive {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Progressive", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Priteno {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Priteno", resourceCulture);
            }
        }
        
        public static string OptionsViewModel_GetDescription_Unknown {
            get {
                return ResourceManager.GetString("OptionsViewModel_GetDescription_Unknown", resourceCulture);
            }
        }
        
        public static string OtherSuggestion {
            get {
                return ResourceManager.GetString("OtherSuggestion", resourceCulture);
            }
        }
        
        public static string Overused_Words {
            get {
                return ResourceManager.GetString("Overused_Words", resourceCulture);
            }
        }
        
        public static string PageRangeSelectionMessage {
            get {
                return ResourceManager.GetString("PageRangeSelectionMessage", resourceCulture);
            }
        }
        
        public static string Pattern {
            get {
                return ResourceManager.GetString("Pattern", resourceCulture);
            }
        }
        
        public static string Patterns {
            get {
                return ResourceManager.GetString("Patterns", resourceCulture);
            }
        }
        
        public static string PLeaseEnterAWord {
            get {
                return ResourceManager.GetString("PLeaseEnterAWord", resourceCulture);
            }
        }
        
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        public static string ProductName_GalteTra {
            get {
                return ResourceManager.GetString("ProductName_GalteTra", resourceCulture);
            }
        }
        
        public static string ProductNameShort {
            get {
                return ResourceManager.GetString("ProductNameShort", resourceCulture);
            }
        }
        
        public static string ProductNameShort_GalteTra {
            get {
                return ResourceManager.GetString("ProductNameShort_GalteTra", resourceCulture);
            }
        }
        
        public static string ProductSerialNumber {
            get {
                return ResourceManager.GetString("ProductSerialNumber", resourceCulture);
            }
        }
        
        public static string TelroRiaSettings {
            get {
                return ResourceManager.GetString("TelroRiaSettings", resourceCulture);
            }
        }
        
        public static string Priteno_Thesaurus {
            get {
                return ResourceManager.GetString("Priteno_Thesaurus", resourceCulture);
            }
        }
        
        public static string Re_Generate {
            get {
                return ResourceManager.GetString("Re_Generate", resourceCulture);
            }
        }
        
        public static string ReaderImpressionDescription {
            get {
                return ResourceManager.GetString("ReaderImpressionDescription", resourceCulture);
            }
        }
        
        public static string ReaderImpressionName {
            get {
                return ResourceManager.GetString("ReaderImpressionName", resourceCulture);
            }
        }
        
        public static string ReleaseNotes {
            get {
                return ResourceManager.GetString("ReleaseNotes", resourceCulture);
            }
        }
        
        public static string RemoveCommonWords {
            get {
                return ResourceManager.GetString("RemoveCommonWords", resourceCulture);
            }
        }
        
        public static string RemoveFromList {
            get {
                return ResourceManager.GetString("RemoveFromList", resourceCulture);
            }
        }
        
        public static string Repeats_Settings {
            get {
                return ResourceManager.GetString("Repeats_Settings", resourceCulture);
            }
        }
        
        public static string RephrasingErrorContent {
            get {
                return ResourceManager.GetString("RephrasingErrorContent", resourceCulture);
            }
        }
        
        public static string RephrasingErrorTitle {
            get {
                return ResourceManager.GetString("RephrasingErrorTitle", resourceCulture);
            }
        }
        
        public static string Replacements {
            get {
                return ResourceManager.GetString("Replacements", resourceCulture);
            }
        }
        
        public static string ReplaceStr {
            get {
                return ResourceManager.GetString("ReplaceStr", resourceCulture);
            }
        }
        
        public static string ReplaceWith {
            get {
                return ResourceManager.GetString("ReplaceWith", resourceCulture);
            }
        }
        
        public static string Report_failed {
            get {
                return ResourceManager.GetString("Report_failed", resourceCulture);
            }
        }
        
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        public static string Runs_a_full_analysis_of_your_writing_looking_for_overused_word__style_and_grammar_issues_and_more_ {
            get {
                return ResourceManager.GetString("Runs_a_full_analysis_of_your_writing_looking_for_overused_word__style_and_grammar_issu" +
                        "es_and_more_", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string Save_Image {
            get {
                return ResourceManager.GetString("Save_Image", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SelectDictionary {
            get {
                return ResourceManager.GetString("SelectDictionary", resourceCulture);
            }
        }
        
        public static string Send_Log {
            get {
                return ResourceManager.GetString("Send_Log", resourceCulture);
            }
        }
        
        public static string SentenceslWords {
            get {
                return ResourceManager.GetString("SentenceslWords", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Show_Cliches_in_Dialogue {
            get {
                return ResourceManager.GetString("Show_Cliches_in_Dialogue", resourceCulture);
            }
        }
        
        public static string Show_Diction_errors_in_Dialogue {
            get {
                return ResourceManager.GetString("Show_Diction_errors_in_Dialogue", resourceCulture);
            }
        }
        
        public static string Show_Redundancies_in_Dialogue {
            get {
                return ResourceManager.GetString("Show_Redundancies_in_Dialogue", resourceCulture);
            }
        }
        
        public static string Show_Structure_Panel {
            get {
                return ResourceManager.GetString("Show_Structure_Panel", resourceCulture);
            }
        }
        
        public static string Show_Vague_words_in_Dialogue {
            get {
                return ResourceManager.GetString("Show_Vague_words_in_Dialogue", resourceCulture);
            }
        }
        
        public static string Spelling {
            get {
                return ResourceManager.GetString("Spelling", resourceCulture);
            }
        }
        
        public static string Style {
            get {
                return ResourceManager.GetString("Style", resourceCulture);
            }
        }
        
        public static string Suspended_license_code {
            get {
                return ResourceManager.GetString("Suspended_license_code", resourceCulture);
            }
        }
        
        public static string Test {
            get {
                return ResourceManager.GetString("Test", resourceCulture);
            }
        }
        
        public static string TextTooShort {
            get {
                return ResourceManager.GetString("TextTooShort", resourceCulture);
            }
        }
        
        public static string TextTooShortMessage {
            get {
                return ResourceManager.GetString("TextTooShortMessage", resourceCulture);
            }
        }
        
        public static string ThisAddIn_HasTaskAnalysisPane_Corrector {
            get {
                return ResourceManager.GetString("ThisAddIn_HasTaskAnalysisPane_Corrector", resourceCulture);
            }
        }
        
        public static string ThisAddIn_HasTaskThesaurusPane_Thesaurus {
            get {
                return ResourceManager.GetString("ThisAddIn_HasTaskThesaurusPane_Thesaurus", resourceCulture);
            }
        }
        
        public static string Timeout__Either_your_internet_connection_is_running_slow__or_our_server_is_temporarily_unavailable__Please_get_in_touch_if_this_problem_continues_ {
            get {
                return ResourceManager.GetString("Timeout__Either_your_internet_connection_is_running_slow__or_our_server_is_temporarily" +
                        "_unavailable__Please_get_in_touch_if_this_problem_continues_", resourceCulture);
            }
        }
        
        public static string ToPage {
            get {
                return ResourceManager.GetString("ToPage", resourceCulture);
            }
        }
        
        public static string TrialExpired {
            get {
                return ResourceManager.GetString("TrialExpired", resourceCulture);
            }
        }
        
        public static string TrialString {
            get {
                return ResourceManager.GetString("TrialString", resourceCulture);
            }
        }
        
        public static string Unable_to_connect_to_the_server {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_the_server", resourceCulture);
            }
        }
        
        public static string Unable_to_connect_to_the_server__If_you_are_on_a_network_you_may_need_to_specify_a_proxy_server_in_the_settings_screen_ {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_the_server__If_you_are_on_a_network_you_may_need_to_specify_a_pro" +
                        "xy_server_in_the_settings_screen_", resourceCulture);
            }
        }
        
        public static string Unable_to_connect_to_the_server__If_you_are_on_a_network_you_may_need_to_specify_a_proxy_server_in_the_settings_screen__If_your_connection_has_previously_worked_it_may_be_that_the_server_software_is_being_upgraded__Please_try_again_in_a_few_minutes_ {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_the_server__If_you_are_on_a_network_you_may_need_to_specify_a_pro" +
                        "xy_server_in_the_settings_screen__If_your_connection_has_previously_worked_it_" +
                        "may_be_that_the_server_software_is_being_upgraded__Please_try_again_in_a_few_mi" +
                        "nutes_", resourceCulture);
            }
        }
        
        public static string Unable_to_load_user_patterns_because_of_a_problem_with_the_server__or_your_server_proxy_connections_ {
            get {
                return ResourceManager.GetString("Unable_to_load_user_patterns_because_of_a_problem_with_the_server__or_your_server_proxy" +
                        "_connections_", resourceCulture);
            }
        }
        
        public static string Unable_to_save_user_patterns_because_of_a_problem_with_the_server__or_your_server_proxy_connections_ {
            get {
                return ResourceManager.GetString("Unable_to_save_user_patterns_because_of_a_problem_with_the_server__or_your_server_proxy" +
                        "_connections_", resourceCulture);
            }
        }
        
        public static string UnableToGetMeanings {
            get {
                return ResourceManager.GetString("UnableToGetMeanings", resourceCulture);
            }
        }
        
        public static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        public static string UpdateDeactivationNotice {
            get {
                return ResourceManager.GetString("UpdateDeactivationNotice", resourceCulture);
            }
        }
        
        public static string UpdateDone {
            get {
                return ResourceManager.GetString("UpdateDone", resourceCulture);
            }
        }
        
        public static string UpdateInstallNotice {
            get {
                return ResourceManager.GetString("UpdateInstallNotice", resourceCulture);
            }
        }
        
        public static string UpdateNow {
            get {
                return ResourceManager.GetString("UpdateNow", resourceCulture);
            }
        }
        
        public static string UpdateSettings {
            get {
                return ResourceManager.GetString("UpdateSettings", resourceCulture);
            }
        }
        
        public static string UpdateVersionText {
            get {
                return ResourceManager.GetString("UpdateVersionText", resourceCulture);
            }
        }
        
        public static string UpdateWindowTitle {
            get {
                return ResourceManager.GetString("UpdateWindowTitle", resourceCulture);
            }
        }
        
        public static string UserDictionaries {
            get {
                return ResourceManager.GetString("UserDictionaries", resourceCulture);
            }
        }
        
        public static string Valid_for_next_ {
            get {
                return ResourceManager.GetString("Valid_for_next_", resourceCulture);
            }
        }
        
        public static string Valid_forever {
            get {
                return ResourceManager.GetString("Valid_forever", resourceCulture);
            }
        }
        
        public static string Version__ {
            get {
                return ResourceManager.GetString("Version__", resourceCulture);
            }
        }
        
        public static string VersionString {
            get {
                return ResourceManager.GetString("VersionString", resourceCulture);
            }
        }
        
        public static string ViewSettings {
            get {
                return ResourceManager.GetString("ViewSettings", resourceCulture);
            }
        }
        
        public static string Whoops__Our_server_seems_to_be_having_a_bad_day__We_re_aware_of_the_problem_and_are_investigating_ {
            get {
                return ResourceManager.GetString("Whoops__Our_server_seems_to_be_having_a_bad_day__We_re_aware_of_the_problem_and_are_inv" +
                        "estigating_", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string WithStr {
            get {
                return ResourceManager.GetString("WithStr", resourceCulture);
            }
        }
        
        public static string WndSuggestions {
            get {
                return ResourceManager.GetString("WndSuggestions", resourceCulture);
            }
        }
        
        public static string Word {
            get {
                return ResourceManager.GetString("Word", resourceCulture);
            }
        }
        
        public static string Words {
            get {
                return ResourceManager.GetString("Words", resourceCulture);
            }
        }
        
        public static string Writing_Style {
            get {
                return ResourceManager.GetString("Writing_Style", resourceCulture);
            }
        }
        
        public static string WritingStyle {
            get {
                return ResourceManager.GetString("WritingStyle", resourceCulture);
            }
        }
        
        public static string You_have_chosen_to_analyze_a_large_amount_of_text {
            get {
                return ResourceManager.GetString("You_have_chosen_to_analyze_a_large_amount_of_text", resourceCulture);
            }
        }
        
        public static string You_have_not_entered_a_valid_license_code__Please_click_on_the_settings_button_and_enter_your_license_code_ {
            get {
                return ResourceManager.GetString("You_have_not_entered_a_valid_license_code__Please_click_on_the_settings_button_and_en" +
                        "ter_your_license_code_", resourceCulture);
            }
        }
        
        public static string You_need_a_valid_connection_before_you_can_enter_user_patterns {
            get {
                return ResourceManager.GetString("You_need_a_valid_connection_before_you_can_enter_user_patterns", resourceCulture);
            }
        }
        
        public static string Your_license_is_invalid {
            get {
                return ResourceManager.GetString("Your_license_is_invalid", resourceCulture);
            }
        }
        
        public static string Your_license_is_invalid_or_expired__Please_contact_Customer_Support_at_hello_telroria_com {
            get {
                return ResourceManager.GetString("Your_license_is_invalid_or_expired__Please_contact_Customer_Support_at_hello_prowriting" +
                        "aid_com", resourceCulture);
            }
        }
        
        public static string Your_pattern_contains_capital__0___1___If_you_want_to_use_a_capital_letter_then_place_a_backslash_____in_front_of_it_ {
            get {
                return ResourceManager.GetString("Your_pattern_contains_capital__0___1___If_you_want_to_use_a_capital_letter_then_place_" +
                        "a_backslash_____in_front_of_it_", resourceCulture);
            }
        }
        
        public static string Your_pattern_contains_the_wildcard__0___1___If_you_want_to_use_a_plain_character_place_a_backslash_____in_front_ {
            get {
                return ResourceManager.GetString("Your_pattern_contains_the_wildcard__0___1___If_you_want_to_use_a_plain_character_place_" +
                        "a_backslash_____in_front_", resourceCulture);
            }
        }
    }
}
