using System;

namespace LMNGramCountGeneration.NGramCountProcessor
{
    /// <summary>
    /// NGram Provider configuration.
    /// </summary>
    public struct NGramProviderConfig
    {
        /// <summary>
        /// Max Ngram order
        /// </summary>
        public int MaxOrder;

		/// <summary>
		/// Cap applied to a single n-gram's count when counts are merged.
		/// </summary>
		public uint MaxCount;

        /// <summary>
        /// Max number of Ngram allowed. -1 value allow infinite max Ngram limit
        /// </summary>
        public int MaxNgramLimit;

        /// <summary>
        /// Last seen limit above which Ngrams are removed
        /// </summary>
        public short MaxLastSeen;

        /// <summary>
        /// Configuration property to set max Email length. Emails longer than max email length are truncated
        /// </summary>
        public int MaxEmailLength;

        /// <summary>
        /// Configuration setting to check for the word length
        /// </summary>
        public Int16 MaxWordLength;

        /// <summary>
        /// Threshold Percent to squash exponentially
        /// </summary>
        public float SquashThresholdPercent;

        /// <summary>
        /// Threshold Percent lower bound. It allow specific percent values to squashed
        /// </summary>
        public UInt32 SquashThresholdLowerBound;

        /// <summary>
        /// Configuration property to specify timeout for the regular expressions on email.
        /// </summary>
        public int RegExTimeOut;

        /// <summary>
        /// List to filter based on count
        /// </summary>
        public int[] CutOffs;

         /// <summary>
		/// Set to true to fail remainder of email even if chunking match times out
		/// </summary>
        public bool ExtendRegExTimeOutToAllMatches;

        /// <summary>
        /// The squash percent comes in as an int, so it cannot hold a fractional percent.
        /// </summary>
        public NGramProviderConfig(
                                    int maxorder,
                                    uint maxcount,
                                    int maxngramlimit,                               
                                    int maxemaillength,
                                    int squashthresholdpercent,                                    
                                    uint squashthresholdlowerbound,
                                    int regextimeout,
                                    short maxLastSeen = -1,
                                    Int16 maxWordLength = -1,
                                    int[] cutOffs = null,
                                    bool extendRegExTimeOutToAllMatches = false)
        {
           this.MaxOrder = maxorder;
            this.MaxCount = maxcount;
            this.MaxNgramLimit = maxngramlimit;           
            this.MaxEmailLength = maxemaillength;
            this.SquashThresholdPercent = squashthresholdpercent;
            this.SquashThresholdLowerBound = squashthresholdlowerbound;
            this.RegExTimeOut = regextimeout;
            this.MaxLastSeen = maxLastSeen;
            this.MaxWordLength = maxWordLength;
            this.CutOffs = cutOffs;
            this.ExtendRegExTimeOutToAllMatches = extendRegExTimeOutToAllMatches;
        }
    }
}
