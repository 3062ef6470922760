/*
 * Tests merging a stored result, given as bytes, with a new count. The default merge is the speech
 * one, which ages Ls, caps counts and applies limits. Speller mode adds counts and keeps the later
 * Lst. The last tests cover SpellerNGramMerger's trim by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LMNGramCountGeneration.NGramCountProcessor;
using Xunit;

namespace LMNGramCountGeneration.Tests
{
    public class MergeTests
    {
        private readonly NGramCountHandler handler = new NGramCountHandler();

        /// <summary>
        /// Only the order of these two times matters: Earlier comes first. The trim test builds its
        /// other times by offsetting Later.
        /// </summary>
        private static readonly DateTimeOffset Earlier = new DateTimeOffset(2026, 11, 13, 8, 0, 0, TimeSpan.Zero);
        private static readonly DateTimeOffset Later = new DateTimeOffset(2026, 12, 13, 8, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Both helpers record one processed email, so every merged result here is expected to
        /// report 2.
        /// </summary>
        private static byte[] Stored(params Ngram[] ngrams)
        {
            return new NGramCountResult(1, ngrams.ToList()).GetBytes();
        }

        private static NGramCountResult Counted(params Ngram[] ngrams)
        {
            return new NGramCountResult(1, ngrams.ToList());
        }

        private static Ngram Find(INgram result, string token)
        {
            return ((NGramCountResult)result).NgramCountList.Single(ng => ng.T == token);
        }

        [Fact]
        public void SpeechMergeAddsCapsAgesAndDropsStaleAndHigherOrders()
        {
            var config = this.handler.CreateDefaultConfig();
            config.MaxOrder = 2;
            config.MaxCount = 10;
            config.MaxLastSeen = 2;
            // Trace: "a" gets 7+5=12 and is capped at MaxCount 10, and its Ls resets to 0. Unseen
            // "b" ages to Ls 2 and stays, since it equals MaxLastSeen. "x y" ages to 3 and is
            // dropped. "a b c" exceeds MaxOrder. The assertion expects a discard count of 1.
            var stored = Stored(new Ngram(1, "a", 7, 0), new Ngram(1, "b", 1, 1), new Ngram(2, "x y", 1, 2), new Ngram(3, "a b c", 1, 0));

            var merged = (NGramCountResult)this.handler.MergeNgrams(stored, Counted(new Ngram(1, "a", 5, 0), new Ngram(1, "n", 1, 0)), config);

            Assert.Equal(new[] { "a", "b", "n" }, merged.NgramCountList.Select(ng => ng.T).OrderBy(t => t));
            Assert.Equal(10U, Find(merged, "a").C);
            Assert.Equal(0, Find(merged, "a").Ls);
            Assert.Equal(2, Find(merged, "b").Ls);
            Assert.Equal(1, merged.TotalNGramsDiscarded);
            Assert.Equal(2UL, merged.ProcessedEmailCount);
        }

        [Fact]
        public void SpeechMergeOverLimitKeepsMostRecentlySeen()
        {
            var config = this.handler.CreateDefaultConfig();
            config.MaxNgramLimit = 2;
            // After merging there are four n-grams: "a b" aged to 1, "c d" aged to 4, and new "e
            // f" and "u". Only "c d", the one seen longest ago, is dropped, and three remain.
            var stored = Stored(new Ngram(2, "a b", 1, 0), new Ngram(2, "c d", 1, 3));

            var merged = (NGramCountResult)this.handler.MergeNgrams(stored, Counted(new Ngram(2, "e f", 1, 0), new Ngram(1, "u", 1, 0)), config);

            Assert.True(merged.MaxNGramLimitExceeded);
            Assert.Equal(new[] { "a b", "e f", "u" }, merged.NgramCountList.Select(ng => ng.T).OrderBy(t => t));
            Assert.Equal(1, merged.TotalNGramsDiscarded);
        }

        [Fact]
        public void SpeechMergeAppliesCutOffs()
        {
            var config = this.handler.CreateDefaultConfig();
            // Order 2 needs a count of 3. "a b" reaches 1+1=2 and is removed, while "c d" with 5
            // stays.
            config.CutOffs = new[] { 0, 3 };
            var stored = Stored(new Ngram(2, "a b", 1, 0), new Ngram(2, "c d", 5, 0));

            var merged = (NGramCountResult)this.handler.MergeNgrams(stored, Counted(new Ngram(2, "a b", 1, 0)), config);

            Assert.Equal(new[] { "c d" }, merged.NgramCountList.Select(ng => ng.T));
            Assert.Equal(1, merged.TotalNGramsDiscarded);
        }

        [Fact]
        public void SpeechMergeWithConstructorConfigKeepsStoredCounts()
        {
            // Built with the constructor instead of CreateDefaultConfig. Stored counts still add
            // up: "hello" gets 2, unseen "world" ages to Ls 1, and nothing is discarded.
            var config = new NGramProviderConfig(2, uint.MaxValue, -1, 50000, 0, 5, 1000);
            var stored = Stored(new Ngram(1, "hello", 1, 0), new Ngram(1, "world", 1, 0));

            var merged = (NGramCountResult)this.handler.MergeNgrams(stored, Counted(new Ngram(1, "hello", 1, 0), new Ngram(1, "again", 1, 0)), config);

            Assert.Equal(2U, Find(merged, "hello").C);
            Assert.Equal(1, Find(merged, "world").Ls);
            Assert.Equal(0, merged.TotalNGramsDiscarded);
        }

        [Fact]
        public void SpellerTrimOverLimitKeepsOnlyTheBreachingDate()
        {
            // With a limit of 1 the unigram is expected to stay regardless of its time. Among the
            // bigrams, only those on the same calendar day as the newest one are kept: "newest"
            // and "same date". "day before" and "old" are dropped.
            var ngrams = new List<Ngram>
            {
                new Ngram(1, "unigram", 1, 0, Later.AddHours(3)),
                new Ngram(2, "old", 1, 0, Earlier),
                new Ngram(2, "newest", 1, 0, Later.AddHours(2)),
                new Ngram(2, "day before", 1, 0, Later.AddDays(-1)),
                new Ngram(2, "same date", 1, 0, Later)
            };

            var kept = new SpellerNGramMerger().RemoveExtraNGrams(ngrams, 1);

            Assert.Equal(new[] { "newest", "same date", "unigram" }, kept.Select(ng => ng.T).OrderBy(t => t));
        }

        [Fact]
        public void SpellerMergeAddsCountsAndKeepsLaterTime()
        {
            var config = this.handler.CreateDefaultConfig();
            var stored = Stored(new Ngram(2, "a b", 2, 0, Later), new Ngram(2, "c d", 1, 0, Earlier));

            // Counts add (2+3=5), and Lst takes the later of the two times whichever side holds
            // it. A null new result throws ApplicationException.
            var merged = this.handler.MergeNgrams(stored, Counted(new Ngram(2, "a b", 3, 0, Earlier), new Ngram(2, "c d", 1, 0, Later)), config, NormalizerType.Speller);

            Assert.Equal(5U, Find(merged, "a b").C);
            Assert.Equal(Later, Find(merged, "a b").Lst);
            Assert.Equal(Later, Find(merged, "c d").Lst);
            Assert.Throws<ApplicationException>(() => this.handler.MergeNgrams(stored, null, config, NormalizerType.Speller));
        }
    }
}
