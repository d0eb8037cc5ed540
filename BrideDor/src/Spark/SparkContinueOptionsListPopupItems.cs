/*
 * Supplies the items the options list binds to and the event args raised when one is clicked. The
 * view model builds the list from its mode: Full gives the edit group and then the continue group,
 * ContinueLegacy gives only the continue group, and any other mode gives an empty list. Changing
 * Mode refills the same collection inside a bulk operation, so ListItems keeps returning one
 * instance. Each action item pairs a kind and a template name with an icon, label and description.
 * The manager sends the template name with the user's text when the item is picked.
 */
using System.Collections.Generic;
using BrideDor.Rephrase;
using MelmeFen.Utils;
using PRITENO.UI;

namespace BrideDor.Spark;

/// <summary>
/// Carries the clicked action item; the manager reads its TemplateName and Name.
/// </summary>
public record SparkOptionsListItemClickEventArgs(ActionListActionItem Item);

public class SparkOptionsListViewModel : GalaSoft.MvvmLight.ViewModelBase
{
    /// <summary>
    /// Created once in the constructor and only refilled after that, so the bound ItemsSource never
    /// changes instance.
    /// </summary>
    private readonly BulkObservableCollection<ActionListItem> _items;
    private SparksOptionsListMode _mode;

    /// <summary>
    /// Mode is assigned before _items exists, so the setter's rebuild is skipped here and the
    /// constructor fills the collection from the stored mode.
    /// </summary>
    public SparkOptionsListViewModel(SparksOptionsListMode mode = SparksOptionsListMode.Full)
    {
        Mode = mode;
        _items = new BulkObservableCollection<ActionListItem>(GetListItems());
    }

    public SparksOptionsListMode Mode
    {
        get => _mode;
        set
        {
            // Setting the current mode does nothing: no rebuild and no PropertyChanged, so the
            // list's selection and scroll are not reset.
            if (_mode == value)
            {
                return;
            }

            _mode = value;
            // Items are rebuilt before PropertyChanged is raised, so listeners reacting to Mode
            // see the new list.
            OnModeChanged();
            RaisePropertyChanged(nameof(Mode));
        }
    }

    public IReadOnlyList<ActionListItem> ListItems => _items;

    private void OnModeChanged()
    {
        // Null only while the constructor is still running.
        if (_items is not null)
        {
            // Clears and refills within one bulk operation on the same collection, so the binding
            // keeps its source.
            using (_items.BeginBulkOperation())
            {
                _items.Clear();
                foreach (ActionListItem item in GetListItems())
                {
                    _items.Add(item);
                }
            }
        }
    }

    private IEnumerable<ActionListItem> GetListItems()
    {
        var items = new List<ActionListItem>();
        // Order matters: the edit group comes first and the continue group after, each led by its
        // header.
        if (Mode == SparksOptionsListMode.Full)
        {
            items.AddRange(GetEditItems());
        }

        // Both Full and ContinueLegacy include the continue group. ContinueLegacy yields 14
        // entries (a header and 13 actions), and Full yields the 11 edit entries followed by those
        // 14, 25 in all.
        if (Mode is SparksOptionsListMode.Full or SparksOptionsListMode.ContinueLegacy)
        {
            items.AddRange(GetContinueItems());
        }

        return items;
    }

    /// <summary>
    /// Each action's second argument is the template name sent with the request and recorded in the
    /// usage event. Kind Edit makes a click count as rephrase.
    /// </summary>
    private IEnumerable<ActionListItem> GetEditItems()
    {
        return new ActionListItem[]
        {
            new ActionListGroupHeaderItem("EDIT"),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "IMPROVE_READABILITY",
                Symbol.Book,
                "Readability",
                "Suggests edits to improve the clarity and readability.",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "IMPROVE_FLUENCY",
                Symbol.Flex,
                "Fluency",
                "Suggests improvements to fluency",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "IMPROVE_TRANSITIONS",
                Symbol.NextGroup,
                "Transitions",
                "Suggests edits to improve the structure and use of transitional phrases.",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "IMPROVE_SENSORY",
                Symbol.Sight,
                "Sensory",
                "Suggests edits to add sensory details to engage your reader more.",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "SUMMARY",
                Symbol.Summarize,
                "Summarize",
                "Suggests a short summary of the text that you’ve selected.",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "EXPAND",
                Symbol.NoteAdd,
                "Expand from notes",
                "Suggests a longer and fully grammatical version of a set of notes or bullet points.",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "TRANSFORM_FIRST_PERSON",
                Symbol.FirstPerson,
                "Make 1st person",
                "Rewrites in the first person",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "TRANSFORM_THIRD_PERSON",
                Symbol.ThirdPerson,
                "Make 3rd person",
                "Rewrites in the third person",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "TRANSFORM_PAST",
                Symbol.Revert,
                "Past tense",
                "Rewrites in the past tense",
                false),
            new ActionListActionItem(
                ActionItemKind.Edit,
                "TRANSFORM_PRESENT",
                Symbol.Present,
                "Present tense",
                "Rewrites in the present tense",
                false),
        };
    }

    /// <summary>
    /// The header carries a shortcut label shown beside it. Every action here is kind Continue, so
    /// its clicks are recorded as continue-rephrase.
    /// </summary>
    private IEnumerable<ActionListItem> GetContinueItems()
    {
        return new ActionListItem[]
        {
            new ActionListGroupHeaderItem("CONTINUE", "Alt+Shift+K")
            {
                // The separator appears only in Full mode, where this header follows the edit
                // group; in ContinueLegacy it is the first row.
                ShowSeparator = Mode == SparksOptionsListMode.Full
            },

            new ActionListActionItem(
                ActionItemKind.Continue,
                "COMPLETE",
                Symbol.Flex,
                "Continue writing",
                "Continues your writing",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "ACTION_COMPLETE",
                Symbol.Action,
                "Action",
                "Continues your writing with some action",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "DIALOGUE_COMPLETE",
                Symbol.Dialogue,
                "Dialogue",
                "Continues your writing with some dialogue",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "EMOTION_COMPLETE",
                Symbol.Smile,
                "Emotion Detail",
                "Continues your writing with a description of the emotions of the scene",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "SENSORY_COMPLETE",
                Symbol.Sight,
                "Sensory Detail",
                "Continues your writing with a description of the sights, sounds, smells, and feeling",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "ANALOGY_COMPLETE",
                Symbol.Analogy,
                "Analogy",
                "Continues your argument with an analogy",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "COUNTER_COMPLETE",
                Symbol.Switch,
                "Counterargument",
                "Continues your writing with a counterargument",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "DEFINITION_COMPLETE",
                Symbol.Dictionary,
                "Definition",
                "Continues your writing with a definition",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "EMPHASIZE_COMPLETE",
                Symbol.Emphasize,
                "Emphasize",
                "Continues your writing by reemphasizing your point",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "EXAMPLE_COMPLETE",
                Symbol.MindMap,
                "Example",
                "Continues your writing by adding an example",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "EXPLAIN_COMPLETE",
                Symbol.Explanation,
                "Explanation",
                "Continues your writing with a detailed explanation",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "JOKE_COMPLETE",
                Symbol.Smile,
                "Joke",
                "Continues your writing with a witty sentence",
                false),

            new ActionListActionItem(
                ActionItemKind.Continue,
                "QUOTE_COMPLETE",
                Symbol.Quote,
                "Quote",
                "Continues your writing with a famous quote",
                false),
        };
    }
}
