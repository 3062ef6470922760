/*
 * Rewrites each sentence of a list in place with the output of a shared normalizer picked by type;
 * a null list or the None type leaves everything untouched.
 */
using System;
using System.Collections.Generic;
using LMNGramCountGeneration.SentenceSegmentation;

namespace LMNGramCountGeneration.TextNormalization
{
    public class TNHandler
    {
        public static void NormalizeEmails(List<SentenceCount> sentenceCountList, NGramCountProcessor.NormalizerType normalizerType = NGramCountProcessor.NormalizerType.Speech)
        {
            if (sentenceCountList != null)
            {
                if (normalizerType == NGramCountProcessor.NormalizerType.None)
                {
                    return;
                }

                // The instance is fetched once per call. Both instances are lazy singletons, so
                // the first use loads their source files.
                var normalizer = GetNormalizerInstance(normalizerType);
                foreach (SentenceCount sentenceCount in sentenceCountList)
                {
                    var normalizedSentence = normalizer.Apply(sentenceCount.Sentence);
                    // Only Sentence is replaced and Count is kept. The result is wrapped in "<s> …
                    // </s>", or is empty when the text has an unknown character or no path reaches
                    // the exit node.
                    sentenceCount.Sentence = normalizedSentence;
                }
            }
        }

        private static Normalizer GetNormalizerInstance(NGramCountProcessor.NormalizerType normalizerType)
        {
            switch (normalizerType)
            {
                case NGramCountProcessor.NormalizerType.Speech:
                    return Normalizer.Instance;
                case NGramCountProcessor.NormalizerType.Speller:
                    return Normalizer.SpellerInstance;
                // None never gets here because NormalizeEmails returns first, so only undefined
                // enum values throw.
                default:
                    throw new ArgumentException(string.Format("Unknown normalizer type {0} requested", Convert.ToString(normalizerType)));
            }
        }
    }
}
