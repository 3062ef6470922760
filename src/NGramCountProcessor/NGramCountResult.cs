/*
 * Carries the n-grams produced for a batch of emails, together with counters about that batch, and
 * turns itself into compact UTF-8 JSON. The constructor fixes the list, the email count and the
 * n-gram total. The remaining flags and counters are set afterwards by callers through their
 * setters.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

namespace LMNGramCountGeneration.NGramCountProcessor
{
	/// <summary>
	/// Method to provide meta data on NGram count result
	/// </summary>
	public class NGramCountResult : INgram
	{
		/// <summary>
		/// List of Ngram generator.
		/// </summary>
        [JsonProperty(Required = Required.Always)]
		public List<Ngram> NgramCountList { get; } = new List<Ngram>();

        [JsonProperty(Required = Required.Default)]
		public UInt16 TotalSentencesRemoved { get; set; }

        [JsonProperty(Required = Required.Default)]
		public bool MaxNGramLimitExceeded { get; set; }

        [JsonProperty(Required = Required.Default)]
		public bool MaxCharLimitExceeded { get; set; }

        [JsonProperty(Required = Required.Default)]
        public UInt64? TotalNGramCount { get; private set; } = 0;

        [JsonProperty(Required = Required.Default)]
        public UInt64 ProcessedEmailCount { get; private set; }

        [JsonProperty(Required = Required.Default)]
        public int TotalNGramsDiscarded { get; set; }

        [JsonProperty(Required = Required.Default)]
        public Int16 SkipEmailCount { get; set; }

        public byte[] GetBytes()
        {
            // Formatting.None gives single-line JSON, and null-valued properties, such as an
            // Ngram's Lst when it was never set, are left out instead of being written as null.
            string sJSONResponse = JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return Encoding.UTF8.GetBytes(sJSONResponse);
        }

		/// <summary>
		/// Throws ArgumentNullException if ngramCountList is null
		/// </summary>
		/// <param name="emailCount"></param>
		/// <param name="ngramCountList"></param>
		public NGramCountResult(UInt64 emailCount, List<Ngram> ngramCountList)
		{
			if (ngramCountList == null)
			{
                throw new ArgumentNullException();
			}
			ProcessedEmailCount = emailCount;
			// This is a snapshot of the list size at construction. It is not recomputed if entries
			// are later added to or removed from NgramCountList.
			TotalNGramCount = (UInt64)ngramCountList.Count;
			NgramCountList = ngramCountList;
		}
	}
}
