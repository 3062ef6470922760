/*
 * Reads a file as one email per line and counts its n-grams with the handler's default config and
 * the chosen normalizer. It then prints each n-gram and, last, the processed-email and total
 * n-gram counts.
 */
using System;
using System.IO;
using LMNGramCountGeneration.NGramCountProcessor;

namespace LMNGramCountGeneration.Examples
{
    /// <summary>
    /// Counts the n-grams of a file that holds one email a line and prints them.
    /// Usage: CountNgrams FILE [Speech|Speller|None]
    /// </summary>
    public static class Program
    {
        private static readonly string[] NormalizerNames = { "Speech", "Speller", "None" };

        public static int Main(string[] args)
        {
            // Accepts one or two arguments, and a second argument must match one of
            // NormalizerNames exactly. Anything else prints the usage line and exits with code 2.
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && Array.IndexOf(NormalizerNames, args[1]) < 0))
            {
                Console.Error.WriteLine("usage: CountNgrams FILE [Speech|Speller|None]");
                return 2;
            }

            // The name has already passed the case-sensitive list check, so Enum.Parse only sees a
            // listed name. With no second argument the normalizer defaults to Speech.
            var normalizerType = args.Length == 2 ? (NormalizerType)Enum.Parse(typeof(NormalizerType), args[1]) : NormalizerType.Speech;
            var handler = new NGramCountHandler();
            var result = (NGramCountResult)handler.GetNgrams(File.ReadAllLines(args[0]), normalizerType, handler.CreateDefaultConfig());
            // A null result is reported as no n-grams and still exits with 0.
            if (result == null)
            {
                Console.WriteLine("No n-grams found.");
                return 0;
            }

            foreach (Ngram ngram in result.NgramCountList)
            {
                Console.WriteLine(ngram.ToString());
            }

            Console.WriteLine("ProcessedEmailCount " + result.ProcessedEmailCount + ", TotalNGramCount " + result.TotalNGramCount);
            return 0;
        }
    }
}
