using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    /// <summary>
    /// define a Ngram model
    /// </summary>
    public struct Ngram : IEquatable<Ngram>
    {
        private const string TabDelimiter = "\t";

        /// <summary>
        ///  NGram constructors.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="token"></param>
        /// <param name="count"></param>
        public Ngram(byte order, string token, uint count, Int16 lastSeenCount)
        {
            this.O = order;
            this.T = token;
            this.C = count;
            this.Ls = lastSeenCount;
            this.Lst = default(DateTimeOffset?);
        }

        /// <summary>
        ///  NGram constructors.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="token"></param>
        /// <param name="count"></param>
        public Ngram(byte order, string token, uint count, Int16 lastSeenCount, DateTimeOffset? lastSeenTime)
        {
            this.O = order;
            this.T = token;
            this.C = count;
            this.Ls = lastSeenCount;
            this.Lst = lastSeenTime;
        }

        /// <summary>
        /// Order of the Ngram
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public byte O { get; set; }

        [JsonProperty(Required = Required.Always)]
        public String T { get; set; }

        [JsonProperty(Required = Required.Always)]
        public UInt32 C { get; set; }

        [JsonProperty(Required = Required.Always)]
        public Int16 Ls { get; set; }

        [JsonProperty(Required = Required.Default)]
        public DateTimeOffset? Lst { get; set; }
        /// <summary>
        /// Method to convert Nagram object to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Tab-separated as token, order, count, last-seen; the last-seen time is not written.
            return T + TabDelimiter + O.ToString() + TabDelimiter + C.ToString() + TabDelimiter + Ls.ToString();
        }

        /// <summary>
        /// Method to generate and return the hash code for an Ngram instance (which is simply the sum of the hash code of its parts)
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equality and hashing use only order and token, so two n-grams with different counts
            // or ages count as the same key.
            return this.O.GetHashCode() + this.T.GetHashCode();
        }

		/// <summary>
		/// Method to check if 2 NGram instances are equal
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(Ngram other)
		{
			return (this.O == other.O && this.T.Equals(other.T));
		}

        public static readonly NgramLeastRecentlyUsedComparator NgramLeastRecentlyUsedComparor = new NgramLeastRecentlyUsedComparator();

        public static readonly NgramLeastRecentlyUsedTimeComparator NgramLeastRecentlyUsedTimeComparor = new NgramLeastRecentlyUsedTimeComparator();

        /// <summary>
        /// Comparator method for least recently used Ngram's
        /// </summary>
        public class NgramLeastRecentlyUsedComparator : IComparer<Ngram>
        {

            /// <summary>
            /// Compares two Ngrams by their last seen count
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(Ngram x, Ngram y)
            {
                // Ascending by last-seen count, so the most recently seen (smallest Ls) sort
                // first.
                return x.Ls.CompareTo(y.Ls);
            }
        }

        /// <summary>
        /// Entries with a time sort before those without, and later times sort before earlier ones.
        /// </summary>
        public class NgramLeastRecentlyUsedTimeComparator : IComparer<Ngram>
        {
            /// <summary>
            /// Check is x (LastSeenTime) is greater than y, if so x would be removed
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(Ngram x, Ngram y)
            {
                // Two missing times compare equal, so their relative order is not fixed.
                if (x.Lst == null && y.Lst == null)
                {
                    return 0;
                }
                else if (y.Lst == null)
                {
                    return -1;
                }
                else if (x.Lst == null)
                {
                    return 1;
                }
                // Negated so the sort is newest first.
                return DateTimeOffset.Compare(
                    x.Lst.Value, y.Lst.Value) * (-1);
            }
        }
    }
}
