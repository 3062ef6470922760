namespace LMNGramCountGeneration.SentenceSegmentation
{
    using System;
    /// <summary>
    ///     Sentence count object
    /// </summary>
    public class SentenceCount
    {
        /// <summary>
        ///     Initializes a new instance of the SentenceCount class.
        /// </summary>
        public SentenceCount()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SentenceCount" /> class.
        /// </summary>
        /// <param name="s">sentence string</param>
        /// <param name="c">sentence count</param>
        public SentenceCount(string s, uint c)
        {
            // Sentence must never be null here; the parameterless constructor leaves it null until
            // set.
            if (s == null)
            {
                throw new ArgumentNullException();
            }

            this.Sentence = s;
            this.Count = c;
        }

        /// <summary>
        ///     Gets or sets sentence string.
        /// </summary>
        public string Sentence { get; set; }

        /// <summary>
        ///     Gets or sets count.
        /// </summary>
        public uint Count { get; set; }

        /// <summary>
        ///     String representation of this object
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            // Tab-separated sentence and count, e.g. "hello world\t3".
            return this.Sentence + "\t" + this.Count;
        }
    }
}
