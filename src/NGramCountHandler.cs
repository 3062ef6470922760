/*
 * Turns a collection of email texts into n-gram counts and combines count sets. The main GetNgrams
 * path checks MaxOrder, splits emails into sentences, drops sentences by word length, normalizes
 * them and counts n-grams up to MaxOrder. It then passes the raw counts to a Speller or Speech
 * merger, chosen by normalizer type, which aggregates them into an NGramCountResult. Other methods
 * merge serialized old counts with new ones, aggregate lists by T, filter results by order or
 * cut-offs, and parse JSON.
 */
using LMNGramCountGeneration.NGramCountProcessor;
using LMNGramCountGeneration.SentenceSegmentation;
using LMNGramCountGeneration.TextNormalization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LMNGramCountGeneration
{
    /// <summary>
    /// 
    /// Steps
    /// ====== 
    /// 1.Normalize
    /// 2.Count ngrams
    /// 3.Check threshold
    /// 4.Assign counts for speller
    /// 5.Merging and Aggregating counts
    /// </summary>
    public class NGramCountHandler : INgramProvider
    {

        /// <summary>
        /// GetNgrams method which  will
        /// execute every steps of ngram preparation
        /// </summary>
        /// <param name="emails"> input email list. AKA Corpus</param>
        /// <returns>return ngram count in memory</returns>
        public INgram GetNgrams(IEnumerable<string> emails, NGramProviderConfig nGramProviderConfig)
        {
            // Uses the Speech normalizer and empty regex strings.
            return this.GetNgrams(emails, NormalizerType.Speech, nGramProviderConfig);
        }
        public List<Ngram> MergeNgrams(List<Ngram> ngramSet1, List<Ngram> ngramSet2)
        {
            // Groups both lists together on T; each group becomes one entry whose C is the group's
            // sum and whose O and Ls come from its first member. For example, T "a b" with C 2 in
            // one list and C 3 in the other gives one entry with C 5.
            return ngramSet1.Concat(ngramSet2).GroupBy(x => x.T).Select(ng => (new Ngram()
            {
                T = ng.First().T,
                C = (uint)ng.Sum(x => x.C),
                O = ng.First().O,
                Ls = ng.First().Ls
            })).ToList();
        }
        /// <param name="cleanUpRegEx">regex to count as sentence seperator</param>
        /// <param name="chunkRegexStr">exceptions to what the sentence seperator regex should label</param>
        public INgram GetNgrams(IEnumerable<string> emails, NormalizerType normalizerType,
            NGramProviderConfig nGramProviderConfig,
            string cleanUpRegEx = "", string chunkRegexStr = "")
        {
            // The range check sits outside the try block, so its message is thrown as is and is
            // not wrapped again below.
            if (nGramProviderConfig.MaxOrder < 1 || nGramProviderConfig.MaxOrder > 5)
                throw new ApplicationException("Max order cannot be less than 1 or greater than 5");

            try
            {
                // Stays null unless every stage yields data. Null emails, a null segmentation
                // result or an empty aggregation therefore all return null, not an empty result.
                NGramCountResult nGramCounts = null;

                //Stage#1: Splitting text into sentences 
                INGramMerger nGramMerger = null;
                // Any normalizer type other than Speller gets the Speech merger.
                if (normalizerType == NormalizerType.Speller)
                    nGramMerger = new SpellerNGramMerger();
                else
                    nGramMerger = new SpeechNGramMerger();
                if (emails != null)
                {
                    var sentenceSegmentor = new SentenceSegmentor(nGramProviderConfig.MaxEmailLength,
                        nGramProviderConfig.RegExTimeOut, nGramProviderConfig.SquashThresholdPercent,
                        nGramProviderConfig.SquashThresholdLowerBound,
                        cleanUpRegEx, chunkRegexStr, nGramProviderConfig.ExtendRegExTimeOutToAllMatches);
                    var segmentationResult = sentenceSegmentor.SplitEmails(emails);
                    if (segmentationResult != null)
                    {


                        //Stage#2: Word length threshold and removal of sentences witht more words than a specified number
                        int totalSentenceRemoved = Utils.CheckWordLengthThreshold(segmentationResult.SentenceCountList,
                            nGramProviderConfig.MaxWordLength);

                        // Word-length filtering runs before normalization. Both steps work on the
                        // same SentenceCountList that is counted next.
                        TNHandler.NormalizeEmails(segmentationResult.SentenceCountList, normalizerType);
                        //stage#2: Raw ngram counting 
                        var tempNgramCounter = new NGramCountGenerator(nGramProviderConfig.MaxOrder, normalizerType);
                        var ngramCounts = tempNgramCounter.GenerateNGrams(segmentationResult.SentenceCountList);
                        var aggregatedCounts = nGramMerger.AggregateUniqueCounts(ngramCounts);
                        // Only a non-empty aggregation produces a result. Segmentation statistics
                        // and the removed-sentence count are copied onto it.
                        if (aggregatedCounts != null && aggregatedCounts.Count > 0)
                        {
                            nGramCounts = new NGramCountResult(segmentationResult.EmailCount, aggregatedCounts);
                            nGramCounts.MaxCharLimitExceeded = segmentationResult.MaxCharLimitExceeded;
                            nGramCounts.TotalSentencesRemoved = (ushort)totalSentenceRemoved;
                            nGramCounts.SkipEmailCount = segmentationResult.SkipEmailCount;
                        }
                    }
                }
                return nGramCounts;
            }
            catch (Exception ex)
            {
                // A failure anywhere in the pipeline is rethrown as an ApplicationException that
                // carries only the original message.
                throw new ApplicationException(ex.Message);
            }
        }
        public INgram MergeNgrams(byte[] oldNgramsBytes, INgram newNGrams, NGramProviderConfig nGramProviderConfig, NormalizerType normalizerType = NormalizerType.Speech)
        {
            INGramMerger nGramMerger = null;
            if (normalizerType == NormalizerType.Speller)
                nGramMerger = new SpellerNGramMerger();
            else
                nGramMerger = new SpeechNGramMerger();

            var oldNGrams = Utils.Deserialize(oldNgramsBytes);
            // Old counts are trimmed in place to orders up to MaxOrder before merging, so a stored
            // set built with a higher order adds no longer n-grams. A MaxOrder of 0 or less skips
            // the trimming.
            if (nGramProviderConfig.MaxOrder > 0)
                this.FilterHigherOrderNgrams(oldNGrams, nGramProviderConfig.MaxOrder);
            return nGramMerger.MergeNgrams(oldNGrams, newNGrams, nGramProviderConfig);
        }

        public List<Ngram> AggregateUniqueCountsWithOutSorting(List<Ngram> newNgramCountsList)
        {
            if (newNgramCountsList == null)
                return null;
            // Groups by T in order of first appearance, with no sorting, and sums C. Ls becomes 0
            // if any member has Ls 0, otherwise the first member's Ls plus one. For example, Ls 2
            // then 4 gives 3, while Ls 2 then 0 gives 0.
            var aggregatedList = newNgramCountsList.GroupBy(x => x.T)
           .Select(ng => (new Ngram()
           {
               T = ng.First().T,
               C = (uint)ng.Sum(x => x.C),
               O = ng.First().O,
               Ls = ng.Min(x => x.Ls) == 0 ? (short)0 : (short)(ng.First().Ls + 1)
           })).ToList();

            return aggregatedList;
        }

        #region Helper Methods

        public INgram GetINgram(string ngramJsonString)
        {
            // Null, empty or whitespace input throws; anything else is deserialized as
            // NGramCountResult.
            if (!string.IsNullOrWhiteSpace(ngramJsonString))
                return JsonConvert.DeserializeObject<NGramCountResult>(ngramJsonString);
            else
                throw new ApplicationException("Invalid json string");
        }

        public int FilterOutNgrams(INgram ngrams, int order)
        {
            if (ngrams == null)
            {
                throw new ApplicationException("Ngram must not be null");
            }
            int recordRemoved = 0;
            // Removes in place every n-gram whose O differs from order and returns the number
            // removed. Any other INgram type is left as it is and 0 is returned.
            if (ngrams is NGramCountResult)
            {
                recordRemoved = ((NGramCountResult)ngrams).NgramCountList.RemoveAll(ng => ng.O != order);
            }
            return recordRemoved;
        }

        public INgram FilterNgrams(INgram ngrams, int order)
        {
            if (ngrams == null)
            {
                throw new ApplicationException("Ngram must not be null");
            }
            // Leaves the input unchanged and builds a new result from ProcessedEmailCount and the
            // matching n-grams. Returns null when the input is not an NGramCountResult.
            var temp = ngrams as NGramCountResult;
            NGramCountResult result = null;
            if (temp != null)
            {
                var ngList = temp.NgramCountList.Where(ng => ng.O == order).ToList();
                result = new NGramCountResult(temp.ProcessedEmailCount, ngList);
            }
            return result;
        }

        public int FilterHigherOrderNgrams(INgram ngrams, int order)
        {
            if (ngrams == null)
            {
                throw new ApplicationException("Ngram must not be null");
            }
            int recordRemoved = 0;
            if (ngrams is NGramCountResult)
            {
                // Keeps orders up to and including order, so order 3 drops 4- and 5-grams.
                recordRemoved = ((NGramCountResult)ngrams).NgramCountList.RemoveAll(ng => ng.O > order);
            }
            return recordRemoved;
        }

        public int FilterBaseOnCutOffs(INgram ngrams, int[] cutOffs)
        {
            return Utils.FilterBaseOnCutOffs(ngrams, cutOffs);
        }
        #endregion

        /// <summary>
        /// Creates default config values. Call this method to create config object and apply changes
        /// as required.
        /// </summary>
        /// <returns></returns>
        public NGramProviderConfig CreateDefaultConfig()
        {
            var cfg = new NGramProviderConfig();
            // 5 is the highest MaxOrder that GetNgrams accepts.
            cfg.MaxOrder = 5;
            cfg.MaxCount = uint.MaxValue;
            cfg.MaxNgramLimit = -1;
            cfg.MaxEmailLength = 50000;
            cfg.MaxWordLength = -1;
            cfg.SquashThresholdPercent = 0f;
            cfg.SquashThresholdLowerBound = 5;//default
            cfg.RegExTimeOut = 1000;
            cfg.ExtendRegExTimeOutToAllMatches = false;
            return cfg;
        }
    }
}
