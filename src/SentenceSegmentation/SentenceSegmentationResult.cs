namespace LMNGramCountGeneration.SentenceSegmentation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Represents the result of segmenting emails into sentences.
    /// </summary>
    public class SentenceSegmentationResult
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="SentenceSegmentationResult" />
        ///     class.
        /// </summary>
        /// <param name="maxCharLimitFlag">
        ///     TRUE, if maximum data characters limit is attained
        /// </param>
        /// <param name="emailCount">
        ///     Number of extracted emails
        /// </param>
        /// <param name="sentenceCountList">
        ///     Extracted sentences
        /// </param>
        /// <param name="skipEmailCount">
        ///     Total number of emails dropped
        /// </param>
        public SentenceSegmentationResult(
            bool maxCharLimitFlag, uint emailCount,
            List<SentenceCount> sentenceCountList, short skipEmailCount = 0)
        {
            // The list is required; an empty list is allowed and a null one throws.
            if (sentenceCountList == null)
            {
                throw new ArgumentNullException();
            }

            this.MaxCharLimitExceeded = maxCharLimitFlag;
            this.EmailCount = emailCount;
            // The list is stored by reference, so later changes by the caller show through this
            // result.
            this.SentenceCountList = sentenceCountList;
            this.SkipEmailCount = skipEmailCount;
        }

        /// <summary>
        ///     Gets a value indicating whether maximum data characters limit is attained.
        /// </summary>
        /// <value>TRUE, if maximum data characters limit is attained.</value>
        public bool MaxCharLimitExceeded { get; }

        /// <summary>
        ///     Gets cumulative count of extracted emails.
        /// </summary>
        public uint EmailCount { get; }

        /// <summary>
        ///     Gets extracted sentences.
        /// </summary>
        public List<SentenceCount> SentenceCountList { get; }

        /// <summary>
        ///     Gets the total number of emails dropped.
        /// </summary>
        public short SkipEmailCount { get; }
    }
}
