/*
 * Holds a weighted arc between integer node ids, with input and output symbols, a cost, and two
 * secondary indices that fix its place when arcs are sorted.
 */
using System;

namespace LMNGramCountGeneration.TextNormalization
{
    public class Arc : IComparable
    {
        public Arc(int fromarg, int toarg, int isymarg, int osymarg, float costarg)
        {
            From = fromarg;
            To = toarg;
            InputSymbol = isymarg;
            OutputSymbol = osymarg;
            Cost = costarg;
            // The short constructor sets both ordering indices to 0.
            FromSameNodeSetIndex = 0;
            FromSameNodeWithSameInputSymbolIndex = 0;
        }
        public Arc(int fromarg, int toarg, int isymarg, int osymarg, float costarg,
            int fromsamenodesetindexarg, int fromsamenodewithsameisymsetindexarg)
        {
            From = fromarg;
            To = toarg;
            InputSymbol = isymarg;
            OutputSymbol = osymarg;
            Cost = costarg;
            FromSameNodeSetIndex = fromsamenodesetindexarg;
            FromSameNodeWithSameInputSymbolIndex = fromsamenodewithsameisymsetindexarg;
        }
        public int From { get; set; }
        public int To { get; set; }
        public int InputSymbol { get; set; }
        public int OutputSymbol { get; set; }
        public float Cost { get; set; }

        public int FromSameNodeSetIndex { get; set; }
        public int FromSameNodeWithSameInputSymbolIndex { get; set; }
        /// <summary>
        /// Orders arcs by From. Then, if either arc has InputSymbol -1, it orders by
        /// FromSameNodeSetIndex alone; otherwise by InputSymbol and finally
        /// FromSameNodeWithSameInputSymbolIndex. To, OutputSymbol and Cost never affect the order.
        /// For example, two arcs from node 3 with input 7 and indices 0 and 1 sort by those
        /// indices.
        /// </summary>
        public int CompareTo(object obj)
        {
            Arc ot = (Arc)obj;
            if (From != ot.From) return From - ot.From;
            if ((InputSymbol == -1) || (ot.InputSymbol == -1))
                return FromSameNodeSetIndex - ot.FromSameNodeSetIndex;
            if (InputSymbol != ot.InputSymbol) return InputSymbol - ot.InputSymbol;
            return FromSameNodeWithSameInputSymbolIndex - ot.FromSameNodeWithSameInputSymbolIndex;
        }
    }
}
