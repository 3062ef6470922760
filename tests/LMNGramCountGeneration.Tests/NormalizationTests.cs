/*
 * Tests how normalizers shape tokens. Speech, which the overload without a normalizer is expected
 * to use here, lowercases words, drops punctuation and frames each sentence with "<s>" and "</s>".
 * Speller keeps case and stamps times. One test checks that a transduction with an epsilon cycle
 * still ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LMNGramCountGeneration.NGramCountProcessor;
using LMNGramCountGeneration.TextNormalization;
using Xunit;

namespace LMNGramCountGeneration.Tests
{
    public class NormalizationTests
    {
        private readonly NGramCountHandler handler = new NGramCountHandler();

        [Fact]
        public void SpeechCountsLowerCaseWordsFramedBySentenceMarks()
        {
            // Three sentences across two emails give "<s>" a count of 3. "Hello, World!" and
            // "Hello world." both reduce to "hello world".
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
            // The sentence with "ï" and "é" is dropped entirely. Ordinal order puts "</s>" before
            // "<s>" because '/' sorts below 's'.
            var result = (NGramCountResult)this.handler.GetNgrams(new[] { "Naïve café! Hello world." }, CountTests.Config());

            Assert.Equal(new[] { "</s>", "<s>", "<s> hello", "hello", "hello world", "world", "world </s>" }, result.NgramCountList.Select(ng => ng.T).OrderBy(t => t, System.StringComparer.Ordinal));
        }

        [Fact]
        public void TransduceEndsWhenSecondNetHasEpsilonCycleAfterInput()
        {
            var table = new SymbolTable();
            var path = Path.GetTempFileName();
            // The net is written in the AT&T text form, with lines of source, target, input and
            // output, and state 0 as final. The two epsilon arcs form a cycle 0→1→0.
            File.WriteAllText(path, "0 0 a a\n0 1 <eps> <eps>\n1 0 <eps> <eps>\n0\n");
            var txw = new Net(table, path, Net.NetSourceTypeFstFunction);
            File.Delete(path);

            // Runs on a task with a 10-second wait, so a transduction that loops fails the test
            // instead of hanging it.
            var transduced = Task.Run(() => new Net(table, "aa", Net.NetSourceTypeString).Transduce(txw, 1).WriteString(true));

            Assert.True(transduced.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("a a", transduced.Result);
        }
    }
}
