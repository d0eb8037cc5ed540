/*
 * Edits the user's text patterns. UserPatternsViewModel owns the list. It wraps each pattern model
 * in a UserPatternViewModel and gives each one a callback that removes it from the list, plus the
 * shared category collection sorted by name. It returns the non-blank models through GetPatterns.
 * Each UserPatternViewModel edits its model through its setters and builds a warning when the
 * pattern holds wildcard characters or capital letters not escaped with a backslash. The
 * parameterless constructor leaves the list unset and AreLoaded false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelroRia.SDK.Model;
using MelmeFen.ViewModels;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using BrideDor.Resources;
using PRITENOServiceShared;

namespace BrideDor.ViewModels.SettingsPwa.UserPatternsVM {
    public class UserPatternsViewModel : ViewModelBase {
        /// <summary>
        /// Command behind AddPattern; appends a blank pattern row.
        /// </summary>
        private DelegateCommand _addPattern;

        public UserPatternsViewModel(UserPatternModel[] patterns, PatternCategoryModel[] categories) {
            // Sorted by name once here; every pattern row receives this same collection instance.
            Categories =
                new ObservableCollection<PatternCategoryModel>(categories.OrderBy(x => x.Name));
            Patterns =
                new ObservableCollection<UserPatternViewModel>(
                    patterns.Select(x => new UserPatternViewModel(x, RemovePattern, Categories)));
            // Built from the input array as loaded, before the blank placeholder row below can be
            // added.
            OldPatterns = patterns.ToList();

            _addPattern = new DelegateCommand(AddPatternExecute);

            // With no saved patterns, one blank row is added so the editor has a row to type into.
            // GetPatterns leaves it out while its text is blank.
            if (Patterns.Count == 0) {
                Patterns.Add(new UserPatternViewModel(new UserPatternModel(), RemovePattern, Categories));
            }

            SelectedPattern = Patterns.FirstOrDefault();

            AreLoaded = true;
        }

        public UserPatternsViewModel() {
            AreLoaded = false;
        }

        private void AddPatternExecute(object obj) {
            Patterns.Add(new UserPatternViewModel(new UserPatternModel(), RemovePattern, Categories));
        }

        /// <summary>
        /// Given to each row as its delete callback. Removing a row that is not in the list changes
        /// nothing.
        /// </summary>
        private void RemovePattern(UserPatternViewModel pattern) {
            Patterns.Remove(pattern);
        }

        public ICommand AddPattern {
            get { return _addPattern; }
        }

        private ObservableCollection<UserPatternViewModel> _patterns;
        private List<UserPatternModel> _oldPatterns;
        private UserPatternViewModel _selectedPattern;

        public ObservableCollection<UserPatternViewModel> Patterns {
            get { return _patterns; }
            set {
                if (Equals(_patterns, value)) {
                    return;
                }
                _patterns = value;
                RaisePropertyChanged("Patterns");
            }
        }

        public List<UserPatternModel> OldPatterns {
            get { return _oldPatterns; }
            set {
                if (Equals(_oldPatterns, value)) {
                    return;
                }
                _oldPatterns = value;
                RaisePropertyChanged("OldPatterns");
            }
        }

        public UserPatternViewModel SelectedPattern {
            get { return _selectedPattern; }
            set {
                if (Equals(_selectedPattern, value)) {
                    return;
                }
                _selectedPattern = value;
                RaisePropertyChanged("SelectedPattern");
            }
        }

        public ObservableCollection<PatternCategoryModel> Categories { get; private set; }

        /// <summary>
        /// Returns the models behind the rows, skipping any whose Pattern is null, empty or
        /// whitespace. Returns an empty array when the list was never built, as after the
        /// parameterless constructor.
        /// </summary>
        public UserPatternModel[] GetPatterns() {
            if (Patterns == null) {
                return new UserPatternModel[0];
            }
            return
                Patterns.Select(x => x.GetPattern()).Where(x => !string.IsNullOrWhiteSpace(x.Pattern)).ToArray();
        }

        private bool _areLoaded;

        public bool AreLoaded {
            get { return _areLoaded; }
            set {
                if (_areLoaded == value) {
                    return;
                }
                _areLoaded = value;
                // AreNotLoaded is derived from AreLoaded, so it is notified together with it.
                RaisePropertyChanged("AreNotLoaded");
                RaisePropertyChanged("AreLoaded");
            }
        }

        public bool AreNotLoaded {
            get { return !AreLoaded; }
        }
    }

    public class UserPatternViewModel : ViewModelBase {
        private readonly UserPatternModel _pattern;
        private readonly Action<UserPatternViewModel> _delete;
        private ICommand _deleteCommand;

        /// <summary>
        /// True only when GetUnescapedWildcardChars finds no unescaped wildcard character.
        /// </summary>
        public bool IsUnescapedWildcard {
            get { return GetUnescapedWildcardChars().Length == 0; }
        }

        /// <summary>
        /// Capitals take precedence: if any are found, only the capital letter message is returned
        /// and wildcards are not reported. The singular or plural word follows the count, and each
        /// character is quoted and joined. For example, 'H' and 'W' give the plural wording with
        /// 'H', 'W'. Returns an empty string when neither kind is found.
        /// </summary>
        public string UnescapedWarning {
            get {
                var capitals = new char[0];
                if (_pattern != null && _pattern.Pattern != null) {
                    capitals = GetUnescapedCapitals();
                }
                if (capitals.Length != 0) {
                    return string.Format(AppStrings.Your_pattern_contains_capital__0___1___If_you_want_to_use_a_capital_letter_then_place_a_backslash_____in_front_of_it_,
                        capitals.Length == 1 ? AppStrings.letter : AppStrings.letters,
                        string.Join(", ", capitals.Select(x => "'" + x + "'")));
                }
                var chars = GetUnescapedWildcardChars();
                if (chars.Length == 0) {
                    return string.Empty;
                }
                return
                    string.Format(
                        AppStrings.Your_pattern_contains_the_wildcard__0___1___If_you_want_to_use_a_plain_character_place_a_backslash_____in_front_,
                        chars.Length == 1 ? AppStrings.character : AppStrings.characters,
                        string.Join(", ", chars.Select(x => "'" + x + "'")));
            }
        }

        /// <summary>
        /// Each pair of backslashes is first replaced by two spaces, so an escaped backslash cannot
        /// escape the character after it. A wildcard counts as unescaped at the start or when not
        /// directly after a backslash. In a\? the '?' is escaped; a\\? becomes "a  ?" and '?' is
        /// reported. The HashSet reports each character once.
        /// </summary>
        public char[] GetUnescapedWildcardChars() {
            var chars = new HashSet<char>();
            if (_pattern != null && _pattern.Pattern != null) {
                var result = _pattern.Pattern.Replace("\\\\", "  ");
                for (int i = 0; i < result.Length; ++i) {
                    bool isSpecial = _wildcardChars.Contains(result[i]);
                    if (isSpecial) {
                        if (i == 0 || result[i - 1] != '\\') {
                            chars.Add(result[i]);
                        }
                    }
                }
            }
            return chars.ToArray();
        }

        /// <summary>
        /// Uses the same escape handling as GetUnescapedWildcardChars, but for uppercase letters.
        /// 'S' is skipped here because it is in the wildcard set and is reported there instead.
        /// </summary>
        public char[] GetUnescapedCapitals() {
            var chars = new HashSet<char>();
            if (_pattern != null && _pattern.Pattern != null) {
                var result = _pattern.Pattern.Replace("\\\\", "  ");
                for (int i = 0; i < result.Length; ++i) {
                    bool isSpecial = char.IsUpper(result[i]) && !_wildcardChars.Contains(result[i]);
                    if (isSpecial) {
                        if (i == 0 || result[i - 1] != '\\') {
                            chars.Add(result[i]);
                        }
                    }
                }
            }
            return chars.ToArray();
        }
        /// <summary>
        /// Characters treated as wildcards. This set includes uppercase 'S', which is why capital
        /// detection excludes members of this set.
        /// </summary>
        private char[] _wildcardChars = { '%', '&', '+', '=', '?', 'S', '!', '~', '.', '^', '#', '@', '*' };
        public UserPatternViewModel(UserPatternModel pattern, Action<UserPatternViewModel> delete, ObservableCollection<PatternCategoryModel> categories) {
            _pattern = pattern;
            _deleteCommand = new DelegateCommand(DeleteExecute);
            _delete = delete;
            Categories = categories;
            // A pattern with no category (null or 0) is given the category whose
            // InternalReportName matches the Name of a new HouseStyleReport. If categories are
            // null or none match, the category is left unset. This writes to the passed model
            // directly.
            if (pattern != null && (pattern.PatternCategoryId == null || pattern.PatternCategoryId == 0)) {
                string houseStyleReportName = new HouseStyleReport().Name;
                var category = Categories?.FirstOrDefault(x => x.InternalReportName == houseStyleReportName);
                if (category != null) {
                    pattern.PatternCategoryId = category.Id;
                }
            }
        }

        /// <summary>
        /// Hands this row to the owner's callback, which removes it from the list.
        /// </summary>
        private void DeleteExecute(object obj) {
            _delete.Invoke(this);
        }

        public ICommand DeleteCommand {
            get { return _deleteCommand; }
        }

        public string Pattern {
            get { return _pattern.Pattern; }
            set {
                if (value != _pattern.Pattern) {
                    _pattern.Pattern = value;
                }
                // Notifies even when the text is unchanged. It also notifies the wildcard flag and
                // warning, which are computed from the pattern, as well as AdviceMessage and
                // CategoryId.
                RaisePropertyChanged("IsUnescapedWildcard");
                RaisePropertyChanged("UnescapedWarning");
                RaisePropertyChanged("AdviceMessage");
                RaisePropertyChanged("CategoryId");
                RaisePropertyChanged("Pattern");
            }
        }

        public string AdviceMessage {
            get { return _pattern.AdviceMessage; }
            set {
                if (value != _pattern.AdviceMessage) {
                    _pattern.AdviceMessage = value;
                }
                RaisePropertyChanged("AdviceMessage");
            }
        }

        public long CategoryId {
            // A missing category reads as 0, the same value the constructor treats as unset.
            get { return _pattern.PatternCategoryId == null ? 0 : _pattern.PatternCategoryId.Value; }
            set {
                // Compares through the getter, so setting 0 while the category is null does
                // nothing and leaves it null.
                if (CategoryId == value) {
                    return;
                }
                if (value != _pattern.PatternCategoryId) {
                    _pattern.PatternCategoryId = value;
                }
                RaisePropertyChanged("CategoryId");
            }
        }

        public ObservableCollection<PatternCategoryModel> Categories { get; private set; }

        /// <summary>
        /// Returns the wrapped model; the owner's GetPatterns collects these and filters out blank
        /// patterns.
        /// </summary>
        public UserPatternModel GetPattern() {
            return _pattern;
        }
    }
}
