/*
 * Combines an earlier and a newer set of Ngram entries into one NGramCountResult, keyed by T.
 * MergeNgrams copies the older entries with Ls raised by one. It then folds both lists through
 * AggregateUniqueCounts, which runs GenerateUniqueCounts once per list against a shared result
 * list and index set. Matching entries collapse into one with capped C, the smaller Ls and the
 * later Lst. When the combined size passes a configured limit, RemoveExtraNGrams trims the merged
 * list and the result records how many entries were dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    public class SpellerNGramMerger : INGramMerger
    {
        /// <summary>
        /// Aggregate the 2 Unique Counts List. 
        /// If there is a match, then the count and Time is updated with total count and max time.
        /// If there is no match, then the new (Ngram, Count, Time) is added to the list.
        /// </summary>
        public INgram MergeNgrams(INgram oldNgrams, INgram newNGrams, NGramProviderConfig nGramProviderConfig)
        {
            // Every exception from the body, including the ApplicationExceptions thrown below,
            // leaves as a new ApplicationException carrying only the original message.
            try
            {
                if (oldNgrams == null || newNGrams == null)
                {
                    throw new System.ApplicationException(@"New or Old Ngram bytes can not be null");
                }

                // A newNGrams of any other INgram type reaches the else branch and is rejected
                // with the same message as a null argument.
                var newTypedNgram = newNGrams as NGramCountResult;
                if (newTypedNgram != null)
                {
                    var newNgramCountsList = newTypedNgram.NgramCountList;

                    var oldTypedNgram = oldNgrams as NGramCountResult;
                    var oldNgramCountsList = oldTypedNgram.NgramCountList;

                    var promotedOldNgramCountsList = new List<Ngram>();

                    // Each old entry is rebuilt with Ls one higher while O, T, C and Lst are
                    // copied; the input list itself is left unchanged.
                    foreach (var item in oldNgramCountsList)
                    {
                        var promotedOldNgramCount = new Ngram(item.O, item.T, item.C, (short)(item.Ls + 1), item.Lst);
                        promotedOldNgramCountsList.Add(promotedOldNgramCount);
                    }

                    // The sum is an upper bound on the merged size, since duplicates only shrink
                    // it: 3 new plus 4 old with MaxNgramLimit 5 gives 7 and takes the trimming
                    // path even if the union holds 5 or fewer.
                    var totalNgramCapacity = newNgramCountsList.Count + promotedOldNgramCountsList.Count;
                    var totalEmailCount = newTypedNgram.ProcessedEmailCount + oldTypedNgram.ProcessedEmailCount;

                    if (nGramProviderConfig.MaxNgramLimit != -1 && totalNgramCapacity > nGramProviderConfig.MaxNgramLimit)
                    {
                        // Sorting is skipped because RemoveExtraNGrams sorts with its own comparer
                        // and sorts by O again at the end.
                        var unionCountList = AggregateUniqueCounts(newNgramCountsList, promotedOldNgramCountsList, nGramProviderConfig.MaxCount, false);
                        var beforeFilterNGramCount = unionCountList.Count;

                        unionCountList = RemoveExtraNGrams(unionCountList, nGramProviderConfig.MaxNgramLimit);

                        // Counts only entries dropped by trimming, not duplicates collapsed during
                        // aggregation.
                        var discardedNGramCount = beforeFilterNGramCount - unionCountList.Count;

                        return new NGramCountResult(totalEmailCount, unionCountList) { MaxNGramLimitExceeded = true, TotalNGramsDiscarded = discardedNGramCount };
                    }

                    var resultNGramCountsList = AggregateUniqueCounts(newNgramCountsList, promotedOldNgramCountsList, nGramProviderConfig.MaxCount);

                    return new NGramCountResult(totalEmailCount, resultNGramCountsList);
                }
                else
                {
                    throw new System.ApplicationException(@"New or Old Ngram bytes can not be null");
                }
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// Aggregate the Unique Counts list.
        /// </summary>
        public List<Ngram> AggregateUniqueCounts(List<Ngram> newNgramCountsList)
        {
            if (newNgramCountsList == null || newNgramCountsList.Count == 0)
            {
                return newNgramCountsList;
            }

            // Ordering by O first makes First() the entry with the smallest O in each group. Ls is
            // 0 if any member has Ls 0, otherwise the first entry's Ls plus one: Ls 2 and 4 give
            // 3, while 0 and 4 give 0. C is summed without a maxcount cap.
            var uniqueNgramCounts = newNgramCountsList.OrderBy(x => x.O).GroupBy(x => x.T).Select(ng => new Ngram
            {
                T = ng.First().T,
                C = (uint)ng.Sum(x => x.C),
                O = ng.First().O,
                Ls = ng.Min(y => y.Ls) == 0 ? (short)0 : (short)(ng.First().Ls + 1),
                Lst = ng.Max(y => y.Lst)
            }).ToList();

            return uniqueNgramCounts;
        }

        public List<Ngram> AggregateUniqueCounts(List<Ngram> newList, List<Ngram> oldList, uint maxcount, bool preserveOrder = true)
        {
            // When one side is empty the other list object itself is returned, unsorted and
            // without maxcount applied.
            if (newList == null || newList.Count == 0)
            {
                return oldList;
            }

            if (oldList == null || oldList.Count == 0)
            {
                return newList;
            }

            // pre-allocate the maximum size
            var result = new List<Ngram>(oldList.Count + newList.Count);

            //Using comparer to have less garbage collecting
            var comparer = new NGramTokenComparer(result);
            // The set holds indices into result rather than Ngram objects; the comparer is given
            // result so it can reach entries by index.
            var uniqueNgrams = new HashSet<int>(comparer);

            // Old entries go in first, so they hold the earlier slots and matching new entries are
            // folded into them.
            GenerateUniqueCounts(oldList, uniqueNgrams, maxcount, result, comparer);
            GenerateUniqueCounts(newList, uniqueNgrams, maxcount, result, comparer);

            // one sort at the end should be much faster than inserting into SortedList constantly
            if (preserveOrder)
            {
                // List.Sort is not stable, so entries with equal O may come out in any order.
                result.Sort((x, y) => x.O.CompareTo(y.O));
            }

            return result;
        }

        /// <summary>
        /// Unigrams (O == 1) are always kept and are not counted against maxLimit. Other entries
        /// are taken in sort order until maxLimit is reached; after that, only entries whose Lst
        /// falls on the same date as the entry that reached the limit are added.
        /// </summary>
        public List<Ngram> RemoveExtraNGrams(List<Ngram> ngramsList, int maxLimit)
        {
            // Sorting reorders the caller's list.
            ngramsList.Sort(Ngram.NgramLeastRecentlyUsedTimeComparor);
            List<Ngram> uniqueNgramCounts = new List<Ngram>();

            DateTimeOffset? limitBreachDate = null;
            int unigramCount = 0;

            for (int i = 0; i < ngramsList.Count; i++)
            {
                if (ngramsList[i].O == 1)
                {
                    uniqueNgramCounts.Add(ngramsList[i]);
                    unigramCount++;
                }
                else
                {
                    if (uniqueNgramCounts.Count - unigramCount < maxLimit)
                    {
                        uniqueNgramCounts.Add(ngramsList[i]);

                        if (uniqueNgramCounts.Count - unigramCount == maxLimit)
                        {
                            // If the entry that fills the limit has no Lst, limitBreachDate stays
                            // null and every later non-unigram is dropped.
                            if (ngramsList[i].Lst.HasValue)
                            {
                                limitBreachDate = ngramsList[i].Lst.Value;
                            }
                        }
                    }
                    else if (limitBreachDate.HasValue)
                    {
                        if (ngramsList[i].Lst.HasValue)
                        {
                            // Only calendar dates are compared, so with maxLimit 2 a third entry
                            // whose Lst falls on the same day as the second kept entry is still
                            // added, and the result can exceed maxLimit.
                            if (ngramsList[i].Lst.Value.Date == limitBreachDate.Value.Date)
                            {
                                uniqueNgramCounts.Add(ngramsList[i]);
                            }
                        }
                    }
                }
            }
            uniqueNgramCounts.Sort((x, y) => x.O.CompareTo(y.O));
            return uniqueNgramCounts;
        }

        /// <summary>
        /// Regenerate count
        /// </summary>
        public void GenerateUniqueCounts(List<Ngram> ngrams, HashSet<int> uniqueNgrams, uint maxcount, List<Ngram> result, NGramTokenComparer comparer)
        {
            if (ngrams == null || ngrams.Count < 1 || uniqueNgrams == null)
            {
                return;
            }

            foreach (Ngram ngram in ngrams)
            {
                // Current must be set before Add, since the comparer matches the candidate against
                // result through it.
                comparer.Current = ngram.T;

                // The offered value is result.Count, the index the entry gets if added; when Add
                // fails, comparer.Matched is read as the index of the existing match.
                if (uniqueNgrams.Add(result.Count))
                {
                    // we hit success logic
                    result.Add(ngram);
                }
                else
                {
                    var prev = result[comparer.Matched];
                    uint c = prev.C;
                    short level = prev.Ls;
                    DateTimeOffset? lastTime = ngram.Lst ?? prev.Lst;

                    // Once C reaches maxcount it stays there; otherwise the sum is capped, so
                    // maxcount 10 with C 7 plus 5 stores 10.
                    if (prev.C != maxcount)
                    {
                        c = prev.C + ngram.C < maxcount ? prev.C + ngram.C : maxcount;
                    }

                    // The smaller Ls wins unless the stored Ls is 0: stored 3 and incoming 1 give
                    // 1, while stored 0 and incoming 2 give 0.
                    if (ngram.Ls < prev.Ls && prev.Ls > 0)
                    {
                        level = ngram.Ls;
                    }

                    // If either time is null, the one that is set is kept.
                    if (prev.Lst != null && ngram.Lst != null)
                    {
                        if (prev.Lst > ngram.Lst)
                        {
                            lastTime = prev.Lst;
                        }
                    }

                    // The replacement is written back to the same slot, so indices held in the set
                    // stay valid.
                    var newNgram = new Ngram(prev.O, prev.T, c, level, lastTime);

                    result[comparer.Matched] = newNgram;
                }
            }
        }
    }
}
