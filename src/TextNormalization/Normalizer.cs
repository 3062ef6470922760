namespace LMNGramCountGeneration.TextNormalization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    ///     The main entry point for the TN subsystem. read a collection of .fst source files to form the full tokenization
    ///     and verbalization automata.
    /// </summary>
    public class Normalizer
    {
        private static readonly string[] FstfnlistForSpeech = new[]
                                                                  {
                                                                      "en.email.tokenize.src",
                                                                      "en.email.toks2words.src"
                                                                  };

        private static readonly string[] FstfnlistForSpeller = new[]
                                                                   {
                                                                        "en.email4splr.tokenize.src",
                                                                        "en.email4splr.toks2words.src"
                                                                   };

        /// <summary>
        /// Each normalizer loads its transducer files once, on first use, and the instance is
        /// shared afterwards.
        /// </summary>
        private static readonly Lazy<Normalizer> SpeechLazy = new Lazy<Normalizer>(() => new Normalizer(FstfnlistForSpeech));

        private static readonly Lazy<Normalizer> SpellerLazy =
            new Lazy<Normalizer>(() => new Normalizer(FstfnlistForSpeller));

        // beam over the entire TN transduction network, but don't prune the input (spellchecked symbols); we want all of them
        private const int Beam = 256;

        // Used for debugging only
        private const bool Inversemode = false;

        private SymbolTable mySymbolTable = new SymbolTable();

        private List<Net> fstlist = new List<Net>();

        // Can also set a debug stream writer to develop a debug-output file on disk
        private StreamWriter dbgsw = null;

        /// <summary>
        ///     Prevents a default instance of the Normalizer class from being created.
        /// </summary>
        private Normalizer(string[] fstfnlist)
        {
            this.fstlist = new List<Net>();
            foreach (string fstsrcpath in fstfnlist)
            {
                // Files are read from a Resources folder under the application directory; a
                // missing file throws before parsing.
                string fullpath = Path.Combine(ApplicationPath, "Resources", fstsrcpath);
                this.ValidateSourceFile(fullpath);

                // All stages add to one symbol table so output numbers of one stage match input
                // numbers of the next.
                this.fstlist.Add(new Net(this.mySymbolTable, fullpath, Net.NetSourceTypeFstFunction));
                if (this.dbgsw != null)
                {
                    this.dbgsw.WriteLine("FSTFROM: " + fstsrcpath);
                    this.fstlist[this.fstlist.Count - 1].WriteSource(this.dbgsw);
                }
            }
        }

        /// <summary>
        ///     Gets a singleton instance of the speech normalizer.
        /// </summary>
        /// <value>
        ///     Instance of <see cref="Normalizer" />.
        /// </value>
        public static Normalizer Instance
        {
            get
            {
                return SpeechLazy.Value;
            }
        }

        public static Normalizer SpellerInstance
        {
            get
            {
                return SpellerLazy.Value;
            }
        }

        /// <summary>
        ///     Gets the absolute path of the directory where the executable resides.
        /// </summary>
        /// <value>
        ///     Absolute path of the directory where the executable resides.
        /// </value>
        public static string ApplicationPath
        {
            get
            {
                // RelativeSearchPath is used when set, as in hosted app domains, else the base
                // directory.
                return string.IsNullOrWhiteSpace(AppDomain.CurrentDomain.RelativeSearchPath)
                           ? AppDomain.CurrentDomain.BaseDirectory
                           : AppDomain.CurrentDomain.RelativeSearchPath;
            }
        }

        /// <summary>
        /// Validates the supplied source file path.
        /// </summary>
        /// <param name="filePath">Absolute path of the file to be validated.</param>
        public void ValidateSourceFile(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                throw new ApplicationException("Tn source file does not exist exception " + filePath);
            }
        }

        /// <summary>
        ///     runs the pipeline of FST stages in Fstfnlist over the tninput
        /// </summary>
        /// <returns>quoted output</returns>
        public string Apply(string tninput)
        {
            // A character not in the symbol table gives an empty net; the loop then skips every
            // stage and the result is empty.
            Net txnet = new Net(this.mySymbolTable, tninput, Net.NetSourceTypeString);

            if (this.dbgsw != null)
            {
                this.dbgsw.WriteLine("STARTFST:");
                txnet.WriteSource(this.dbgsw);
            }

            // Stops early once a stage leaves no path, since later stages cannot recover one.
            for (int i = 0; i < this.fstlist.Count && txnet.Arcs.Length != 0; i++)
            {
                txnet = txnet.Transduce(this.fstlist[i], i == this.fstlist.Count - 1 ? 1 : Beam);
                if (this.dbgsw != null)
                {
                    this.dbgsw.WriteLine("AFTERAPPLYING-" + i + ":");
                    txnet.WriteSource(this.dbgsw);
                }
            }

            string s = txnet.WriteString(true);
            // Sentence markers are added only to non-empty output, so a failed sentence stays an
            // empty string.
            if (s.Length > 0)
            {
                s = "<s> " + s + " </s>";
            }

            return s;
        }
    }
}
