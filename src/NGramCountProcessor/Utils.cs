/*
 * Static helpers for loading and filtering Ngram data. Deserialize reads UTF-8 JSON bytes into an
 * NGramCountResult, CheckWordLengthThreshold blanks sentences containing overlong words, and
 * FilterBaseOnCutOffs drops entries whose C falls below a cutoff chosen by O. An instance
 * MergeNgrams combines two lists by T.
 */
using LMNGramCountGeneration.SentenceSegmentation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    public class Utils
    {
        /// <summary>
        /// Ngram count is deserialized
        /// </summary>
        /// <param name="ngramsByteArray"></param>
        public static NGramCountResult Deserialize(byte[] ngramsByteArray)
        {
            using (var ms = new MemoryStream(ngramsByteArray))
            using (var reader = new StreamReader(ms, Encoding.UTF8, false))
            using (var jReader = new JsonTextReader(reader))
            {
                // CreateDefault applies any settings registered as Json.NET defaults.
                var serializer = JsonSerializer.CreateDefault();
                return serializer.Deserialize<NGramCountResult>(jReader);
            }
        }

        /// <summary>
        /// Trim down sentence which are greate than maxWord length
        /// </summary>
        /// <param name="sentenceList"></param>
        /// <param name="maxWordLength"></param>
        /// <returns></returns>
        public static int CheckWordLengthThreshold(List<SentenceCount> sentenceList, short maxWordLength)
        {
            var sentenceCount = 0;

            // (-1) no length check
            if (maxWordLength < 0)
            {
                return sentenceCount;
            }

            for (var i = 0; i < sentenceList.Count; i++)
            {
                // Words split on single spaces only; consecutive spaces yield empty words of
                // length 0, which never breach the limit.
                var words = sentenceList[i].Sentence.Split(' ');

                var limitBreached = false;
                foreach (var word in words)
                {
                    if (word.Length > maxWordLength)
                    {
                        limitBreached = true;
                        break;
                    }
                }

                // Sentences are blanked and their Count zeroed in place rather than removed, so
                // the list size stays the same. With maxWordLength 5, "hello worlds" is blanked
                // because "worlds" has 6 characters.
                if (limitBreached)
                {
                    sentenceList[i].Sentence = string.Empty;
                    sentenceList[i].Count = 0;
                    sentenceCount++;
                }
            }

            return sentenceCount;
        }
        
        public static int FilterBaseOnCutOffs(INgram ngrams, int[] cutOffs)
        {
            if (ngrams == null || cutOffs == null)
            {
                throw new System.ApplicationException("Ngram and cutOffs must not be null");
            }

            var typedNGrams = ngrams as NGramCountResult;
            return FilterBaseOnCutOffs(typedNGrams.NgramCountList, cutOffs);
        }

        public static int FilterBaseOnCutOffs(List<Ngram> ngrams, int[] cutOffs)
        {
            if (ngrams == null || cutOffs == null)
            {
                throw new System.ApplicationException("Ngram and cutOffs must not be null");
            }

            int totalFilteredOut = 0;

            // cutOffs[i] applies to entries with O equal to i + 1, so cutOffs {0, 2} removes no O
            // 1 entries and removes O 2 entries with C below 2. Entries with O beyond the array
            // length are kept, and the list is changed in place.
            for (int i = 0; i < cutOffs.Length; ++i)
            {
                totalFilteredOut += ngrams.RemoveAll(c => c.O == i + 1 && c.C < cutOffs[i]);
            }

            return totalFilteredOut;
        }

        public List<Ngram> MergeNgrams(List<Ngram> ngramSet1, List<Ngram> ngramSet2)
        {
            // O and Ls come from the first entry in each T group, C is summed, and Lst is not
            // assigned on merged entries.
            var result = ngramSet1.Concat(ngramSet2).GroupBy(x => x.T).Select(ng => new Ngram
            {
                T = ng.First().T,
                C = (uint)ng.Sum(x => x.C),
                O = ng.First().O,
                Ls = ng.First().Ls
            }).ToList();

            return result;
        }
    }
}
