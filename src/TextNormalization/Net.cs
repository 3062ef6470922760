namespace LMNGramCountGeneration.TextNormalization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    ///     Contains the implementation of rich symbols and transducer-walking functions.
    /// </summary>
    public class Net
    {
        // The node number for the exit node.
        private static int exitNode = int.MaxValue;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Net" /> class.
        /// </summary>
        public Net()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Net" /> class from a string, a symbol string or a transducer source file.
        /// </summary>
        /// <param name="symbolTablearg">symbol table shared with the other nets</param>
        /// <param name="instr">the source, interpreted according to netsrctype</param>
        /// <param name="netsrctype">one of the NetSourceType values</param>
        public Net(SymbolTable symbolTablearg, string instr, int netsrctype)
        {
            // All three source types share this table, so a symbol number means the same string in
            // every net built from it.
            this.SymbolTable = symbolTablearg;
            if (netsrctype == NetSourceTypeString)
            {
                this.Initfromstring(instr);
                return;
            }

            if (netsrctype == NetSourceTypeSymbolString)
            {
                this.Initfromsymstring(instr);
                return;
            }

            if (netsrctype == NetSourceTypeFstFunction)
            {
                this.Initfromfstsrcfn(instr);
                return;
            }

            // Only the three NetSourceType values are accepted; any other value fails here rather
            // than leaving Arcs null.
            throw new Exception("unsupported netsrctype " + netsrctype);
        }

        /// <summary>
        ///     Valid values for the netsrctype argument - instr is a string of input symbols to be matched to
        ///     consecutive characters in the TN at runtime
        /// </summary>
        public static int NetSourceTypeString { get; set; } = 0;

        /// <summary>
        ///     Valid values for the netsrctype argument - instr is a string containing symbols to match in
        ///     sequence
        /// </summary>
        public static int NetSourceTypeSymbolString { get; set; } = 1;

        /// <summary>
        ///     Valid values for the netsrctype argument - instr is a filesystem path pointing to a  transducer source file
        /// </summary>
        public static int NetSourceTypeFstFunction { get; set; } = 2;

        /// <summary>
        ///     Gets or sets the symbol table used to map symbols to numbers.
        /// </summary>
        public SymbolTable SymbolTable { get; set; }

        /// <summary>
        ///     Gets or sets the arcs of the net.
        /// </summary>
        public Arc[] Arcs { get; set; }

        /// <summary>
        ///     Writes the source text corresponding to this net to the writeto stream.
        /// </summary>
        public void WriteSource(StreamWriter writeto)
        {
            // One line per arc in the same "from to in out cost" form that Initfromfstsrcfn reads,
            // with a space written as <sp/> so the line still splits into five fields.
            foreach (Arc r in this.Arcs)
            {
                string i = this.SymbolTable.GetString(r.InputSymbol);
                if (i == " ")
                {
                    i = "<sp/>";
                }

                string o = this.SymbolTable.GetString(r.OutputSymbol);
                if (o == " ")
                {
                    o = "<sp/>";
                }

                writeto.WriteLine(r.From.ToString() + " " + r.To.ToString() + " " + i + " " + o + " " + r.Cost);
            }

            // A lone node number is read back as a zero-cost epsilon arc from that node to the
            // exit node.
            writeto.WriteLine(exitNode);
        }

        /// <summary>
        ///     Similar to WriteSource, but going to filename instead of a stream.
        /// </summary>
        public void WriteSource(string fn)
        {
            // The writer is closed only on success; an exception from WriteSource leaves the file
            // open.
            var sw = new StreamWriter(fn);
            this.WriteSource(sw);
            sw.Close();
        }

        /// <summary>
        ///     Returns the text that comes from walking the net, optionally inserting spaces.
        /// </summary>
        /// <param name="spaces">indicates whether spaces should be inserted</param>
        public string WriteString(bool spaces = false)
        {
            var s = new StringBuilder();

            bool inglue = false;
            bool nospace = false;
            int nodenum = 0;
            int loopcount = 0;

            // Follows the first arc out of each node; after Transduce with beam 1 the walk is
            // expected to follow the best path.
            while (nodenum != exitNode)
            {
                // Guards against a cycle in the net; a walk past a million arcs yields an empty
                // string instead of hanging.
                if (loopcount > 1000000)
                {
                    return string.Empty;
                }

                int arcnum = this.FirstArcFrom(nodenum);
                // A node with no outgoing arc is a dead end before the exit, so the whole result
                // is empty.
                if (arcnum < 0)
                {
                    return string.Empty;
                }

                string ostring = this.SymbolTable.GetString(this.Arcs[arcnum].OutputSymbol);

                // No space before the first token, inside a glue span, or straight after a <glue/>
                // marker.
                bool wantspacehere = spaces && loopcount > 0 && !inglue && !nospace;

                // Tokens between <glue> and </glue> are joined without spaces; only the opening
                // marker may take a space before it.
                if (ostring == "<glue>")
                {
                    if (wantspacehere)
                    {
                        s.Append(" ");
                    }

                    inglue = true;
                }
                else if (ostring == "</glue>")
                {
                    inglue = false;
                }
                else if (ostring == "<glue/>")
                {
                    nospace = true;
                }
                else if (ostring != "<eps/>")
                {
                    if (wantspacehere)
                    {
                        s.Append(" ");
                    }

                    s.Append(ostring);
                    nospace = false;
                }

                nodenum = this.Arcs[arcnum].To;
                loopcount++;
            }

            return s.ToString();
        }

        /// <summary>
        ///     The main transduction function. Walks the arcs of this net and of txw together.
        /// </summary>
        public Net Transduce(Net txw, int beam)
        {
            var ret = new Net();
            ret.SymbolTable = txw.SymbolTable;

            var nodes = new Dictionary<NodePair, TxNode>();
            var arcstocheck = new Stack<TxArc>();
            // A dummy arc from (-1,-1) seeds the search at start pair (0,0) with zero cost and
            // epsilon symbols.
            arcstocheck.Push(new TxArc(new NodePair(-1, -1), new NodePair(0, 0), 0, 0, 0.0F, 0.0F));
            while (arcstocheck.Count > 0)
            {
                TxArc mca = arcstocheck.Pop();
                NodePair topair = mca.Topair;
                // Each node pair is created once; its cost starts at float.MaxValue so the first
                // arrival always lowers it.
                if (!nodes.ContainsKey(topair))
                {
                    nodes[topair] = new TxNode(float.MaxValue);
                }

                int mynode = mca.Topair.Mynode;
                int txwnode = mca.Topair.TxwNode;

                if (nodes[topair].Cumulcost > mca.CumulativeCost)
                {
                    nodes[topair] = nodes[topair].SetCumulCost(mca.CumulativeCost);
                }

                nodes[topair].Arcstome.Add(mca);

                // Records whether this pair was entered by an epsilon or a real output, used later
                // to bypass epsilon-only nodes.
                nodes[topair] = nodes[topair].SetReachedType(mca.OutputSymbol);

                // Keeps at most beam incoming arcs per pair, dropping the costliest after sorting
                // by cumulative cost; with beam 1 only the cheapest survives.
                while (nodes[topair].Arcstome.Count > beam)
                {
                    nodes[topair].Arcstome.Sort();
                    nodes[topair].Arcstome.RemoveAt(beam);
                }

                // Arcs out of a pair are expanded only once, so a pair reached again later only
                // adds incoming arcs without re-expanding.
                if (!nodes[topair].Didpathsfromherealready && txwnode != exitNode)
                {
                    int tn;
                    // MatchingArc may land on any arc with this node and input, so the loop also
                    // checks From and InputSymbol and stops at the first mismatch.
                    for (tn = txw.MatchingArc(txwnode, 0);
                        tn >= 0 && tn < txw.Arcs.Length && txw.Arcs[tn].From == txwnode &&
                        txw.Arcs[tn].InputSymbol == 0;
                        tn++)
                    {
                        // An epsilon-input arc of txw advances only txw; this net stays at mynode.
                        arcstocheck.Push(new TxArc(
                            mca.Topair,
                            new NodePair(mynode, txw.Arcs[tn].To),
                            0,
                            txw.Arcs[tn].OutputSymbol,
                            txw.Arcs[tn].Cost,
                            mca.CumulativeCost + txw.Arcs[tn].Cost));
                    }

                    if (mynode != exitNode)
                    {
                        int mt;
                        int mttn;
                        for (mt = this.FirstArcFrom(mynode);
                            mt >= 0 && mt < this.Arcs.Length && this.Arcs[mt].From == mynode;
                            mt++)
                        {
                            if (this.Arcs[mt].OutputSymbol == 0)
                            {
                                // just a deletion in the TN part
                                arcstocheck.Push(new TxArc(
                                    mca.Topair,
                                    new NodePair(this.Arcs[mt].To, txwnode),
                                    this.Arcs[mt].InputSymbol,
                                    0,
                                    this.Arcs[mt].Cost,
                                    mca.CumulativeCost + this.Arcs[mt].Cost));
                            }
                            else
                            {
                                // An output of this net must be consumed as input by txw; both
                                // nets advance together and the costs add.
                                for (mttn = txw.MatchingArc(txwnode, this.Arcs[mt].OutputSymbol);
                                    mttn >= 0 && mttn < txw.Arcs.Length && txw.Arcs[mttn].From == txwnode &&
                                    txw.Arcs[mttn].InputSymbol == this.Arcs[mt].OutputSymbol;
                                    mttn++)
                                {
                                    arcstocheck.Push(new TxArc(
                                        mca.Topair,
                                        new NodePair(this.Arcs[mt].To, txw.Arcs[mttn].To),
                                        this.Arcs[mt].InputSymbol,
                                        txw.Arcs[mttn].OutputSymbol,
                                        this.Arcs[mt].Cost + txw.Arcs[mttn].Cost,
                                        mca.CumulativeCost + this.Arcs[mt].Cost + txw.Arcs[mttn].Cost));
                                }
                            }
                        }
                    }

                    // Marked complete also when mynode is at exit, so txw's epsilon arcs out of
                    // the pair are expanded once.
                    nodes[topair] = nodes[topair].SetComplete();
                }
            }

            // Without a path that reaches exit in both nets the transduction fails, signalled by
            // an empty arc array.
            var firstpair = new NodePair(exitNode, exitNode);
            if (!nodes.ContainsKey(firstpair))
            {
                ret.Arcs = new Arc[0];
                return ret;
            }

            var arclist = new List<Arc>();
            int ncount = 1;
            // The new net is built backwards from the exit pair, keeping exit as int.MaxValue and
            // the start pair as node 0.
            nodes[firstpair] = nodes[firstpair].Setnewnetnodenum(exitNode);
            nodes[new NodePair(0, 0)] = nodes[new NodePair(0, 0)].Setnewnetnodenum(0);
            var st = new Stack<NodePair>();
            st.Push(firstpair);
            while (st.Count > 0)
            {
                NodePair top = st.Pop();

                // Count is read each pass because the loop body appends bypass arcs to this same
                // list.
                for (int i = 0; i < nodes[top].Arcstome.Count; i++)
                {
                    TxArc pair = nodes[top].Arcstome[i];
                    NodePair frompair = pair.Frompair;

                    // An epsilon arc into exit is folded into the arcs entering its source,
                    // copying their outputs and adding its cost.
                    if (top.Mynode == exitNode && top.TxwNode == exitNode && pair.OutputSymbol == 0)
                    {
                        // This is the first exit TxNode and it's reached by epsi deletion; come back to it later to fill it in
                        if (frompair.Mynode != 0 || frompair.TxwNode != 0)
                        {
                            foreach (TxArc pa2 in nodes[frompair].Arcstome)
                            {
                                nodes[top].Arcstome.Add(new TxArc(pa2.Frompair, top, pair.InputSymbol, pa2.OutputSymbol, pa2.Cost + pair.Cost, pair.CumulativeCost));
                            }

                            continue;
                        }
                    }

                    // A node entered only by epsilon outputs is skipped: each of its incoming arcs
                    // is joined to this arc, keeping this arc's output.
                    if (nodes[frompair].Reachedbyepsosym && !nodes[frompair].Reachedbynonepsosym)
                    {
                        // epsi-substitute to get around this node. At runtime, need to remove this epsilon deletion from output
                        if (frompair.Mynode != 0 || frompair.TxwNode != 0)
                        {
                            foreach (TxArc pa2 in nodes[frompair].Arcstome)
                            {
                                nodes[top].Arcstome.Add(new TxArc(pa2.Frompair, top, pair.InputSymbol, pair.OutputSymbol, pa2.Cost + pair.Cost, pair.CumulativeCost));
                            }

                            continue;
                        }
                    }

                    // A pair gets a new number on first sight and only then is pushed, so each
                    // node's incoming arcs are walked once.
                    bool pushit = nodes[frompair].Newnetnodenum == -1;
                    if (pushit)
                    {
                        nodes[frompair] = nodes[frompair].Setnewnetnodenum(ncount++);
                    }

                    arclist.Add(new Arc(
                        nodes[frompair].Newnetnodenum,
                        nodes[top].Newnetnodenum,
                        pair.InputSymbol,
                        pair.OutputSymbol,
                        pair.Cost));

                    if (pushit)
                    {
                        st.Push(frompair);
                    }
                }
            }

            ret.Arcs = arclist.ToArray();

            // Restores the sort order FirstArcFrom and MatchingArc need for binary search.
            ret.SortAndIndex();

            return ret;
        }

        private void Initfromstring(string instr)
        {
            // Builds a straight chain 0,1,...,exit with one arc per character, each mapping a
            // character to itself at zero cost.
            this.Arcs = new Arc[instr.Length];
            for (int i = 0; i < instr.Length; i++)
            {
                string s = instr.Substring(i, 1);
                int inOutSym = this.SymbolTable.GetNumber(s);
                // A character missing from the table leaves an empty net, which Apply treats as a
                // failed input.
                if (inOutSym == SymbolTable.NotFound)
                {
                    this.Arcs = new Arc[0];
                    return;
                }

                // The last character's arc points at exitNode; for "ab" this gives 0->1 'a' and
                // 1->exit 'b'.
                this.Arcs[i] = new Arc(i, i == instr.Length - 1 ? exitNode : i + 1, inOutSym, inOutSym, 0.0F);
            }
        }

        private void Initfromsymstring(string instr)
        {
            // Same chain as Initfromstring but one arc per space-separated symbol; empty input
            // gives no arcs.
            string[] symarr = instr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            this.Arcs = new Arc[symarr.Length];
            for (int i = 0; i < symarr.Length; i++)
            {
                int inOutSym = this.SymbolTable.GetNumber(symarr[i]);
                if (inOutSym == SymbolTable.NotFound)
                {
                    this.Arcs = new Arc[0];
                    return;
                }

                this.Arcs[i] = new Arc(i, i == symarr.Length - 1 ? exitNode : i + 1, inOutSym, inOutSym, 0.0F);
            }
        }

        private void Initfromfstsrcfn(string fstsrcfn)
        {
            using (var sr = new StreamReader(fstsrcfn))
            {
                int arcsCount = 0;
                int linenum = 0;
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    linenum++;
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // Lines with 4 or 5 fields are arcs and with 1 or 2 fields are final nodes;
                    // both take one array slot.
                    string[] parts = line.Split('\t', ' ');
                    if (parts.Length == 5 || parts.Length == 4 || parts.Length == 2 || parts.Length == 1)
                    {
                        // 0 1 n two 2
                        arcsCount++;
                    }
                    else
                    {
                        throw new Exception("can't parse line " + linenum + ": " + line);
                    }
                }

                // read it again now we know how many lines there are...

                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                // After seeking, the reader's buffer still holds old data and must be dropped
                // before rereading.
                sr.DiscardBufferedData();

                this.Arcs = new Arc[arcsCount];
                int symnum = 0;
                linenum = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    linenum++;
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    string[] parts = line.Split('\t', ' ');
                    if (parts.Length == 5 || parts.Length == 4)
                    {
                        // If spaces are in the string, they must be escaped as "<sp/>" in
                        // order to allow for string splitting. But in the normalized output stream, spaces
                        // are the default "glue together the tokens in the output string" character. This
                        // is a bit confusing, and, hopefully not error-prone, so let it stand for now.
                        this.Arcs[symnum++] = new Arc(
                            int.Parse(parts[0]),
                            int.Parse(parts[1]),
                            this.SymbolTable.AddSymbol(parts[2] == "<sp/>" ? " " : parts[2]),
                            this.SymbolTable.AddSymbol(parts[3] == "<sp/>" ? " " : parts[3]),
                            parts.Length == 5 ? float.Parse(parts[4]) : 0.0F);
                    }
                    else if (parts.Length == 2 || parts.Length == 1)
                    {
                        // A final-node line becomes an epsilon arc to exitNode, with the optional
                        // second field as its cost.
                        this.Arcs[symnum++] = new Arc(int.Parse(parts[0]), exitNode, 0, 0, parts.Length == 2 ? float.Parse(parts[1]) : 0.0F); // to: exit, io: epsi
                    }
                    else
                    {
                        throw new Exception("can't (re)-parse line " + linenum + ": " + line);
                    }
                }

                // Both passes must count the same lines; a difference means the file changed
                // between reads.
                if (symnum != this.Arcs.Length)
                {
                    throw new Exception("miscalculated num arcs!");
                }
            }

            // sort the list and create an index by node number
            this.SortAndIndex();
        }

        private void SortAndIndex()
        {
            // dump any ordering info and sort anew...

            for (int i = 0; i < this.Arcs.Length; i++)
            {
                // Index fields are cleared before sorting so stale values cannot affect the
                // comparison.
                this.Arcs[i].FromSameNodeSetIndex = this.Arcs[i].FromSameNodeWithSameInputSymbolIndex = 0;
            }

            Array.Sort(this.Arcs);

            for (int i = 0; i < this.Arcs.Length; i++)
            {
                if (i > 0 && this.Arcs[i].From == this.Arcs[i - 1].From)
                {
                    // Counts position within the run of arcs sharing a From node, and within that,
                    // sharing an input symbol.
                    this.Arcs[i].FromSameNodeSetIndex = this.Arcs[i - 1].FromSameNodeSetIndex + 1;

                    if (this.Arcs[i].InputSymbol == this.Arcs[i - 1].InputSymbol)
                    {
                        this.Arcs[i].FromSameNodeWithSameInputSymbolIndex =
                            this.Arcs[i - 1].FromSameNodeWithSameInputSymbolIndex + 1;
                    }
                }
            }
        }

        private int FirstArcFrom(int fromnodenum)
        {
            // The probe uses -1 for input and output so it sorts at or before the first real arc
            // from that node.
            var x = new Arc(fromnodenum, -1, -1, -1, 0.0F, 0, 0);
            return Array.BinarySearch(this.Arcs, x);
        }

        // gives the first matching arc, if available
        private int MatchingArc(int fromnodenum, int isymbol)
        {
            // A negative result means no exact match; callers' loops then stop at once because
            // they require tn >= 0.
            var x = new Arc(fromnodenum, -1, isymbol, -1, 0.0F, -1, 0);
            return Array.BinarySearch(this.Arcs, x);
        }

        // In the transduction routine, rather than carrying around the current node number in each case, I
        // carry around both nodes. That is, a NodePair is in control of the traversal.
        private struct NodePair : IComparable, IEquatable<NodePair>, IComparable<NodePair>
        {
            // I never need to sort these so it doesn't matter how they're ordered.
            public NodePair(int myarg, int txwarg)
            {
                this.Mynode = myarg;
                this.TxwNode = txwarg;
            }

            public int Mynode { get; set; }

            public int TxwNode { get; set; }

            public int CompareTo(object obj)
            {
                if (obj is NodePair)
                {
                    return this.CompareTo((NodePair)obj);
                }

                return -1;
            }

            public int CompareTo(NodePair other)
            {
                // Any unequal pair compares as -1 both ways, so this order is not usable for
                // sorting.
                if (this.Mynode != other.Mynode || this.TxwNode != other.TxwNode)
                {
                    return -1;
                }

                return 0;
            }

            public override int GetHashCode()
            {
                // Different pairs can share a hash, e.g. (0,33) and (1,0); Equals keeps them apart
                // in the dictionary.
                return (this.Mynode * 33) + this.TxwNode;
            }

            // currently needed for gethashcode
            public bool Equals(NodePair other)
            {
                return this.Mynode == other.Mynode && this.TxwNode == other.TxwNode;
            }

            // currently needed for gethashcode
            public override bool Equals(object obj)
            {
                return obj is NodePair && this.Equals((NodePair)obj);
            }
        }

        private struct TxArc : IComparable
        {
            // I keep the from and to node pair separately because it's a lot easier to deal with.
            public TxArc(NodePair fromarg, NodePair toarg, int isymarg, int osymarg, float costarg, float cumulcostarg)
            {
                this.Frompair = fromarg;
                this.Topair = toarg;
                this.InputSymbol = isymarg;
                this.OutputSymbol = osymarg;
                this.Cost = costarg;
                this.CumulativeCost = cumulcostarg;
            }

            public NodePair Frompair { get; set; }

            public NodePair Topair { get; set; }

            public int InputSymbol { get; set; }

            public int OutputSymbol { get; set; }

            public float Cost { get; set; }

            public float CumulativeCost { get; set; }

            public int CompareTo(object obj)
            {
                var x = (TxArc)obj;
                // Orders by cumulative cost only, so Sort puts the cheapest arriving path first.
                return this.CumulativeCost.CompareTo(x.CumulativeCost);
            }
        }

        // dualsrc transducer Node
        private struct TxNode
        {
            public float Cumulcost;
            public List<TxArc> Arcstome;
            public int Newnetnodenum;
            public bool Reachedbyepsosym;
            public bool Reachedbynonepsosym;
            public bool Didpathsfromherealready;

            public TxNode(float cumulcostarg)
            {
                this.Arcstome = new List<TxArc>();
                this.Cumulcost = cumulcostarg;
                this.Didpathsfromherealready = false;
                this.Newnetnodenum = -1;
                this.Reachedbyepsosym = this.Reachedbynonepsosym = false;
            }

            public TxNode Setnewnetnodenum(int nodenumarg)
            {
                TxNode t = this;
                t.Newnetnodenum = nodenumarg;
                return t;
            }

            public TxNode SetCumulCost(float ccarg)
            {
                TxNode t = this;
                t.Cumulcost = ccarg;
                return t;
            }

            public TxNode SetComplete()
            {
                TxNode t = this;
                t.Didpathsfromherealready = true;
                return t;
            }

            public TxNode SetReachedType(int osym)
            {
                TxNode t = this;
                if (osym == 0)
                {
                    t.Reachedbyepsosym = true;
                }
                else
                {
                    t.Reachedbynonepsosym = true;
                }

                return t;
            }
        }
    }
}
