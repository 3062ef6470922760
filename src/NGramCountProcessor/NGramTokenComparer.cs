using System.Collections.Generic;

namespace LMNGramCountGeneration.NGramCountProcessor
{
	/// <summary>
	/// This class should only be used for a single comparison.
	/// Each instance of the class must maintain a consistent state between calls.
	/// </summary>
	public class NGramTokenComparer : IEqualityComparer<int>

	{
		/// <summary>
		/// Wraps a HashSet of indices into Data so the set can look up by token text without
		/// storing the strings. Current must be set to the token before each Add.
		/// </summary>
		public NGramTokenComparer(List<Ngram> data)
		{
			Data = data;
		}

		public List<Ngram> Data { get; private set; }

        /// <summary>
        /// Sentence value being compared
        /// </summary>
        public string Current { get; set; }

		/// <summary>
		/// Last matching item
		/// </summary>
		public int Matched { get; private set; }

        /// <summary>
        /// Checks whether the item at index x matches the current value
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
		public bool Equals(int x, int y)
		{
			// Stores which existing index matched, so the caller can update that entry after a
			// failed Add.
			if (Data[x].T.Equals(Current))
			{
				Matched = x;
				return true;
			}

			return false;
		}

        /// <summary>
        /// Returns the hash code for the current value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
		public int GetHashCode(int obj)
		{
			// Hashes Current, not the index, so the lookup key is the token being added.
			return Current.GetHashCode();
		}
	}
}
