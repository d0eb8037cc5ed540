// Stand-in for the vendor SDK: models of the main-tones call; requests compare by value so a
// caller can reuse the last answer.
using System.Collections.Generic;
using System.Linq;

namespace TelroRia.SDK.Model
{
    public class GetMainTonesRequest
    {
        public GetMainTonesRequest(List<ParagraphStats> paragraphs = default)
        {
            Paragraphs = paragraphs;
        }

        public List<ParagraphStats> Paragraphs { get; set; }

        public override bool Equals(object obj) =>
            obj is GetMainTonesRequest other && (Paragraphs ?? new List<ParagraphStats>()).SequenceEqual(other.Paragraphs ?? new List<ParagraphStats>());

        public override int GetHashCode() => Paragraphs?.Count ?? 0;
    }

    public class GetMainTonesResponse
    {
        public List<ToneStat> MainTones { get; set; }
    }

    public class ParagraphStats
    {
        public ParagraphStats(int? start = default, int? end = default, List<ToneStat> stats = default)
        {
            Start = start;
            End = end;
            Stats = stats;
        }

        public int? Start { get; set; }
        public int? End { get; set; }
        public List<ToneStat> Stats { get; set; }

        public override bool Equals(object obj) =>
            obj is ParagraphStats other && Start == other.Start && End == other.End
            && (Stats ?? new List<ToneStat>()).SequenceEqual(other.Stats ?? new List<ToneStat>());

        public override int GetHashCode() => (Start ?? 0) ^ (Stats?.Count ?? 0);
    }

    public class ToneStat
    {
        public ToneStat(string statTypeString = default, double? value = default)
        {
            StatTypeString = statTypeString;
            Value = value;
        }

        public string StatTypeString { get; set; }
        public double? Value { get; set; }

        public override bool Equals(object obj) => obj is ToneStat other && StatTypeString == other.StatTypeString && Value == other.Value;

        public override int GetHashCode() => (StatTypeString ?? "").GetHashCode();
    }
}
