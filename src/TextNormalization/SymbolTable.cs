namespace LMNGramCountGeneration.TextNormalization
{
    using System.Collections.Generic;

    /// <summary>
    ///     The SymbolTable class contains the mapping between string input token sequences and integers
    /// </summary>
    public class SymbolTable
    {
        /// <summary>
        ///     The SymbolTable class contains the mapping between string input token sequences and integers
        /// </summary>
        private Dictionary<int, string> i2s;

        /// <summary>
        ///     The SymbolTable class contains the mapping between string input token sequences and integers
        /// </summary>
        private Dictionary<string, int> s2i;

        /// <summary>
        ///     intialise the symbol (never-ever) to 0 (our convention, not OpenFst's).
        /// </summary>
        public SymbolTable()
        {
            this.i2s = new Dictionary<int, string>();
            this.s2i = new Dictionary<string, int>();
            // Epsilon is added first so it always gets number 0, which Net treats as the empty
            // symbol.
            this.AddSymbol("<eps/>");
        }

        // The value returned by getNumber when the lookup failed
        public static int NotFound { get; } = -1;

        // symboltable maps numbers to strings. i2s keys in increasing oder avoiding the need to maintain the max size.
        public int AddSymbol(string symbolString)
        {
            // Accept the OpenFst spelling of epsilon
            if (symbolString == "<eps>")
            {
                symbolString = "<eps/>";
            }

            if (this.s2i.ContainsKey(symbolString))
            {
                return this.s2i[symbolString];
            }

            // Numbers are handed out as 0,1,2... in insertion order, so the next one is always the
            // current count.
            int num = this.s2i.Count;
            this.s2i[symbolString] = num;
            this.i2s[num] = symbolString;
            return num;
        }

        // reverse symboltable lookups
        public int GetNumber(string symbolString)
        {
            if (!this.s2i.ContainsKey(symbolString))
            {
                return NotFound;
            }

            return this.s2i[symbolString];
        }

        // symboltable lookups
        public string GetString(int symbolNumber)
        {
            if (!this.i2s.ContainsKey(symbolNumber))
            {
                // An unknown number yields an empty string rather than throwing.
                return string.Empty;
            }

            return this.i2s[symbolNumber];
        }
    }
}
