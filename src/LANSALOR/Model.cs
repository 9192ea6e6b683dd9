/*
 * Builds and validates a rule model, and combines variable binding vectors from pattern matching.
 * Model stores rules, patterns, a term, a symbol table, a set of variable ids and a set of
 * excluded ids. Its constructor resolves excluded names to ids and throws if any rule fails the
 * well-formedness check. bindings holds one optional Node per variable id; its merge methods
 * combine vectors slot by slot and return None on the first conflicting slot. Pattern pairs a
 * compartment with a name and a rate-function source. nfa_tt_entry is an immutable four-field
 * record with F#-style structural equality, ordering and hashing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text;
namespace LANSALOR
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class Model
    {
        /// <summary>
        /// Holds the caller's array itself rather than a copy, so later changes to that array show
        /// up here. Every element passed the well-formedness check when the constructor ran.
        /// </summary>
        internal Rule[] _rules;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Rule[] rules
        {
            get
            {
                return _rules;
            }
        }
        /// <summary>
        /// The only public mutable field of Model, so any caller can swap the term after
        /// construction without any check.
        /// </summary>
        public Compartment term;
        internal SymbolTable _symbols;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public SymbolTable symbols
        {
            get
            {
                return _symbols;
            }
        }
        /// <summary>
        /// The set of variable ids exactly as the caller passed it; the constructor neither checks
        /// nor derives it.
        /// </summary>
        internal FSharpSet<Int32> _variables;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpSet<Int32> variables
        {
            get
            {
                return _variables;
            }
        }
        internal Pattern[] _patterns;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public Pattern[] patterns
        {
            get
            {
                return _patterns;
            }
        }
        /// <summary>
        /// Holds ids rather than the names given to the constructor, so only names known to the
        /// symbol table end up here.
        /// </summary>
        internal FSharpSet<Int32> _exclude;
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpSet<Int32> exclude
        {
            get
            {
                return _exclude;
            }
        }
        /// <summary>
        /// Resolves excluded names, stores every field, then validates the rules. An invalid rule
        /// makes the constructor throw after the fields are set, so no caller receives the object.
        /// For example, if idsByName maps "x" to 3 and has no "q", passing exclude {"x","q"} stores
        /// {3}.
        /// </summary>
        public Model(Rule[] r, Pattern[] p, Compartment t, SymbolTable s, FSharpSet<Int32> vars, FSharpSet<String> exclude)
        {
            // Turns excluded names into variable ids through s.idsByName; names absent from that
            // map are dropped without error.
            FSharpSet<Int32> patExclude = SetModule.Map<FSharpOption<Int32>, Int32>(
                FSharpFunc<FSharpOption<Int32>, Int32>.FromConverter(o => o.Value),
                SetModule.Filter<FSharpOption<Int32>>(
                    FSharpFunc<FSharpOption<Int32>, bool>.FromConverter(o => o != null),
                    SetModule.Map<String, FSharpOption<Int32>>(
                        FSharpFunc<String, FSharpOption<Int32>>.FromConverter(str => MapModule.TryFind(str, s.idsByName)),
                        exclude)));
            this._rules = r;
            this.term = t;
            this._symbols = s;
            this._variables = vars;
            this._patterns = p;
            this._exclude = patExclude;
            // An empty rule array passes, because ForAll over no elements is true.
            if (checkForWellFormedRules(this._rules))
            {
            }
            else
            {
                // This is a plain Exception, so callers can only tell this failure apart by its
                // message.
                throw new Exception("Not Well Formed Rules !");
            }
        }
        /// <summary>
        /// ForAll stops at the first rule that fails and returns false. An empty array returns
        /// true.
        /// </summary>
        public static bool checkForWellFormedRules(Rule[] rs)
        {
            return ArrayModule.ForAll<Rule>(FSharpFunc<Rule, bool>.FromConverter(r => Model.isWellFormedRule(r)), rs);
        }
        /// <summary>
        /// A rule is well formed when its right side has no variable that its left side lacks.
        /// </summary>
        public static bool isWellFormedRule(Rule r)
        {
            return new Internals.Helpers.RuleVariablesCovered().Invoke(r);
        }
        /// <summary>
        /// Each rule and each pattern is preceded by a newline under its own header. The "RLES"
        /// header text is printed as written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder cs = new StringBuilder();
            for (int i = 0; i < _rules.Length; i = i + 1)
            {
                Rule r = _rules[i];
                cs.Append("\n" + r.ToString());
            }
            StringBuilder pat = new StringBuilder();
            for (int i = 0; i < _patterns.Length; i = i + 1)
            {
                Pattern p = _patterns[i];
                pat.Append("\n" + p.ToString());
            }
            // A null term or symbol table here throws NullReferenceException, since ToString is
            // called on each directly.
            return "LANSALOR Model\n" + "----RLES :" + cs.ToString() + "\n" + "----TERM :\n" + term.ToString() + "\n" + "----SYMBOLS :\n" + symbols.ToString() + "\n" + "----PATTERN :\n" + pat.ToString();
        }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class bindings
    {
        /// <summary>
        /// Slot i holds the value bound to variable id i. F# None is null at runtime, so a null
        /// slot means unbound. The length is fixed when the vector is created.
        /// </summary>
        public FSharpOption<Node>[] bind;
        /// <summary>
        /// Creates a vector of size slots, all unbound.
        /// </summary>
        public bindings(int size)
        {
            bind = ArrayModule.Create<FSharpOption<Node>>(size, null);
        }
        /// <summary>
        /// Slot i of the result comes from l[i] through optionToNode. For example, [Some [4;7];
        /// None] gives slot 0 a Sequence of constants 4 and 7, and leaves slot 1 unbound.
        /// </summary>
        public bindings(FSharpOption<FSharpList<Int32>>[] l)
        {
            bind = ArrayModule.Create<FSharpOption<Node>>(l.Length, null);
            FSharpOption<Node>[] converted = new FSharpOption<Node>[l.Length];
            for (int i = 0; i < l.Length; i = i + 1)
            {
                converted[i] = bindings.optionToNode(l[i]);
            }
            this.bind = converted;
        }
        /// <summary>
        /// None stays None; a list of element ids becomes a sequence of those elements, in order.
        /// </summary>
        public static FSharpOption<Node> optionToNode(FSharpOption<FSharpList<Int32>> o)
        {
            if (o == null)
            {
                return null;
            }
            System.Collections.Generic.List<Element> elements = new System.Collections.Generic.List<Element>();
            foreach (int id in o.Value)
            {
                elements.Add(new ConstantElement(id));
            }
            return FSharpOption<Node>.Some(new Sequence(FSharpOption<System.Collections.Generic.List<Element>>.Some(elements), null));
        }
        public int Length
        {
            get
            {
                return bind.Length;
            }
        }
        /// <summary>
        /// Only the upper bound is checked. A negative index reaches the array access, which throws
        /// IndexOutOfRangeException instead of the custom message.
        /// </summary>
        public FSharpOption<Node> this [int i]
        {
            get
            {
                if (i < bind.Length)
                {
                    return bind[i];
                }
                else
                {
                    throw new Exception("Try to get a not know identifier");
                }
            }
            set
            {
                if (i < bind.Length)
                {
                    bind[i] = value;
                }
                else
                {
                    throw new Exception("Try to set a not know identifier");
                }
            }
        }
        /// <summary>
        /// True when every slot is unbound. A zero-length vector also counts as empty.
        /// </summary>
        public bool isEmpty
        {
            get
            {
                return ArrayModule.ForAll<FSharpOption<Node>>(FSharpFunc<FSharpOption<Node>, bool>.FromConverter(r => r == null), bind);
            }
        }
        /// <summary>
        /// Starts the result as a shallow clone of b2, then walks b1's slots. An empty b2 slot is
        /// filled from b1, equal values are kept, and differing values mark a conflict that makes
        /// the result None. For example, b1=[Some a; None; Some c] and b2=[Some a; Some b; Some d]
        /// agree on slot 0 and keep b in slot 1, but c and d conflict in slot 2, so the result is
        /// None. b2 must have at least b1.Length slots, or its indexer throws.
        /// </summary>
        public static FSharpOption<bindings> mergeBindings(bindings b1, bindings b2)
        {
            // Once a conflict is set, hasValue is forced false for the remaining slots, so the
            // loop runs to the end without doing more work.
            FSharpRef<bool> test = new FSharpRef<bool>(false);
            bindings res = new bindings(b1.Length);
            res.bind = (FSharpOption<Node>[])b2.bind.Clone();
            for (int index = 0; index <= b1.Length - 1; index = index + 1)
            {
                bool hasValue;
                if (!test.contents)
                {
                    // Values are compared with F# generic equality, so two separately built Nodes
                    // match when their own equality says they are equal.
                    hasValue = !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Node>>(b1[index], null);
                }
                else
                {
                    hasValue = false;
                }
                if (hasValue)
                {
                    if (b2[index] == null)
                    {
                        res[index] = b1[index];
                    }
                    else if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Node>>(b2[index], b1[index]))
                    {
                    }
                    else
                    {
                        test.contents = true;
                    }
                }
            }
            if (test.contents)
            {
                return null;
            }
            else
            {
                return FSharpOption<bindings>.Some(res);
            }
        }
        /// <summary>
        /// Folds every vector into a clone of bl[0]. For each slot it visits bl[1] onward, filling
        /// an empty result slot and flagging any value that differs. size is used only when bl is
        /// empty, which yields an all-unbound vector. Otherwise the length comes from bl[0], and
        /// every later vector must be at least that long. For example, [None; Some x], [Some y;
        /// None] and [Some y; Some x] merge to [Some y; Some x], while [Some a] and [Some b] give
        /// None.
        /// </summary>
        public static FSharpOption<bindings> mergeArrayOfBindings(bindings[] bl, int size)
        {
            if (bl.Length == 0)
            {
                return FSharpOption<bindings>.Some(new bindings(size));
            }
            else
            {
                FSharpRef<bool> test = new FSharpRef<bool>(false);
                int length_bindings = bl[0].Length;
                bindings res = new bindings(length_bindings);
                res.bind = (FSharpOption<Node>[])bl[0].bind.Clone();
                for (int index = 0; index <= length_bindings - 1; index = index + 1)
                {
                    for (int i = 1; i < bl.Length; i = i + 1)
                    {
                        bool hasValue;
                        if (!test.contents)
                        {
                            hasValue = !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Node>>(bl[i][index], null);
                        }
                        else
                        {
                            hasValue = false;
                        }
                        if (hasValue)
                        {
                            if (res[index] == null)
                            {
                                res[index] = bl[i][index];
                            }
                            else if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<Node>>(res[index], bl[i][index]))
                            {
                                // Skips to the next vector for the same slot, the same as falling
                                // through.
                                continue;
                            }
                            else
                            {
                                test.contents = true;
                            }
                        }
                    }
                }
                // A single conflict anywhere discards the whole merge, even if other slots agreed.
                if (test.contents)
                {
                    return null;
                }
                else
                {
                    return FSharpOption<bindings>.Some(res);
                }
            }
        }
        /// <summary>
        /// Folds the lists left to right with mergeBindingsList, so each step merges the running
        /// result with the next list. For example, with three lists, the first two are merged and
        /// that result is then merged with the third.
        /// </summary>
        public static FSharpOption<FSharpList<bindings>> mergeArrayOfBindingsList(FSharpList<bindings>[] bla)
        {
            int nb = bla.Length;
            switch (nb)
            {
                // An empty array yields None, the same value a failed merge yields. This differs
                // from mergeArrayOfBindings, which returns an empty vector for no input.
                case 0:
                    return null;
                case 1:
                    return FSharpOption<FSharpList<bindings>>.Some(bla[0]);
                default:
                {
                    FSharpOption<FSharpList<bindings>> final = FSharpOption<FSharpList<bindings>>.Some(bla[0]);
                    for (int index = 1; index <= nb - 1; index = index + 1)
                    {
                        FSharpOption<FSharpList<bindings>> next;
                        // Once a step has yielded None, every later step stays None. The remaining
                        // lists are still visited but never merged.
                        if (final != null)
                        {
                            FSharpOption<FSharpList<bindings>> merged = mergeBindingsList(final.Value, bla[index]);
                            if (merged != null)
                            {
                                next = FSharpOption<FSharpList<bindings>>.Some(merged.Value);
                            }
                            else
                            {
                                next = null;
                            }
                        }
                        else
                        {
                            next = null;
                        }
                        final = next;
                    }
                    return final;
                }
            }
        }
        /// <summary>
        /// Every vector that mergeBindings gives for a vector of l1 with one of l2, in order; None
        /// when no pair merges.
        /// </summary>
        public static FSharpOption<FSharpList<bindings>> mergeBindingsList(FSharpList<bindings> l1, FSharpList<bindings> l2)
        {
            // Tries every pair, outer loop over l1 and inner over l2, so it attempts up to
            // l1.Length × l2.Length merges. If either list is empty, no pair exists and the result
            // is None.
            System.Collections.Generic.List<bindings> merged = new System.Collections.Generic.List<bindings>();
            foreach (bindings b1 in l1)
            {
                foreach (bindings b2 in l2)
                {
                    FSharpOption<bindings> m = mergeBindings(b1, b2);
                    if (m != null)
                    {
                        merged.Add(m.Value);
                    }
                }
            }
            if (merged.Count == 0)
            {
                return null;
            }
            return FSharpOption<FSharpList<bindings>>.Some(ListModule.OfSeq<bindings>(merged));
        }
        public static void appendBinding(StringBuilder str, int i, FSharpOption<Node> e)
        {
            new Internals.Helpers.AppendBinding(str).Invoke(i, e);
        }
        /// <summary>
        /// Wraps the text written by appendBinding for every slot, in index order, in square
        /// brackets.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder("[");
            for (int i = 0; i < bind.Length; i = i + 1)
            {
                bindings.appendBinding(str, i, bind[i]);
            }
            return str.Append("]").ToString();
        }
    }
    /// <summary>
    /// Holds a named compartment with the source text of its rate function. Its fields cannot be
    /// changed after construction.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Pattern
    {
        internal String _name;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public String name
        {
            get
            {
                return _name;
            }
        }
        internal Compartment _p;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Compartment p
        {
            get
            {
                return _p;
            }
        }
        internal String _rateFunctionSource;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public String rate_function_source
        {
            get
            {
                return _rateFunctionSource;
            }
        }
        public Pattern(Compartment p, String name, String src)
        {
            this._name = name;
            this._p = p;
            // An empty source becomes "1". A null source throws NullReferenceException at the
            // Length check.
            this._rateFunctionSource = (src.Length == 0) ? "1" : src;
        }
        public override String ToString()
        {
            return "Pattern = " + _name + " : " + _p.ToString() + " - src : " + _rateFunctionSource;
        }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class nfa_tt_entry : IStructuralEquatable, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The four fields are set once by the constructor. read and to_bind may be None, which is
        /// null at runtime.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _start;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<Element> _read;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _goto;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<Int32> _toBind;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int start
        {
            get
            {
                return this._start;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<Element> read
        {
            get
            {
                return this._read;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int @goto
        {
            get
            {
                return this._goto;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<Int32> to_bind
        {
            get
            {
                return this._toBind;
            }
        }
        public nfa_tt_entry(int start, FSharpOption<Element> read, int @goto, FSharpOption<Int32> to_bind)
        {
            this._start = start;
            this._read = read;
            this._goto = @goto;
            this._toBind = to_bind;
        }
        /// <summary>
        /// A null obj is ordered before this entry: compareEntries returns 1 for it.
        /// </summary>
        public int CompareTo(nfa_tt_entry obj)
        {
            if (this != null)
            {
                return nfa_tt_entry.compareEntries(this, obj, null);
            }
            else if (obj != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Orders two entries as an F# record: by start, then read, then goto, then to_bind, None
        /// before Some. A null comparer means F#'s generic comparer.
        /// </summary>
        internal static int compareEntries(nfa_tt_entry a, nfa_tt_entry b, IComparer comp)
        {
            // A null right-hand entry sorts first, so any entry compares greater than null.
            if (b == null)
            {
                return 1;
            }
            if (comp == null)
            {
                comp = LanguagePrimitives.GenericComparer;
            }
            // Fields are compared in order, and each later field is compared only when all earlier
            // ones were equal. For example, (1, None, 5, None) against (1, None, 3, Some 2) has
            // equal start and read, then goto 5 > 3 gives a positive result.
            int c = a._start.CompareTo(b._start);
            if (c == 0)
            {
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Element>>(comp, a._read, b._read);
            }
            if (c == 0)
            {
                c = a._goto.CompareTo(b._goto);
            }
            if (c == 0)
            {
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<Int32>>(comp, a._toBind, b._toBind);
            }
            return c;
        }
        /// <summary>
        /// compareEntries with the comparer given, or with fallback where that is null.
        /// </summary>
        internal static int compareEntriesWith(IComparer comp, nfa_tt_entry a, object obj, nfa_tt_entry b, IComparer fallback)
        {
            return compareEntries(a, b, comp ?? fallback);
        }
        /// <summary>
        /// An obj of another type throws InvalidCastException from the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((nfa_tt_entry)obj);
        }
        /// <summary>
        /// The cast throws for an obj of another type. A null obj casts to null and compares as
        /// less, giving 1.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            nfa_tt_entry other = (nfa_tt_entry)obj;
            if (this != null)
            {
                return nfa_tt_entry.compareEntriesWith(comp, this, obj, other, null);
            }
            else if (other != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Mixes the fields in reverse order, to_bind first and start last. Each step adds a fixed
        /// constant to the field hash plus the shifted running hash. Every field that Equals checks
        /// goes into the hash through the same comparer, so equal entries hash equally.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Int32>>(comp, _toBind) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_goto + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Element>>(comp, _read) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_start + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Uses F#'s generic equality comparer, the same one that governs Equals(object), keeping
        /// hashing consistent with equality.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Compares start, read, goto and to_bind in turn and stops at the first difference. An obj
        /// that is not an nfa_tt_entry, including null, gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                nfa_tt_entry other = obj as nfa_tt_entry;
                if (other != null)
                {
                    if (this._start == other._start)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Element>>(comp, this._read, other._read))
                        {
                            if (this._goto == other._goto)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Int32>>(comp, this._toBind, other._toBind);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }
        /// <summary>
        /// An unbound read or to_bind prints as empty text. For example, start 2, read None, goto
        /// 5, to_bind Some 1 gives "[ 2 -  - 5 - 1 ]".
        /// </summary>
        public override string ToString()
        {
            string readText;
            if (_read != null)
            {
                readText = _read.Value.ToString();
            }
            else
            {
                readText = "";
            }
            string toBindText;
            if (_toBind != null)
            {
                toBindText = _toBind.Value.ToString();
            }
            else
            {
                toBindText = "";
            }
            return "[ " + _start.ToString() + " - " + readText + " - " + _goto.ToString() + " - " + toBindText + " ]";
        }
        /// <summary>
        /// Checks the same fields in the same order as Equals(object, comparer), but uses F#'s
        /// default equality instead of a supplied comparer.
        /// </summary>
        public bool Equals(nfa_tt_entry obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (this._start == obj._start)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Element>>(_read, obj._read))
                        {
                            if (this._goto == obj._goto)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Int32>>(_toBind, obj._toBind);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }
        /// <summary>
        /// Any argument that is not an nfa_tt_entry, including null, is unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            nfa_tt_entry other = obj as nfa_tt_entry;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }
}
