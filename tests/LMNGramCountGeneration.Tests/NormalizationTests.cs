using System.Linq;
using LMNGramCountGeneration.NGramCountProcessor;
using Xunit;

namespace LMNGramCountGeneration.Tests
{
    public class NormalizationTests
    {
        private readonly NGramCountHandler handler = new NGramCountHandler();

        [Fact]
        public void SpeechCountsLowerCaseWordsFramedBySentenceMarks()
        {
            var result = (NGramCountResult)this.handler.GetNgrams(new[] { "Hello, World! See you.", "Hello world." }, CountTests.Config());

            Assert.Equal(2U, result.NgramCountList.Single(ng => ng.T == "hello world").C);
            Assert.Equal(2U, result.NgramCountList.Single(ng => ng.T == "<s> hello").C);
            Assert.Equal(2U, result.NgramCountList.Single(ng => ng.T == "world </s>").C);
            Assert.Equal(1U, result.NgramCountList.Single(ng => ng.T == "see you").C);
            Assert.Equal(3U, result.NgramCountList.Single(ng => ng.T == "<s>").C);
        }

        [Fact]
        public void SpellerKeepsCaseAndStampsLastSeenTime()
        {
            var result = (NGramCountResult)this.handler.GetNgrams(new[] { "Hello, World!" }, NormalizerType.Speller, CountTests.Config());

            Assert.Contains(result.NgramCountList, ng => ng.T == "Hello World");
            Assert.All(result.NgramCountList, ng => Assert.NotNull(ng.Lst));
        }

        [Fact]
        public void SentenceWithCharacterOutsideAlphabetAddsNoNgram()
        {
            var result = (NGramCountResult)this.handler.GetNgrams(new[] { "Naïve café! Hello world." }, CountTests.Config());

            Assert.Equal(new[] { "</s>", "<s>", "<s> hello", "hello", "hello world", "world", "world </s>" }, result.NgramCountList.Select(ng => ng.T).OrderBy(t => t, System.StringComparer.Ordinal));
        }
    }
}
