/*
 * Requests a manuscript analysis for a document and builds the text of the intro popup that comes
 * before it. It plugs into StoryEditIntroViewModel through overrides: a feature name, a metrics
 * location, a report id, the request step and a body for each popup state. GenerateAsyncCore turns
 * the document into a ManuscriptAnalysisRequest and posts it through the PWA API. GetBody maps the
 * popup state to a FlowDocument that is built in code, with question-mark icons whose tooltips
 * hold the longer notes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRITENO.UI;
using TelroRia.SDK.Model;
using BrideDor.PwaService;
using PRITENOOfficeMonitor;
using PRITENOServiceShared;


namespace BrideDor.StoryEdit
{
    public class ManuscriptAnalysisIntroViewModel : StoryEditIntroViewModel
    {
        public ManuscriptAnalysisIntroViewModel(IDocumentProvider documentProvider, bool isDialogBox) : base(documentProvider, isDialogBox)
        {
        }

        public override string FeatureName { get { return "Manuscript Analysis"; } }
        public override ProductMetricsLocation MetricsLocation { get { return ProductMetricsLocation.ManuscriptAnalysisIntro; } }
        public override string MetricsReportId { get { return StoryEditReportNames.ManuscriptAnalysis; } }


        /// <summary>
        /// Missing style and document type get defaults: a null Style becomes
        /// WritingStyleShared.SHORTSTORIES and a null DocumentType becomes 0. Text, metadata and
        /// language pass through unchanged, even when null.
        /// </summary>
        protected override async Task GenerateAsyncCore(DocumentInfo document)
        {
            var body = new ManuscriptAnalysisRequest()
            {
                Text = document.Text,
                Document = document.Metadata,
                Style = document.Style ?? WritingStyleShared.SHORTSTORIES,
                DocumentType = document.DocumentType ?? 0,
                Language = document.Language
            };
            // The response is not read. Any exception from the post reaches whoever awaits this
            // method.
            await PwaApiFactory.ManuscriptAnalysisApi().PostAsync(body);
        }

        /// <summary>
        /// TryAgain and ErrorToDismiss show the same error text. Any state without a case falls
        /// through to null, so the caller must handle a missing body.
        /// </summary>
        protected override FlowDocument GetBody(StoryEditIntroPopupState state)
        {
            switch (state)
            {
                case StoryEditIntroPopupState.HasCredits:
                    return GetBody_HasCredits();
                case StoryEditIntroPopupState.NoCreditsFree:
                    return GetBody_NoCreditsFree();
                case StoryEditIntroPopupState.NoCreditsPremium:
                    return GetBody_NoCreditsPremium();
                case StoryEditIntroPopupState.TryAgain:
                case StoryEditIntroPopupState.ErrorToDismiss:
                    return GetBody_Error();
                case StoryEditIntroPopupState.EmptyDocument:
                    return GetBody_EmptyDocument();
            }

            return null;
        }

        /// <summary>
        /// Each call builds a new element tree. A WPF element can have only one parent, so a fresh
        /// tree can go into any viewer without being detached first. The first item's icon takes a
        /// plain string as its tooltip, and the third takes a ToolTipListContent.
        /// </summary>
        private FlowDocument GetBody_HasCredits()
        {
            return new FlowDocument()
            {
                Blocks =
                {
                    new List()
                    {
                        ListItems =
                        {
                            new ListItem(
                                new Paragraph
                                {
                                    Inlines =
                                    {
                                        new Run("We recommend that your manuscript is "),
                                        new Run("4,000 words or longer") { FontWeight = FontWeights.SemiBold },
                                        new Run(" and includes "),
                                        new Run("chapter titles") { FontWeight = FontWeights.SemiBold },
                                        new Run(". "),
                                        CreateIcon("Numbered titles such as “Chapter 4” work best. For best results, we recommend not to use headings for individual scenes or subsections if you use another format.")
                                    }
                                }),
                            new ListItem(
                                new Paragraph
                                {
                                    Inlines =
                                    {
                                        new Run("Running a new analysis costs "),
                                        new Run("1 credit") { FontWeight = FontWeights.SemiBold },
                                        new Run(". ")
                                    }
                                }),
                            new ListItem(
                                new Paragraph
                                {
                                    Inlines =
                                    {
                                        new Run("Content restrictions apply. "),
                                        CreateIcon(GetToolTip_ContentRestrictions())
                                    }
                                }),
                        }
                    },
                }
            };
        }

        /// <summary>
        /// Shown to a user with no credits on the free tier. It is a lead-in paragraph followed by
        /// three plain bullets, with no icons.
        /// </summary>
        private FlowDocument GetBody_NoCreditsFree()
        {
            return new FlowDocument()
            {
                Blocks =
                {
                    new Paragraph { Inlines = { new Run("Upgrading to Premium will get you:") } },
                    new List()
                    {
                        ListItems =
                        {
                            new ListItem(new Paragraph(new Run("One free Manuscript Analysis"))),
                            new ListItem(new Paragraph(new Run("Up to 40% off all additional credit purchases"))),
                            new ListItem(new Paragraph(new Run("All the features and benefits of Premium plans"))),
                        }
                    },
                }
            };
        }


        /// <summary>
        /// Shown to a Premium user with no credits. It states the one-credit cost in semibold, then
        /// lists what more credits buy.
        /// </summary>
        private FlowDocument GetBody_NoCreditsPremium()
        {
            return new FlowDocument()
            {
                Blocks =
                {
                    new Paragraph { Inlines = { new Run("It costs "),  new Run("1 credit") { FontWeight = FontWeights.SemiBold }, new Run(" to run a Manuscript Analysis.")  } },
                    new Paragraph { Inlines = { new Run("Get more credits for:") } },
                    new List()
                    {
                        ListItems =
                        {
                            new ListItem(new Paragraph(new Run("Comprehensive analysis of your plot, characters, settings, competitive positioning, and more"))),
                            new ListItem(new Paragraph(new Run("Prioritized, actionable feedback on your manuscript's strengths and areas for improvement"))),
                        }
                    },
                }
            };
        }

        /// <summary>
        /// One body serves both error states. It tells the user that no credits were spent.
        /// </summary>
        private FlowDocument GetBody_Error()
        {
            return new FlowDocument(new Paragraph(new Run("We could not complete the analysis. Your credits have not been used. Please try again or contact support for more information.")));
        }

        /// <summary>
        /// Shown instead of running the analysis when the document has no text. It repeats the
        /// 4,000-word advice from the credits body.
        /// </summary>
        private FlowDocument GetBody_EmptyDocument()
        {
            return new FlowDocument(new Paragraph(new Run("Start writing, or paste your story here, before running Manuscript Analysis. The analysis works best on stories longer than 4,000 words.")));
        }

        /// <summary>
        /// The content-restriction notes are returned as list items for the tooltip, not as runs,
        /// so they appear only on hover over the icon.
        /// </summary>
        private ToolTipListContent GetToolTip_ContentRestrictions()
        {
            return new ToolTipListContent
            {
                ListItems = new[]
                {
                    "Analysis may fail on texts containing hate speech, harassment, and sexually explicit content. ",
                    "We will not process manuscripts that contain Child Sexual Abuse Material or Sensitive Personally Identifiable Information.",
                    "In both cases, no credits will be used."
                }
            };
        }

        /// <summary>
        /// Takes the tooltip as object, so either a string or a ToolTipListContent can be passed.
        /// </summary>
        private InlineUIContainer CreateIcon(object toolTip)
        {
            var icon = new Icon { Symbol = Symbol.QuestionCircle, ToolTip = toolTip };
            // A zero initial delay makes the tooltip open as soon as the pointer reaches the icon,
            // with no hover wait.
            ToolTipService.SetInitialShowDelay(icon, 0);
            // InlineUIContainer lets a UI element sit inside a paragraph's inline flow. Center
            // baseline alignment keeps the icon level with the middle of the surrounding text.
            return new InlineUIContainer(icon) { BaselineAlignment = BaselineAlignment.Center };
        }

    }

}
