/*
 * Tests the handler's filtering and plain-list merging. The filters run on a fixed result of five
 * n-grams of orders 1 to 3 from 3 emails.
 */
using System.Collections.Generic;
using System.Linq;
using LMNGramCountGeneration.NGramCountProcessor;
using Xunit;

namespace LMNGramCountGeneration.Tests
{
    public class FilterTests
    {
        private readonly NGramCountHandler handler = new NGramCountHandler();

        private static NGramCountResult Result()
        {
            // Counts are a=1, b=2, "a b"=2, "b c"=3 and "a b c"=1. Each call builds a new result,
            // so an in-place filter on one cannot change another.
            return new NGramCountResult(3, new List<Ngram>
            {
                new Ngram(1, "a", 1, 0), new Ngram(1, "b", 2, 0), new Ngram(2, "a b", 2, 0), new Ngram(2, "b c", 3, 0), new Ngram(3, "a b c", 1, 0)
            });
        }

        private static IEnumerable<string> Tokens(INgram result)
        {
            return ((NGramCountResult)result).NgramCountList.Select(ng => ng.T);
        }

        [Fact]
        public void FilterNgramsReturnsNewResultAndLeavesInput()
        {
            var input = Result();

            // FilterNgrams keeps only order 2, returns a new result that carries over the email
            // count, and leaves the input's five entries untouched.
            var filtered = this.handler.FilterNgrams(input, 2);

            Assert.Equal(new[] { "a b", "b c" }, Tokens(filtered));
            Assert.Equal(3UL, ((NGramCountResult)filtered).ProcessedEmailCount);
            Assert.Equal(5, input.NgramCountList.Count);
        }

        [Fact]
        public void InPlaceFiltersReturnHowManyTheyRemoved()
        {
            var kept = Result();
            var lower = Result();
            var cut = Result();

            // Order 2 alone removes three entries. Cutoffs are indexed by order: order 1 needs 2
            // (drops a), order 2 needs 3 (drops "a b"), and order 3 has none, so "a b c" stays.
            Assert.Equal(3, this.handler.FilterOutNgrams(kept, 2));
            Assert.Equal(new[] { "a b", "b c" }, Tokens(kept));
            Assert.Equal(3, this.handler.FilterHigherOrderNgrams(lower, 1));
            Assert.Equal(new[] { "a", "b" }, Tokens(lower));
            Assert.Equal(2, this.handler.FilterBaseOnCutOffs(cut, new[] { 2, 3 }));
            Assert.Equal(new[] { "b", "b c", "a b c" }, Tokens(cut));
        }

        [Fact]
        public void PlainListMergesSumCountsByToken()
        {
            // MergeNgrams sums counts by token, so "a" gets 1+2=3.
            // AggregateUniqueCountsWithOutSorting keeps the order of first appearance: "b c" gets
            // 1+2=3, then "a" gets 4.
            var merged = this.handler.MergeNgrams(new List<Ngram> { new Ngram(1, "a", 1, 0) }, new List<Ngram> { new Ngram(1, "a", 2, 0), new Ngram(1, "b", 1, 0) });
            var aggregated = this.handler.AggregateUniqueCountsWithOutSorting(new List<Ngram> { new Ngram(2, "b c", 1, 0), new Ngram(1, "a", 4, 0), new Ngram(2, "b c", 2, 0) });

            Assert.Equal(new[] { ("a", 3U), ("b", 1U) }, merged.Select(ng => (ng.T, ng.C)));
            Assert.Equal(new[] { ("b c", 3U), ("a", 4U) }, aggregated.Select(ng => (ng.T, ng.C)));
        }
    }
}
