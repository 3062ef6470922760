using System.Collections.Generic;
using System.Text;
using LMNGramCountGeneration.SentenceSegmentation;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    /// <summary>
    /// Generate ngrams from collection of sentences
    /// </summary>
    public class NGramCountGenerator
    {
        /// <summary>
        /// Order of the ngram
        /// </summary>
        readonly int order;
        readonly NormalizerType normalizerType;

        /// <summary>
        /// Constructor to initialize the NGram model and its order
        /// </summary>
        /// <param name="order"></param>
        public NGramCountGenerator(int order)
        {
            this.order = order;            
            // Defaults to Speech, which stamps every n-gram with the current UTC time.
            this.normalizerType = NormalizerType.Speech;

        }


        /// <summary>
        /// Constructor to initialize the NGram model and its order and normalizer type
        /// </summary>
        /// <param name="order"></param>
        /// <param name="normalizerType"></param>
        public NGramCountGenerator(int order, NormalizerType normalizerType)
        {
            this.order = order;
            this.normalizerType = normalizerType;
        }


        /// <summary>
        /// Returns an empty list, never null, for null or empty input.
        /// </summary>
        public List<Ngram> GenerateNGrams(List<SentenceCount> sentenceList)
        {
            List<Ngram> nGramCountList = new List<Ngram>();
            if (sentenceList != null && sentenceList.Count > 0)
            {
                nGramCountList = ProcessSentenceCount(sentenceList, order);
            }
            return nGramCountList;
        }

        /// <summary>
        /// Method to process the sentence counts and generate Ngram objects
        /// </summary>
        /// <param name="sentenceCountList"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public List<Ngram> ProcessSentenceCount(List<SentenceCount> sentenceCountList, int order)
        {
            List<Ngram> nGramCountList = new List<Ngram>();
            if (sentenceCountList == null || sentenceCountList.Count == 0)
            {
                return nGramCountList;
            }

            foreach (SentenceCount sentenceCount in sentenceCountList)
            {
                string sentence = sentenceCount.Sentence;
                uint count = sentenceCount.Count;

                // Tokens are split on spaces and tabs only; punctuation stays attached to words.
                if (!string.IsNullOrWhiteSpace(sentence.Trim()))
                {
                    string[] wordList = sentence.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

                    int sentenceStartIndex = 0;
                    //to capture individual words
                    for (int i = 0; i < wordList.Length; i++)
                    {
                        // A "<s>" marker resets the start, so n-grams do not take in words before
                        // it.
                        if (wordList[i] == "<s>")
                        {
                            sentenceStartIndex = i;
                        }

                        //for each word, create Ngrams for order upto maxorder as specified
                        byte o = 1;

                        // The first word yields only a unigram; later words yield n-grams up to
                        // the given order. Example: "a b c" with order 2 gives a, b, "a b", c, "b
                        // c".
                        while (o <= (i == 0 ? 1 : order))
                        {
                            // Length of each ngram
                            StringBuilder ngram = new StringBuilder();
                            // Skips orders longer than the words since the last "<s>".
                            if (i - (o - 1) >= sentenceStartIndex)
                            {
                                for (int j = (i - (o - 1)); j <= i; j++)
                                {
                                    if (ngram.Length > 0)
                                    {
                                        ngram.Append(" ");
                                    }

                                    ngram.Append(wordList[j]);
                                }

                                Ngram nGramObj;

                                // SAPanSpeech n-grams have no last-seen time, so they sort after
                                // timed entries in the time comparer.
                                if (normalizerType == NormalizerType.SAPanSpeech)
                                {
                                    nGramObj = new Ngram(o, ngram.ToString(), count, 0);
                                }
                                else
                                {
                                    nGramObj = new Ngram(o, ngram.ToString(), count, 0, System.DateTimeOffset.UtcNow);
                                }

                                // Duplicates are not merged here; every occurrence is a separate
                                // entry carrying the chunk's full count.
                                nGramCountList.Add(nGramObj);
                            }
                            o++;
                        }
                    }
                }
            }

            return nGramCountList;
        }

    }
}
