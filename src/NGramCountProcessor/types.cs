using System.Collections.Generic;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    /// <summary>
    /// An Ngram Count Merging Implmentation. Merger should provide more efficient/depeneding upon app to app way of merging 2 counted array.\
    /// </summary>
    public interface INGramMerger
    {
        /// <summary>
        /// Implementations pick their own merge strategy; the speller merger caps counts and can
        /// trim the result to a size limit.
        /// </summary>
        INgram MergeNgrams(INgram oldNgrams, INgram newNGrams, NGramProviderConfig nGramProviderConfig);

        List<Ngram> AggregateUniqueCounts(List<Ngram> newNgramCountsList);
    }

    /// <summary>
    /// A generic interface for Ngram
    /// </summary>
    public interface INgram {

        byte[] GetBytes();
    }

    public interface INgramProvider
   {
      INgram FilterNgrams(INgram ngrams, int order);

      INgram GetNgrams(IEnumerable<string> emails, NGramProviderConfig nGramProviderConfig);

      INgram GetNgrams(IEnumerable<string> emails, NormalizerType normalizerType, NGramProviderConfig nGramProviderConfig, string cleanUpRegex = "", string chunkRegEx = "");

      /// <summary>
      /// The old counts arrive as serialized bytes, while the new counts are already in INgram
      /// form.
      /// </summary>
      INgram MergeNgrams(byte[] oldNgrams, INgram newNgrams, NGramProviderConfig nGramProviderConfig, NormalizerType normalizerType = NormalizerType.Speech);

      int FilterOutNgrams(INgram ngrams, int order);

      NGramProviderConfig CreateDefaultConfig();

      int FilterHigherOrderNgrams(INgram ngrams, int order);

      int FilterBaseOnCutOffs(INgram ngrams, int[] cutOffs);
   }

   public enum NormalizerType
   {
      Speech,
      Speller,
      None,
      SAPanSpeech
   }
}
