/*
 * Holds one slot of a group graph: a label, a numeric value and a colour code, plus a click
 * command that highlights issues in the document. A slot with a non-empty TagId highlights that
 * single tag, and one without it highlights every tag whose Subcategory equals SubCategory. The
 * command reaches the analysis view model and the highlight methods by walking slot → graph →
 * sidebar item → sidebar view model. The ranges are looked up on the first successful click and
 * cached, and they are registered with the sidebar view model once. Each later click clears all
 * highlights, marks the cached ranges, optionally scrolls and forces a redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using PRITENO.UI;
using MelmeFen.Office;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using PRITENOUtils.SDK;

namespace BrideDor.ViewModels.Sidebar
{
    public class SidebarItemGraphSlotViewModel : ViewModelBase
    {
        private SidebarItemGraphViewModel _parent;
        /// <summary>
        /// Upper bound, in characters, on the summed length of a subcategory's ranges; it starts at
        /// 30000 and has no public setter.
        /// </summary>
        private int _maxTotalSelectionLength = 30000;
        private string _tagId;
        private string _subCategory;
        /// <summary>
        /// Cache for subcategory mode: null means not yet computed or that the last attempt went
        /// over the length limit, and an empty list means no tag matched.
        /// </summary>
        private List<IOfficeRange> _tagRangesByCat;
        private string _label = "";
        private string _colorCode = "";
        private double _value;
        private ICommand _cmdSelectTag;

        /// <summary>
        /// Without a parent, the lookup of the analysis view model hits null, so the click command
        /// quietly does nothing.
        /// </summary>
        public SidebarItemGraphSlotViewModel(bool canScrollIntoView, SidebarItemGraphViewModel parent = null)
        {
            _canScrollIntoView = canScrollIntoView;
            Parent = parent;
        }

        /// <summary>
        /// Change notifications for CmdSelectTag let bindings re-read the command; the command
        /// object itself is built once and reads the current TagId, SubCategory and Parent each
        /// time it runs.
        /// </summary>
        private SidebarItemGraphViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;

                RaisePropertyChanged(nameof(CmdSelectTag));
                RaisePropertyChanged();
            }
        }

        public string TagId { get => _tagId; internal set
        {
            if (string.Equals(_tagId, value))
            {
                return;
            }

            _tagId = value;
            
            RaisePropertyChanged(nameof(CmdSelectTag));
            RaisePropertyChanged();
        }}

        public string SubCategory { get => _subCategory; internal set
        {
            if (string.Equals(_subCategory, value))
            {
                return;
            }

            _subCategory = value;
            
            RaisePropertyChanged(nameof(CmdSelectTag));
            RaisePropertyChanged();
        }}

        public int MaxTotalSelectionLength
        {
            get => _maxTotalSelectionLength;

            private set
            {
                if (_maxTotalSelectionLength == value)
                {
                    return;
                }

                _maxTotalSelectionLength = value;
                
                RaisePropertyChanged(nameof(CmdSelectTag));
                RaisePropertyChanged();
            }
        }

        public string Label
        {
            get => _label;

            set
            {
                if (string.Equals(_label, value))
                {
                    return;
                }

                _label = value;
                RaisePropertyChanged();
            }
        }

        public double Value
        {
            get => _value;

            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                RaisePropertyChanged();
            }
        }

        public string ColorCode
        {
            get => _colorCode;

            set
            {
                if (string.Equals(_colorCode, value))
                {
                    return;
                }

                _colorCode = value;
                
                RaisePropertyChanged(nameof(ColorRGB));
                RaisePropertyChanged();
            }
        }

        public int ColorRGB
        {
            get => SdkUtils.ParseColorCode(ColorCode);

            set
            {
                if (ColorRGB == value)
                {
                    return;
                }

                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Created lazily on first read. TagId "abc" selects single-tag mode, while a null or empty
        /// TagId falls back to subcategory mode.
        /// </summary>
        public ICommand CmdSelectTag => _cmdSelectTag ?? (_cmdSelectTag = new DelegateCommand(x =>
        {
            if ((TagId ?? "").Length > 0)
            {
                OpSelectByTagId();
            }
            else
            {
                OpSelectByCat();                
            }
        }));

        private void OpSelectByTagId()
        {
            // Any missing link in the parent chain ends the click without error or highlight.
            var avm = Parent?.Parent?.ParentViewModel?.AnalysisViewModel;

            if (avm == null)
            {
                return;
            }
            
            if (!ComputeRangeById(avm))
            {
                return;
            }

            // Clearing first leaves only this slot's range highlighted, not the ranges of
            // previously clicked slots.
            Parent?.Parent?.ParentViewModel?.UnmarkAllHighlights();
            Parent?.Parent?.ParentViewModel?.MarkHighlight(_tagRangeByTagId);

            if (_canScrollIntoView)
            {
                _tagRangeByTagId?.ScrollIntoView();
            }
            
            // The redraw makes the new highlight marks visible.
            avm.ForceRedraw();
        }

        /// <summary>
        /// Cached range for single-tag mode; once non-null it is reused even if TagId changes
        /// later.
        /// </summary>
        private IOfficeRange _tagRangeByTagId;
        private readonly bool _canScrollIntoView;

        private static readonly Color _defaultHighlightColor =
            Color.FromArgb(255, 160, 215, 248);
        
        /// <summary>
        /// On the first call it takes the first tag whose Id equals TagId and registers that tag's
        /// range with the sidebar before caching it. The method returns true only when a range is
        /// cached. A missing tag or a null range leaves the cache empty, so the next click searches
        /// again.
        /// </summary>
        private bool ComputeRangeById(AnalysisViewModelBase avm)
        {
            if (_tagRangeByTagId == null)
            {
                var tag = avm.SdkTags.Where(y => y.Id == TagId).FirstOrDefault();

                if (tag == null)
                {
                    return false;
                }

                var startPos = tag.StartPos;
                var endPos = tag.EndPos;
                var range = tag.Range;

                if (range != null)
                {
                    // Plain member access is reached only from OpSelectByTagId, after it has found
                    // this whole parent chain non-null.
                    Parent.Parent.ParentViewModel.RegisterHighlight(range);
                }

                _tagRangeByTagId = range;
            }

            return _tagRangeByTagId != null;
        }

        private void OpSelectByCat()
        {
            var avm = Parent?.Parent?.ParentViewModel?.AnalysisViewModel;

            if (avm == null)
            {
                return;
            }

            if (!ComputeRangesByCat(avm))
            {
                return;
            }

            // Highlights are cleared before the length check, so a category that is too long ends
            // with nothing highlighted.
            Parent?.Parent?.ParentViewModel?.UnmarkAllHighlights();

            // Measures the cached ranges' current start and end rather than the tag positions used
            // when caching, and a null range counts as zero. Example: three ranges of 12000
            // characters total 36000, which is over 30000, so nothing is marked.
            if (_tagRangesByCat.Sum(x => (x?.GetEnd() ?? 0) - (x?.GetStart() ?? 0)) > MaxTotalSelectionLength)
            {
                return;
            }

            foreach (var t in _tagRangesByCat)
            {
                Parent?.Parent?.ParentViewModel?.MarkHighlight(t);
            }

            if (_canScrollIntoView)
            {
                // Only the first range in the list is scrolled to.
                _tagRangesByCat?.FirstOrDefault()?.ScrollIntoView();
            }

            avm.ForceRedraw();
        }

        /// <summary>
        /// Runs its body only while the cache is null. It first sums EndPos − StartPos over all
        /// matching tags and stops as soon as the running total passes the limit: with a limit of
        /// 30000 and tags of 10000, 15000 and 8000, the total reaches 33000 at the third tag. The
        /// cache is then reset to null and false is returned. When no tag matches, the empty list
        /// stays cached, so later clicks return false without scanning again.
        /// </summary>
        private bool ComputeRangesByCat(AnalysisViewModelBase avm)
        {
            var totalSelectionLength = 0;
            
            if (_tagRangesByCat == null)
            {
                _tagRangesByCat = new List<IOfficeRange>();
                var tags = avm.SdkTags.Where(y => y.Subcategory == SubCategory).ToList();
                
                if (!tags.Any())
                {
                    return false;
                }

                var tagsCount = tags.Count;

                for (var i = 0; i < tagsCount; i++)
                {
                    var t = tags[i];
                    var startPos = t.StartPos;
                    var endPos = t.EndPos;

                    totalSelectionLength += endPos - startPos;
                    
                    if (totalSelectionLength > MaxTotalSelectionLength)
                    {
                        _tagRangesByCat = null;
                        return false;
                    }
                }
                
                // Ranges are added and registered only after the whole set has passed the length
                // check, so a rejected set is never partly registered.
                for (var i = 0; i < tagsCount; i++)
                {
                    _tagRangesByCat.Add(tags[i].Range);                    
                    Parent?.Parent?.ParentViewModel?.RegisterHighlight(tags[i].Range);
                }
            }

            return _tagRangesByCat?.Count > 0;
        }
    }
}
