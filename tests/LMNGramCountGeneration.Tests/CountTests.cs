/*
 * xUnit tests of counting. Most go through NGramCountHandler.GetNgrams with the None normalizer,
 * which leaves punctuation and case in tokens. Others call NGramCountGenerator directly on
 * SentenceCount lists. Each test builds its own config, so a limit set in one test does not affect
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LMNGramCountGeneration.NGramCountProcessor;
using LMNGramCountGeneration.SentenceSegmentation;
using Xunit;

namespace LMNGramCountGeneration.Tests
{
    public class CountTests
    {
        private readonly NGramCountHandler handler = new NGramCountHandler();

        /// <summary>
        /// Internal so NormalizationTests can reuse it. MaxOrder 2 keeps the expected lists down to
        /// unigrams and bigrams.
        /// </summary>
        internal static NGramProviderConfig Config()
        {
            var config = new NGramCountHandler().CreateDefaultConfig();
            config.MaxOrder = 2;
            return config;
        }

        private NGramCountResult Count(IEnumerable<string> emails, NGramProviderConfig config)
        {
            return (NGramCountResult)this.handler.GetNgrams(emails, NormalizerType.None, config);
        }

        private static uint CountOf(NGramCountResult result, string token)
        {
            // Single throws if the token is missing or appears twice, so each lookup also checks
            // that counts were merged into one entry per token.
            return result.NgramCountList.Single(ng => ng.T == token).C;
        }

        [Fact]
        public void GetNgramsSumsSharedNgramsOverEmails()
        {
            // With None the period stays on the last word. So "Hello world." is a bigram that
            // appears once in each email and sums to 2.
            var result = this.Count(new[] { "Hello world. See you.", "Hello world. Bye now." }, Config());

            Assert.Equal(2UL, result.ProcessedEmailCount);
            Assert.Equal(2U, CountOf(result, "Hello world."));
            Assert.Equal(2U, CountOf(result, "Hello"));
            Assert.Equal(1U, CountOf(result, "See you."));
            // No entry may have an order above the configured MaxOrder of 2.
            Assert.DoesNotContain(result.NgramCountList, ng => ng.O > 2);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(6)]
        public void GetNgramsRefusesOrderOutsideOneToFive(int order)
        {
            var config = this.handler.CreateDefaultConfig();
            // Both 0 and 6 lie outside the accepted range of 1 to 5, so each is expected to throw
            // ApplicationException.
            config.MaxOrder = order;

            Assert.Throws<ApplicationException>(() => this.handler.GetNgrams(new[] { "Hello world." }, NormalizerType.None, config));
        }

        [Fact]
        public void GeneratorStampsLastSeenTimeExceptForSAPanSpeech()
        {
            var sentences = new List<SentenceCount> { new SentenceCount("a b", 1) };

            var timed = new NGramCountGenerator(2, NormalizerType.None).GenerateNGrams(sentences);
            // SAPanSpeech is the one normalizer expected to leave Lst null. None stamps every
            // n-gram.
            var untimed = new NGramCountGenerator(2, NormalizerType.SAPanSpeech).GenerateNGrams(sentences);

            // At each word position the output lists the unigram first, then the longer n-grams
            // ending there. That gives "a", "b", "a b".
            Assert.Equal(new[] { "a", "b", "a b" }, timed.Select(ng => ng.T));
            Assert.All(timed, ng => Assert.NotNull(ng.Lst));
            Assert.All(untimed, ng => Assert.Null(ng.Lst));
        }

        [Fact]
        public void GeneratorStartsNgramsAfterEachSentenceMark()
        {
            // The sentence marks are counted as ordinary tokens. Even so, no n-gram reaches back
            // across a new "<s>": the expected list has no "</s> <s>".
            var sentences = new List<SentenceCount> { new SentenceCount("<s> a </s> <s> b </s>", 1) };

            var ngrams = new NGramCountGenerator(2).GenerateNGrams(sentences);

            Assert.Equal(new[] { "<s>", "a", "<s> a", "</s>", "a </s>", "<s>", "b", "<s> b", "</s>", "b </s>" }, ngrams.Select(ng => ng.T));
            // Every n-gram's order O equals the number of space-separated words in T.
            Assert.All(ngrams, ng => Assert.Equal(ng.O, ng.T.Split(' ').Length));
        }

        [Fact]
        public void StoredBytesLoadBackAsTheSameCounts()
        {
            var result = this.Count(new[] { "Hello world.", "Hello world." }, Config());

            // The output of GetBytes, decoded as UTF-8 text, is what GetINgram reads back. The
            // email count and each entry's token, order and count must survive in the same order.
            var loaded = (NGramCountResult)this.handler.GetINgram(Encoding.UTF8.GetString(result.GetBytes()));

            Assert.Equal(result.ProcessedEmailCount, loaded.ProcessedEmailCount);
            Assert.Equal(result.NgramCountList.Select(ng => (ng.T, ng.O, ng.C)), loaded.NgramCountList.Select(ng => (ng.T, ng.O, ng.C)));
            Assert.Throws<ApplicationException>(() => this.handler.GetINgram(""));
        }

        [Fact]
        public void MaxEmailLengthTruncatesAnEmail()
        {
            var config = Config();
            // "Hello world" is exactly 11 characters, so the cut keeps both words and drops " and
            // more".
            config.MaxEmailLength = 11;

            var result = this.Count(new[] { "Hello world and more" }, config);

            Assert.Equal(new[] { "Hello", "world", "Hello world" }, result.NgramCountList.Select(ng => ng.T));
        }

        [Fact]
        public void MaxWordLengthBlanksSentenceWithLongerWord()
        {
            var config = Config();
            // "world." has 6 characters and is kept, so a word equal to the limit passes.
            // "Extraordinary" has 13 characters, so its whole sentence is removed and counted
            // once.
            config.MaxWordLength = 6;

            var result = this.Count(new[] { "Hello world. Extraordinary thing." }, config);

            Assert.Equal(1, result.TotalSentencesRemoved);
            Assert.DoesNotContain(result.NgramCountList, ng => ng.T.Contains("thing"));
            Assert.Contains(result.NgramCountList, ng => ng.T == "Hello world.");
        }

        [Fact]
        public void SquashThresholdSquashesRepeatedSentence()
        {
            // Each email is a one-word sentence, so the unigram count equals the sentence count.
            // 110 and 890 out of 1000 emails both lie above the threshold, so both are squashed.
            var emails = Enumerable.Repeat("Hi.", 110).Concat(Enumerable.Repeat("Bye.", 890));

            var config = Config();
            config.SquashThresholdPercent = 1;

            var result = this.Count(emails, config);

            // Threshold max(5, 1% of 1000) = 10: 10 + ceil(sqrt(100)) = 20 and 10 + ceil(sqrt(880)) = 40.
            Assert.Equal(20U, CountOf(result, "Hi."));
            Assert.Equal(40U, CountOf(result, "Bye."));
        }
    }
}
