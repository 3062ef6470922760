using System;
using System.Collections.Generic;
using System.Linq;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    /// <summary>
    /// class to merge 2 NGrams
    /// </summary>
    public class SpeechNGramMerger : INGramMerger
    {
		/// <summary>
		/// Merge 2 Nagrams
		/// </summary>
		/// <param name="oldNgrams"></param>
		/// <param name="newNGrams"></param>
		/// <param name="nGramProviderConfig"></param>
		/// <returns></returns>
        public INgram MergeNgrams(INgram oldNgrams, INgram newNGrams, NGramProviderConfig nGramProviderConfig)
        {
            // Every failure, including the ones thrown here, is rethrown as ApplicationException
            // keeping only the message.
            try
            {
                if (oldNgrams == null && newNGrams == null)
                {
                    // forward exceptions till application layer
                    throw new ApplicationException("New && Old Ngram bytes can not be null");
                }
                else if (oldNgrams == null)
                {
                    // A new model alone is returned as it is, with no aging, cutoffs or limits
                    // applied.
                    return newNGrams;
                }
                else if (newNGrams == null)
                {
                    // Need to increment Last seen
                    return IncrementLsOfOldNgram(oldNgrams, nGramProviderConfig.MaxLastSeen);
                }
                else
                {
					// Only NGramCountResult models are merged; any other INgram type ends in the
					// exception below.
					NGramCountResult newModel = newNGrams as NGramCountResult;

                    if (newModel != null)
                    {
                        List<Ngram> newNGramCounts = newModel.NgramCountList;

                        NGramCountResult oldModel = oldNgrams as NGramCountResult;

                        List<Ngram> oldNGramCounts = oldModel.NgramCountList;

                        // Increment Last seen
                        for (int i = 0; i < oldNGramCounts.Count; i++)
                        {
                            Ngram ngram = oldNGramCounts[i];
                            // The rebuilt entry drops the last-seen time.
                            oldNGramCounts[i] = new Ngram(ngram.O, ngram.T, ngram.C, (Int16)(ngram.Ls + 1));
                        }

                        int removedSentencesCount = RemoveNGramBaseOnLastSeen(oldNGramCounts, nGramProviderConfig.MaxLastSeen);

                        // This sum counts duplicates across both models, so the limit branch can
                        // run even when the union would fit.
                        int ngramCount = newNGramCounts.Count + oldNGramCounts.Count;

                        UInt64 emailCount = newModel.ProcessedEmailCount + oldModel.ProcessedEmailCount;

                        if (nGramProviderConfig.MaxNgramLimit != -1 && ngramCount > nGramProviderConfig.MaxNgramLimit)
                        {
                            // Get the merged NGram Results
                            int ngramsDiscarded = 0;                            
                            // Order is not kept here because RemoveExtraNGrams sorts by last-seen
                            // and then by order.
                            List<Ngram> mergeNewNGrams = AggregateUniqueCounts(newNGramCounts, oldNGramCounts, nGramProviderConfig.MaxCount, nGramProviderConfig.MaxWordLength, false);

                            int mergeNewNGrams_Count = mergeNewNGrams.Count;
                            if (nGramProviderConfig.CutOffs != null)
                            {
                                int cutOffFiltered = Utils.FilterBaseOnCutOffs(mergeNewNGrams, nGramProviderConfig.CutOffs);
                                ngramsDiscarded += cutOffFiltered;
                                mergeNewNGrams_Count -= cutOffFiltered;
                            }

                            mergeNewNGrams = RemoveExtraNGrams(mergeNewNGrams, nGramProviderConfig.MaxNgramLimit);
                            // Counts discards from cutoffs, from last-seen aging and from trimming
                            // to the limit.
                            ngramsDiscarded = ngramsDiscarded + removedSentencesCount + (mergeNewNGrams_Count - mergeNewNGrams.Count);

                            NGramCountResult ngramResult = new NGramCountResult(emailCount, mergeNewNGrams)
                            {
                                MaxNGramLimitExceeded = true,
                                TotalNGramsDiscarded = ngramsDiscarded 
                            };

                            return ngramResult;
                        }
                        else
                        {
                            // Will need to do the union of uniques of oldMode and newModel and aggregate counts
                            List<Ngram> ngramsCountResultNewModel = AggregateUniqueCounts(newNGramCounts, oldNGramCounts, nGramProviderConfig.MaxCount, nGramProviderConfig.MaxWordLength);

                            // update chars and ngram count
                            NGramCountResult ngramResult = new NGramCountResult(emailCount, ngramsCountResultNewModel)
                            {
                                MaxNGramLimitExceeded = false,                                
                                TotalNGramsDiscarded = removedSentencesCount
                            };

                            if (nGramProviderConfig.CutOffs != null)
                            {
                                // Cutoffs are applied to the result object here instead of to the
                                // list as in the limit branch.
                                int cutOffFiltered = Utils.FilterBaseOnCutOffs(ngramResult, nGramProviderConfig.CutOffs);
                                ngramResult.TotalNGramsDiscarded += cutOffFiltered;
                            }

                            return ngramResult;
                        }
                    }

                    throw new ApplicationException("New or Old Ngram bytes can not be null");
                }
            }
            catch (Exception exception)
            {
                // forward exceptions till application layer
                throw new ApplicationException(exception.Message);
            }
        }

        /// <summary>
		/// Method to increament the Ls value if input ngrams are null
		/// </summary>
		/// <param name="oldNGram"></param>
		/// <returns></returns>
        public NGramCountResult IncrementLsOfOldNgram(INgram oldNGram, short maxLastSeen)
		{
			// Means we have all the input ready
			NGramCountResult oldResult = oldNGram as NGramCountResult;
                        
			List<Ngram> oldNGramCounts = oldResult.NgramCountList;

			UInt64 emailCount = oldResult.ProcessedEmailCount;

			// Works on a copy, so the old model's list is left unchanged.
			List<Ngram> existingNgramList = oldNGramCounts != null ? new List<Ngram>(oldNGramCounts) : new List<Ngram>();

			// Increment Last seen
			for (int i = 0; i < existingNgramList.Count; i++)
			{
				Ngram ngram = existingNgramList[i];
				existingNgramList[i] = new Ngram(ngram.O, ngram.T, ngram.C, (Int16)(ngram.Ls + 1));
			}

			// The number removed is not reported in this path.
			RemoveNGramBaseOnLastSeen(existingNgramList, maxLastSeen);
            
            return new NGramCountResult(emailCount, existingNgramList);
		}

        /// <summary>
        /// filter ngrams based on last seen flag
        /// </summary>
        /// <param name="ngrams"></param>
        /// <param name="lastSeenLimit"></param>
        public int RemoveNGramBaseOnLastSeen(List<Ngram> ngrams, Int16 lastSeenLimit)
        {
            int removeCount = 0;
            if (lastSeenLimit > 0)
            {
                // Keeps entries whose Ls is at most the limit. Example: with a limit of 3, an
                // entry reaching Ls 4 is removed.
                removeCount = ngrams.RemoveAll(x => x.Ls > lastSeenLimit);
            }
            return removeCount;
        }

        /// <summary>
        /// Gets the unique counts and aggregate the counts
        /// </summary>
        /// <param name="newNgramCountsList"></param>
        /// <returns></returns>
        public List<Ngram> AggregateUniqueCounts(List<Ngram> newNgramCountsList)
        {

            if (newNgramCountsList == null || newNgramCountsList.Count == 0)
			{
				return newNgramCountsList;
			}

            // Grouping by token only, so after sorting by order the first entry's order and
            // last-seen are kept.
            List<Ngram> uniqueNgramCounts = newNgramCountsList
                                        .OrderBy(x => x.O)
                                        .GroupBy(x => x.T)
                                        .Select(ng => new Ngram()
                                        {
                                            T = ng.First().T,
                                            C = (uint)ng.Sum(x => x.C),
                                            O = ng.First().O,
                                            Ls = ng.Min(y => y.Ls) == 0 ? (Int16)0 : (Int16)(ng.First().Ls + 1)
                                        })
                                        .ToList();

            return uniqueNgramCounts;
        }

		/// <summary>
		/// Perform the Union of counts between oldList and newList and Aggregate the counts
		/// preserve the Count limits too.
		/// </summary>
		/// <param name="newList">NewList collection</param>
		/// <param name="oldList">OldList collection</param>
		/// <param name="maxcount">Maximum count of an Ngram</param>
        /// <param name="wordLenghtLimit">Max Word length</param>
        /// <param name="preserveOrder">Sort the result by Ngram order</param>
		/// <returns></returns>
        public List<Ngram> AggregateUniqueCounts(List<Ngram> newList, List<Ngram> oldList, uint maxcount, Int16 wordLenghtLimit, bool preserveOrder = true)
		{
			// One empty side returns the other list itself, unmerged and unfiltered by word
			// length.
			if (newList == null || newList.Count == 0)
			{
				return oldList;
			}

			if (oldList == null || oldList.Count == 0)
			{
				return newList;
			}

			List<Ngram> result = new List<Ngram>(oldList.Count + newList.Count);
			NGramTokenComparer comparer = new NGramTokenComparer(result);
			HashSet<int> resultCache = new HashSet<int>(comparer);

			// Iterate over old list first
			GenerateUniqueCounts(oldList, resultCache, maxcount, wordLenghtLimit, result, comparer);
			GenerateUniqueCounts(newList, resultCache, maxcount, -1, result, comparer);

            if (preserveOrder)
            {
                // Sort on o value
                result.Sort((x, y) => x.O.CompareTo(y.O));
            }
            
			return result;
		}

		/// <summary>
		/// Perform the Union of counts from new Ngrams and old Ngrams every time for consistent state.
		/// </summary>
		/// <param name="ngrams"></param>
		/// <param name="uniqueNgrams"></param>
		/// <param name="maxcount"></param>
		/// <param name="wordLenghtLimit"></param>
		/// <param name="result"></param>
		/// <param name="comparer"></param>
		public void GenerateUniqueCounts(List<Ngram> ngrams, HashSet<int> uniqueNgrams, uint maxcount, Int16 wordLenghtLimit, List<Ngram> result, NGramTokenComparer comparer)
		{
			if (ngrams == null || ngrams.Count < 1 || uniqueNgrams == null || comparer == null)
			{
				return;
			}

			// Generate Counts
			foreach (Ngram ng in ngrams)
			{
				// Skip the Ngram if length is more then what we want
				bool isWordLengthExceeds = false;

				// Compute the word length
                if (wordLenghtLimit != -1)
                {
                    // Splits on single spaces, so empty pieces from repeated spaces have length 0
                    // and never go over the limit.
                    var ngramWords = ng.T.Split(new char[] { ' ' });

                    foreach (var word in ngramWords)
                    {
                        if (word.Length > wordLenghtLimit)
                        {
                            isWordLengthExceeds = true;
                            break;
                        }
                    }
                }
                
				if (!isWordLengthExceeds)
				{
                    comparer.Current = ng.T;

                // Add to cache silently
                if (uniqueNgrams.Add(result.Count))
                {
						result.Add(ng);
                }
                else
                {
                        // Matched was set by the comparer during the failed Add.
                        Ngram cached = result[comparer.Matched];
						
                        uint newCount = cached.C;
                        Int16 newLS = cached.Ls;

						if (cached.C != maxcount)
						{
								// Counts add up to maxcount and stop there. Example: 7 + 5 with a
								// cap of 10 gives 10.
								newCount = cached.C + ng.C < maxcount ? cached.C + ng.C : maxcount;
						}

						// Handle Last Seen
						if (ng.Ls < cached.Ls && cached.Ls > 0)
						{
							newLS = ng.Ls;
						}

						Ngram mergedObj = new Ngram(cached.O, cached.T, newCount, newLS);

							// Merge with cached value
							result[comparer.Matched] = mergedObj;
					}
				}
			}
		}

        /// <summary>
        /// Method to remove extra Ngrams Latest Remove First
        /// </summary>
        /// <param name="ngramsList"></param>
        /// <param name="maxLimit"></param>
        public List<Ngram> RemoveExtraNGrams(List<Ngram> ngramsList, int maxLimit)
        {
            // Least recently seen sort last, so trimming drops the oldest non-unigrams first.
            ngramsList.Sort(Ngram.NgramLeastRecentlyUsedComparor);

            List<Ngram> resultNgramList = new List<Ngram>();

            int maxLastSeenCounts = -1;
            int unigramCount = 0;

            for (int i = 0; i < ngramsList.Count; i++)
            {
                if (ngramsList[i].O != 1)
                {
                    if (resultNgramList.Count - unigramCount < maxLimit)
                    {
                        resultNgramList.Add(ngramsList[i]);
                        // Once the limit is reached, later entries with the same Ls as the last
                        // one kept are still kept, so the result can go over maxLimit.
                        if (resultNgramList.Count - unigramCount == maxLimit)
                        {
                            // We hit our max limit
                            maxLastSeenCounts = ngramsList[i].Ls;
                        }
                    }
                    else if (maxLastSeenCounts != -1)
                    {
                        // Add existing ngrams having max Last seen count
                        if (ngramsList[i].Ls == maxLastSeenCounts)
                        {
                            resultNgramList.Add(ngramsList[i]);
                        }
                    }
                }
                else
                {
                    // Add all unigrams; they are not counted against maxLimit.
                    resultNgramList.Add(ngramsList[i]);
                    unigramCount++;
                }
            }

            resultNgramList.Sort((x, y) => x.O.CompareTo(y.O));

            return resultNgramList;
        }
	}
    
}
