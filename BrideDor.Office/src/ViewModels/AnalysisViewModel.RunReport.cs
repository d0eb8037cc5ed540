/*
 * Adds the analysis language, a per-instance token and report runs to AnalysisViewModel. RunReport
 * opens the report sidebar and cancels any earlier run. It then analyses the document selection
 * for the named reports and sends a RunReportMessage with the outcome. Messages carry Token, so
 * only this pane's views act on them.
 */
using System;
using System.Linq;
using System.Threading;
using BrideDor.Messages;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using GalaSoft.MvvmLight.Messaging;
using ManagedOffice;
using MelmeFen;
using MelmeFen.TextPositionMaps;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.WordHighlights;
using PRITENOOfficeMonitor;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels
{
    public partial class AnalysisViewModel
    {
        private TextAnalysisRequest.LanguageEnum _analysisLanguageEnum = TextAnalysisRequest.LanguageEnum.en;

        public TextAnalysisRequest.LanguageEnum AnalysisLanguage
        {
            get => _analysisLanguageEnum;
            set
            {
                // PropertyChanged is raised only on an actual change.
                if (_analysisLanguageEnum == value)
                    return;
                _analysisLanguageEnum = value;
                RaisePropertyChanged(nameof(AnalysisLanguage));
            }
        }

        /// <summary>Names this pane in the messages that the task pane views send and receive.</summary>
        public string Token { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Runs the named reports (comma separated) over the document of this pane, then tells the views how the run ended.
        /// </summary>
        public async void RunReport(string reportNames, string label)
        {
            try
            {
                Messenger.Default.Send(new ShowReportSidebarMessage(), Token);

                // Cancelling the previous token first leaves only the newest run active; passing
                // false lets every registered callback run and aggregates any exceptions.
                CurrentRegenState?.Cts.Cancel(false);
                CurrentRegenState = new RegenState { Cts = new CancellationTokenSource() };
                var ct = CurrentRegenState.Cts.Token;

                AnalysisResult result;
                using (var doc = GetDocument())
                {
                    var selection = new WordSelectionWrapper((ManagedWindow)Window.Window, MelmeFen.WordHighlights.LanguageFilter.CheckOnlyEnglish, ct, null, doc.GetSelectionMode());
                    // Names are split on commas without trimming, so "a,b" gives "a" and "b" while
                    // "a, b" gives "a" and " b"; WithUIContext resumes on the UI context.
                    result = await Analyze(null, selection, ct, reportNames.Split(',').ToList(), false).WithUIContext();
                }

                if (result == AnalysisResult.Success)
                {
                    // Selection tracking is turned on only after a successful run.
                    SelectionChangeTracking = true;
                }

                // Any result other than Success is reported as Finish.
                Messenger.Default.Send(new RunReportMessage { Status = result == AnalysisResult.Success ? RunReportStatus.Success : RunReportStatus.Finish, Token = Token });
            }
            catch (Exception e)
            {
                // As an async void method, no caller can catch exceptions, so they are logged
                // here.
                GlobalExceptionHandler.LogError(e);
            }
        }
    }
}
