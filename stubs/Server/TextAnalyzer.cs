// Stand-in for the vendor's web API server: the text checks it runs. Tags come from the text
// itself: a word written twice in a row, a word echoed close by, a long sentence, a doubled space.
// Each rule has one help article; the statistics give counts, syllables and word-list tones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public class TextAnalyzer
    {
        public const string Grammar = "grammar", Style = "style", Repeats = "repeats";
        public const int LongSentenceWords = 25, EchoDistance = 150, EchoMinLength = 5;

        private static readonly Regex WordPattern = new Regex(@"\p{L}[\p{L}'’-]*", RegexOptions.Compiled);
        private static readonly HashSet<string> CommonWords = new HashSet<string>(
            ("the a an and or but if of to in on at by for with from as is are was were be been it its this that these those " +
             "i you he she we they me him her us them my your his our their not no so do does did have has had will would can could " +
             "should there here what which who when where why how all any some than then too very just also into about over out up")
            .Split(' '), StringComparer.OrdinalIgnoreCase);

        /// <summary>The rules checked here (the readability goal's too), each with its help article; the article id is the place in this list plus one.</summary>
        public static readonly (string HelpId, string Title, string Body)[] Rules =
        {
            ("doubledword", "Doubled word", "The same word twice in a row, with only spaces between, whatever its case (\"the The\"). " +
                "It is almost always a slip: delete one of them."),
            ("repeatedword", "Repeated word", $"A word of {EchoMinLength} letters or more, other than the most common words, used again " +
                $"within {EchoDistance} characters of its last use. Close echoes catch the reader's ear: use another word, a pronoun, or recast the sentence."),
            ("longsentence", "Long sentence", $"A sentence of more than {LongSentenceWords} words. Long sentences are hard to follow: " +
                "split it where the thought turns, or cut words that add nothing."),
            ("doublespace", "Double space", "Two or more spaces in a row. One space is enough; the suggestion puts a single space in their place."),
            ("readability", "Readability", "The grade level of the text: 0.39 × words per sentence + 11.8 × syllables per word − 15.59, " +
                "about the years of school a reader needs to follow it. Shorter sentences and shorter words lower it. " +
                "Each document type sets the highest grade it aims for."),
        };

        /// <summary>Words that carry each tone; a paragraph's tone is the share of its words in the list, per 100 words.</summary>
        private static readonly Dictionary<string, HashSet<string>> ToneWords = new Dictionary<string, string>
        {
            ["TonePoliteness"] = "please thank thanks kindly appreciate appreciated grateful sorry welcome",
            ["ToneConfidence"] = "will certainly definitely sure clearly confident know always must",
            ["TonePositivity"] = "good great excellent wonderful happy glad pleased love best success",
            ["ToneNegativity"] = "bad poor wrong failed failure problem worst unfortunately never hate",
            ["ToneJoy"] = "joy delighted thrilled excited celebrate fun laugh happy",
            ["ToneSadness"] = "sad unhappy miss lost grief alone cry tears",
            ["ToneAnger"] = "angry furious annoyed outrageous unacceptable rage",
            ["ToneFear"] = "afraid scared worried fear anxious nervous danger",
        }.ToDictionary(p => p.Key, p => new HashSet<string>(p.Value.Split(' '), StringComparer.OrdinalIgnoreCase));

        public static long ArticleOf(string helpId) => Array.FindIndex(Rules, r => r.HelpId == helpId) + 1;

        /// <summary>Syllables of a word: its runs of vowels, less a silent final e (not in "-le"), at least one.</summary>
        public static int Syllables(string word)
        {
            var w = word.ToLowerInvariant();
            var count = Regex.Matches(w, "[aeiouy]+").Count;
            if (count > 1 && w.EndsWith("e") && !w.EndsWith("le"))
                count--;
            return Math.Max(1, count);
        }

        public TextAnalyzer(string text)
        {
            Text = text ?? "";
            Words = WordPattern.Matches(Text).Cast<Match>().Select(m => new Span(m.Index, m.Index + m.Length - 1, m.Value)).ToList();
            Sentences = SplitSentences(Text, 0, Text.Length);
            Paragraphs = SplitParagraphs(Text);
        }

        public string Text { get; }
        public List<Span> Words { get; }
        public List<Span> Sentences { get; }
        public List<Span> Paragraphs { get; }

        public static bool IsCommon(string word) => CommonWords.Contains(word);

        /// <summary>A run of text; End is the index of its last character.</summary>
        public class Span
        {
            public Span(int start, int end, string text)
            {
                Start = start;
                End = end;
                Text = text;
            }

            public int Start { get; }
            public int End { get; }
            public string Text { get; }
        }

        public List<ExternalTag> Tags(ICollection<string> reports, ICollection<string> ignores)
        {
            var tags = new List<ExternalTag>();
            bool Wanted(string report) => reports == null || reports.Count == 0 || reports.Contains(report)
                                          || (report == Grammar && reports.Contains("grammarheavy"));
            bool Ignored(string word) => ignores != null && ignores.Contains(word, StringComparer.OrdinalIgnoreCase);

            for (var i = 1; i < Words.Count; i++)
            {
                var previous = Words[i - 1];
                var word = Words[i];
                var between = Text.Substring(previous.End + 1, word.Start - previous.End - 1);
                if (Ignored(word.Text))
                    continue;
                if (string.Equals(previous.Text, word.Text, StringComparison.OrdinalIgnoreCase) && between.Trim().Length == 0)
                {
                    if (Wanted(Grammar))
                        tags.Add(Tag(Grammar, "Doubled word", "doubledword", previous.Start, word.End,
                            $"\"{word.Text}\" is written twice.", previous.Text, "red"));
                    continue;
                }
                if (word.Text.Length < EchoMinLength || IsCommon(word.Text) || !Wanted(Repeats))
                    continue;
                var echo = Words.Take(i).LastOrDefault(w => string.Equals(w.Text, word.Text, StringComparison.OrdinalIgnoreCase));
                if (echo != null && word.Start - echo.End <= EchoDistance)
                    tags.Add(Tag(Repeats, "Repeated word", "repeatedword", word.Start, word.End,
                        $"\"{word.Text}\" was used {word.Start - echo.End} characters earlier.", null, "yellow"));
            }

            if (Wanted(Style))
                foreach (var sentence in Sentences)
                {
                    var count = WordsIn(sentence).Count;
                    if (count > LongSentenceWords)
                        tags.Add(Tag(Style, "Long sentence", "longsentence", sentence.Start, sentence.End,
                            $"This sentence has {count} words. Consider splitting it.", null, "blue"));
                }

            if (Wanted(Grammar))
                foreach (Match m in Regex.Matches(Text, " {2,}"))
                    tags.Add(Tag(Grammar, "Double space", "doublespace", m.Index, m.Index + m.Length - 1,
                        "More than one space.", " ", "red"));

            tags = tags.OrderBy(t => t.StartPos).ToList();
            for (var i = 0; i < tags.Count; i++)
                tags[i].Id = "tag" + (i + 1);
            return tags;
        }

        private ExternalTag Tag(string report, string category, string helpId, int start, int end, string hint, string suggestion, string color)
        {
            var text = Text.Substring(start, end - start + 1);
            return new ExternalTag
            {
                StartPos = start,
                EndPos = end,
                Report = report,
                Category = category,
                Subcategory = category,
                Hint = hint,
                Suggestions = suggestion == null ? new List<string>() : new List<string> { suggestion },
                HelpId = helpId,
                HelpArticleId = ArticleOf(helpId),
                HashId = Hash(report + "|" + helpId + "|" + text.ToLowerInvariant()).ToString(),
                RealtimeCategory = report == Grammar ? "Grammar" : "Style",
                RealtimeColor = color,
                AllowsOverlaps = report != Grammar,
                Invisible = false
            };
        }

        public List<Span> WordsIn(Span span) => Words.Where(w => w.Start >= span.Start && w.End <= span.End).ToList();

        public ExternalTextStats Stats()
        {
            return new ExternalTextStats
            {
                ForDocument = StatsOf(new Span(0, Text.Length - 1, Text)),
                ByParagraph = Paragraphs.Select(StatsOf).ToList()
            };
        }

        private List<ExternalTextStat> StatsOf(Span span)
        {
            var sentences = Sentences.Where(s => s.Start >= span.Start && s.End <= span.End).ToList();
            var words = WordsIn(span);
            return new List<ExternalTextStat>
            {
                Stat("WordCount", words.Count),
                Stat("SentenceCount", sentences.Count),
                Stat("CharacterCount", span.Text.Length),
                Stat("SyllableCount", words.Sum(w => Syllables(w.Text))),
                new ExternalTextStat
                {
                    StatTypeString = "SentenceLength",
                    Values = sentences.Select(s => (double?)WordsIn(s).Count).ToList(),
                    RealtimeTagsCategories = new List<string> { "Style" }
                }
            }.Concat(ToneWords.Select(t => Stat(t.Key, words.Count == 0 ? 0 : words.Count(w => t.Value.Contains(w.Text)) * 100.0 / words.Count))).ToList();
        }

        private static ExternalTextStat Stat(string name, double value) =>
            new ExternalTextStat { StatTypeString = name, Values = new List<double?> { value }, RealtimeTagsCategories = new List<string>() };

        /// <summary>Occurrences of each word, most frequent first.</summary>
        public List<KeyValuePair<string, int>> Frequencies(Func<string, string> normalise, bool removeCommon) =>
            Words.Where(w => !removeCommon || !IsCommon(w.Text))
                .GroupBy(w => normalise(w.Text))
                .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
                .OrderByDescending(p => p.Value).ThenBy(p => p.Key, StringComparer.Ordinal)
                .ToList();

        private static List<Span> SplitParagraphs(string text)
        {
            var result = new List<Span>();
            foreach (Match m in Regex.Matches(text, @"[^\r\n]+"))
                if (m.Value.Trim().Length > 0)
                    result.Add(new Span(m.Index, m.Index + m.Length - 1, m.Value));
            return result;
        }

        private static List<Span> SplitSentences(string text, int from, int to)
        {
            var result = new List<Span>();
            foreach (Match m in Regex.Matches(text.Substring(from, to - from), @"[^.!?\r\n]+(?:[.!?]+[""'”’)]*|(?=[\r\n])|$)"))
            {
                var value = m.Value;
                var lead = value.Length - value.TrimStart().Length;
                var trimmed = value.Trim();
                if (trimmed.Length > 0 && WordPattern.IsMatch(trimmed))
                    result.Add(new Span(from + m.Index + lead, from + m.Index + lead + trimmed.Length - 1, trimmed));
            }
            return result;
        }

        private static long Hash(string s)
        {
            unchecked
            {
                ulong h = 14695981039346656037;
                foreach (var c in s)
                    h = (h ^ c) * 1099511628211;
                return (long)(h >> 1);
            }
        }
    }
}
