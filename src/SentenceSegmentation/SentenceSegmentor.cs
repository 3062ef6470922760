/*
 * Breaks a batch of email texts into trimmed sentence or phrase chunks and counts how often each
 * distinct chunk occurs. SplitEmails truncates each email, strips spans matching the cleaning
 * pattern and passes the rest to GetLinesFromEmail for chunking. It then merges duplicates with
 * AggregateSentenceList and, when a squash percent is set, flattens large counts with SquashCount.
 * Both patterns are compiled once in the constructor with the configured match timeout, and an
 * email whose matching times out is skipped and counted rather than failing the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace LMNGramCountGeneration.SentenceSegmentation
{
    public class SentenceSegmentor
    {

        #region Fields
        /// <summary>
        /// The default cleaning pattern lazily matches angle-bracketed spans and text starting with
        /// http: up to the next whitespace. Every match is replaced with nothing.
        /// </summary>
        private string precleanRegExStrEmail = @"<.*?>|http:\S+";
        private const string LParen = @"\(";
        private const string RParen = @"\)";

		private Regex precleanregex;

        /// <summary>
        /// In the default chunking pattern, each match is a lazy run of text ending at a line
        /// break, the end of input or one of several punctuation boundaries.
        /// </summary>
        private string chunkRegexStr = @".+?(\n|\r\n|$|(\b([\p{Ll}\d]+|\p{Lu}\p{Ll}{3,})[""\)”»’]*\.[""\)”»’]*\s+(?=[""\(“«‘¿¡]*\p{Lu}))|(\.\.+|[\?\!\;\""“«‘”»\\\/\(\)…—:]+|--+)\s*|\b\w+(\s+\w+){4,}\s*,\s+(?=[\w']+\s+[\w']+\s+[\w']+))";

        private Regex chunkregex;
        #endregion

        #region Properties
        /// <summary>
        /// -1 means no cumulative character limit. This is not a constructor parameter, so callers
        /// set it after construction.
        /// </summary>
        public int MaxCharLimit { get; set; } = -1;
        public int MaxEmailLength { get; set; } = 50000;
        public uint SquashLowerBound { get; set; } = 5;
        public int RegExTimeOut { get; set; } = 1000;
        #endregion

        #region Constructor
        public SentenceSegmentor(int maxEmailLength,
                                int regExTimeOut,
                                float squashThresholdPercent,
             					uint squashLowerBound,
                                string precleanRegExStr = "",
                                string chunkRegexStr = "",
                                bool extendRegExTimeOutToAllMatches = false
								)
		{

            // Blank or whitespace-only pattern arguments keep the default patterns.
            if (!string.IsNullOrWhiteSpace(precleanRegExStr))
            {
                precleanRegExStrEmail = precleanRegExStr;
            }

            if (!string.IsNullOrWhiteSpace(chunkRegexStr))
            {
                this.chunkRegexStr = chunkRegexStr;
            }
            MaxEmailLength = maxEmailLength;
            SquashCountThresholdPercent = squashThresholdPercent;
            SquashLowerBound = squashLowerBound;
            RegExTimeOut = regExTimeOut;
            ExtendRegExTimeOutToAllMatches = extendRegExTimeOutToAllMatches;
            // The timeout is fixed into each Regex here, so changing RegExTimeOut after
            // construction does not affect matching. GetLinesFromEmail reads the value back from
            // chunkregex.MatchTimeout.
            precleanregex = new Regex(precleanRegExStrEmail, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline,
                                TimeSpan.FromMilliseconds(RegExTimeOut));
            chunkregex = new Regex(this.chunkRegexStr, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline,
                    TimeSpan.FromMilliseconds(RegExTimeOut));

        }
        #endregion

        public bool ExtendRegExTimeOutToAllMatches { get; set; }

		public float SquashCountThresholdPercent { get; set; }

        /// <summary>
        /// Takes multiple emails (messages) and splits into list of sentences/phrases
        /// </summary>
        /// <param name="emails"></param>
        /// <returns></returns>
		public SentenceSegmentationResult SplitEmails(IEnumerable<string> emails)
        {

			List<SentenceCount> sentenceList = new List<SentenceCount>();
			int charsSoFar = 0;

			uint emailSuccessCount = 0;
			bool maxCharLimitBroken = false;

            short skipEmailFailCount = 0;

			if (emails == null)
			{
				return null;
			}

			string originalEmail = string.Empty;

			foreach (string email in emails)
			{
				try
				{
					if (email.Length > MaxEmailLength)
                    {
						originalEmail = email.Substring(0, MaxEmailLength);
					}
					else
					{
						originalEmail = email;
					}

					originalEmail = precleanregex.Replace(originalEmail, string.Empty);

					charsSoFar += originalEmail.Length;

					// The running total already includes this email, and once it reaches
					// MaxCharLimit the email is dropped and the loop stops. For example, with a
					// limit of 100 and cleaned lengths of 60 then 50, the first email is chunked,
					// while the second brings the total to 110 and ends the batch with
					// emailSuccessCount at 1.
					if (MaxCharLimit == -1 || charsSoFar < MaxCharLimit)
					{
						List<string> emailLines = GetLinesFromEmail(originalEmail, true);

						foreach (string sentence in emailLines)
						{
							SentenceCount sCount = new SentenceCount(sentence, 1);
							sentenceList.Add(sCount);
						}
					}
					else
					{
						maxCharLimitBroken = true;
						break;
					}

					emailSuccessCount++;

				}
				catch (RegexMatchTimeoutException)
                {
                    // A timeout during cleaning or chunking adds nothing from this email and
                    // leaves emailSuccessCount unchanged. If chunking timed out, the email's
                    // length is already in charsSoFar.
                    skipEmailFailCount++;                    
                }
			}

            List<SentenceCount> conjoinedCountsSummed = AggregateSentenceList(sentenceList);

            if (SquashCountThresholdPercent > 0)
            {
                SquashCount(conjoinedCountsSummed);
            }

			SentenceSegmentationResult result = new SentenceSegmentationResult(maxCharLimitBroken, emailSuccessCount, conjoinedCountsSummed, skipEmailFailCount);

			return result;
		}

        public void SquashCount(List<SentenceCount> sentenceList)
        {
            uint totalCount = Convert.ToUInt32(sentenceList.Sum(sc => sc.Count));

            float thresholdCount = totalCount * SquashCountThresholdPercent / 100;

            // The threshold is the given percent of the summed counts, rounded up, but never below
            // SquashLowerBound.
            uint newThresholdCount = Math.Max(SquashLowerBound, Convert.ToUInt32(Math.Ceiling(thresholdCount)));

            if (sentenceList != null && sentenceList.Count > 0)
            {
                foreach (SentenceCount sc in sentenceList)
                {
                    if (sc.Count > newThresholdCount)
                    {
                        // Only the excess above the threshold is compressed to its square root,
                        // rounded up, and entries are changed in place. For example, with a total
                        // of 1000, 1 percent and a lower bound of 5, the threshold is max(5, 10) =
                        // 10. A count of 110 then becomes 10 + ceil(sqrt(100)) = 20, and a count
                        // of 12 stays 12.
                        uint newCount = Convert.ToUInt32(Math.Ceiling(Math.Sqrt(sc.Count - newThresholdCount)));

                        sc.Count = newCount + newThresholdCount;
                    }
                }
            }
        }
        /// <summary>
        /// Method to take collection of conjoinedCount ({Count, Sentence}) as input and map words with sum(count) as output
        /// [x,y,z] [x,y,z]  => [x=sum(count), y=sum(count), z=sum(count)]
        /// e.g. 1|this is a test
        ///      2|this is a test     =>  3|this is a test
        /// </summary>
        /// <param name="sentenceList"></param>
        /// <returns></returns>
        public List<SentenceCount> AggregateSentenceList(List<SentenceCount> sentenceList)
        {
            List<SentenceCount> conjoinedCountSummed = new List<SentenceCount>();

            if (sentenceList == null || sentenceList.Count == 0)
            {
                return conjoinedCountSummed;
            }

            // Sorting by descending count before grouping orders the groups by the highest single
            // count each sentence had. Grouping uses exact, case-sensitive string equality, and
            // the sum is taken as a long and clamped to uint.MaxValue.
            conjoinedCountSummed = sentenceList
                                       .OrderByDescending(x => x.Count)
                                       .GroupBy(x => x.Sentence)
                                       .Select(s => new SentenceCount()
                                       {
                                           Count = s.Sum(x => x.Count) < uint.MaxValue ? (uint)s.Sum(x => x.Count) : uint.MaxValue,
                                           Sentence = s.First().Sentence
                                       }).ToList();

            return conjoinedCountSummed; 
        }

        /// <summary>
        /// Get the sentences from an email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public List<string> GetLinesFromEmail(string email, bool isPrecleaned = true)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrWhiteSpace(email))
            {
                return result;
            }

			if (!isPrecleaned)
			{
				email = precleanregex.Replace(email, string.Empty);
			}

            // MatchCollection is filled lazily, so the matching work and any per-match timeout
            // happen inside the loop below, which the stopwatch therefore measures.
            MatchCollection chunkmc = chunkregex.Matches(email);

            Stopwatch sw = Stopwatch.StartNew();
            double timeoutms = chunkregex.MatchTimeout.TotalMilliseconds;
            foreach (Match chunkMatch in chunkmc)
            {
                // The regex expression can match an empty string,
                // need to ignore these instances as these are not valuable ngrams
                if (!string.IsNullOrWhiteSpace(chunkMatch.ToString()))
                {
                    result.Add(chunkMatch.ToString().Trim());
                }

                // With the extended option, the chunk timeout also caps the total time spent
                // across all matches of one email. SplitEmails catches the exception and skips the
                // whole email.
                if (ExtendRegExTimeOutToAllMatches && sw.ElapsedMilliseconds > timeoutms)
                {
                    result.Add(chunkMatch.ToString().Trim());
                    throw new RegexMatchTimeoutException("Iterating over all the matches exceeded configured timeout");
                }
            }
			return result;
        }
    }

}
