/*
 * Supplies cached numeric helpers and the small function objects used elsewhere in the program.
 * memoize wraps a function in a dictionary-backed table that computes each missing key once and
 * then serves it from the dictionary. logGamma sums a fixed coefficient series, and myBinomial
 * turns it into rounded binomial coefficients. One such table, built in the Helpers static
 * constructor, caches those coefficients for every caller through internalBinomial and
 * compute_combinations. The remaining classes are closures over shared arrays, counters or
 * builders: they expand variable bindings, compare and hash nodes, check compartment counts,
 * rotate lists and format bindings.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace LANSALOR {
  public static partial class MyMath {
    /// <summary>
    /// A read-only table from arguments to results, as memoize gives it; Dispose empties it.
    /// </summary>
    public interface ITable<TArg, TResult> : IDisposable {
      /// <summary>
      /// Reading a key may compute and store its value, so a read-only view can still grow the
      /// table behind it.
      /// </summary>
      TResult this[TArg key] { get; }
    }

    [System.Serializable]
    internal sealed class MemoTable<TArg, TResult> : MyMath.ITable<TArg, TResult> {
      /// <summary>
      /// The function run for keys not yet in outerTable; it is called at most once per key while
      /// the table is not cleared.
      /// </summary>
      public FSharpFunc<TArg, TResult> f;
      /// <summary>
      /// Backing store; memoize creates a fresh one for each table, so separate tables never share
      /// results.
      /// </summary>
      public Dictionary<TArg, TResult> outerTable;
      public MemoTable(FSharpFunc<TArg, TResult> f, Dictionary<TArg, TResult> outerTable) {
        this.f = f;
        this.outerTable = outerTable;
      }

      public TResult this[TArg key] {
        get {
          // A key is checked before it is computed, so a repeated argument returns the stored
          // value without calling f again.
          if (outerTable.ContainsKey(key)) {
            return outerTable[key];
          }

          // If f throws, nothing is added and the next read of the same key calls f again.
          TResult value = f.Invoke(key);
          // Add cannot meet an existing key here, because the ContainsKey check above already
          // returned for it.
          outerTable.Add(key, value);
          return value;
        }
      }

      /// <summary>
      /// Clearing only drops cached results; the table stays usable and recomputes each key on its
      /// next read.
      /// </summary>
      public void Dispose() {
        outerTable.Clear();
      }
    }

    [System.Serializable]
    internal class MemoizedFunc<TArg, TResult> : FSharpFunc<TArg, TResult> {
      public FSharpFunc<TArg, TResult> f;
      /// <summary>
      /// Filled by assignment in Invoke, so storing a key twice overwrites rather than throwing.
      /// </summary>
      public Dictionary<TArg, TResult> cache;
      internal MemoizedFunc(FSharpFunc<TArg, TResult> f, Dictionary<TArg, TResult> cache) {
        this.f = f;
        this.cache = cache;
      }

      /// <summary>
      /// A hit writes a line to the console before returning the stored value; a miss computes,
      /// stores and returns it.
      /// </summary>
      public override TResult Invoke(TArg x) {
        if (cache.ContainsKey(x)) {
          Console.WriteLine("Buffered" + x.ToString());
          return cache[x];
        }

        TResult value = f.Invoke(x);
        cache[x] = value;
        return value;
      }
    }

    [System.Serializable]
    internal class BinomialFunc : FSharpFunc<Tuple<int, int>, double> {
      internal BinomialFunc() {
      }

      /// <summary>
      /// Unpacks the (n, k) pair so that binomial results can be cached under a single tuple key.
      /// </summary>
      public override double Invoke(Tuple<int, int> tupledArg) {
        int n = tupledArg.Item1;
        int k = tupledArg.Item2;
        return myBinomial(n, k);
      }
    }

    /// <summary>
    /// Each call makes its own empty dictionary, so the table starts empty and fills only as keys
    /// are read.
    /// </summary>
    public static MyMath.ITable<TArg, TResult> memoize<TArg, TResult>(FSharpFunc<TArg, TResult> f) {
      Dictionary<TArg, TResult> table = new Dictionary<TArg, TResult>();
      return new MemoTable<TArg, TResult>(f, table);
    }

    public static FSharpFunc<TArg, TResult> memoize_old<TArg, TResult>(FSharpFunc<TArg, TResult> f) {
      Dictionary<TArg, TResult> cache = new Dictionary<TArg, TResult>();
      return new MemoizedFunc<TArg, TResult>(f, cache);
    }

    /// <summary>
    /// Returns the shared coefficient array itself, so a write through it would change every later
    /// logGamma result.
    /// </summary>
    public static double[] Gamma_dk {
      get {
        return Internals.Helpers.gammaCoefficients;
      }
    }

    /// <summary>
    /// Adds the first coefficient to each later coefficient divided by z + k - 1, takes the log,
    /// and adds the z-dependent correction terms.
    /// </summary>
    internal static double logGamma(double z) {
      double sum = Gamma_dk[0];
      int k = 1;
      // Sums the series terms for k = 1..10, each over (z + k - 1): one term for each entry of
      // gammaCoefficients after the first.
      for (;k < Gamma_dk.Length;k = k + 1) {
        sum = sum + (Gamma_dk[k] / (z + (k - 1)));
      }

      // The constant term and the (z - 0.5) factor complete the approximation; large z makes this
      // term dominate the result.
      return Math.Log(sum) + Math.Log(2.0D) + (0.5D * Math.Log(Math.E / Math.PI)) + ((z - 0.5D) * Math.Log(((z - 0.5D + 10.900511000000000D) / Math.E)));
    }

    /// <summary>
    /// n over k through logGamma, rounded to the nearest whole number; 0 when k is outside 0..n.
    /// </summary>
    internal static double myBinomial(int n, int k) {
      if (k < 0 || k > n) {
        return 0.0D;
      }

      // The three logGamma calls give the log of n!/(k!(n-k)!), and rounding removes approximation
      // error; for example n=4, k=2 gives ln 24 - 2 ln 2 = ln 6, which yields 6.
      return Math.Round(Math.Exp(logGamma(n + 1) - logGamma(k + 1) - logGamma(n - k + 1)));
    }

    /// <summary>
    /// A single process-wide table that fills lazily, so each (n, k) pair is computed once across
    /// all callers.
    /// </summary>
    public static ITable<Tuple<int, int>, double> internalBinomial {
      get {
        return Internals.Helpers.binomialTable;
      }
    }
  }

  public static class StaticHelper {
    /// <summary>
    /// The ways to pick required[i] of the given number of equal children.
    /// </summary>
    public static long compute_combinations(FSharpRef<long[]> required, int i, long occurrences) {
      // Both counts are cast to int to build the key, and the double result is cast back to long;
      // when required[i] exceeds occurrences the binomial is 0.
      return (long)MyMath.internalBinomial[new Tuple<int, int>((int)occurrences, (int)required.contents[i])];
    }
  }
}

namespace LANSALOR.Internals {
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using LANSALOR;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  static class Helpers {
    internal static readonly double[] gammaCoefficients;
    internal static readonly MyMath.ITable<Tuple<int, int>, double> binomialTable;
    internal static int counter;

    /// <summary>
    /// Updates target in place to target[i] + increments[i] * rep; increments must be at least as
    /// long as target. For example, [1,2] with increments [3,4] and rep 2 becomes [7,10].
    /// </summary>
    internal static void addScaled(long[] target, long[] increments, long rep) {
      ArrayModule.IterateIndexed<long>(new AddScaledStep(target, increments, rep), target);
    }

    /// <summary>
    /// Keeps input order and duplicates, puts element-variable and sequence-variable addresses in
    /// separate lists, and skips any other element.
    /// </summary>
    internal static Tuple<List<int>, List<int>> splitVariables(List<Element> input) {
      List<int> elementVariables = new List<int>();
      List<int> sequenceVariables = new List<int>();
      foreach (Element element in input) {
        ElementVariable elementVariable = element as ElementVariable;
        if (elementVariable != null) {
          elementVariables.Add(elementVariable.address);
        }
        else {
          SequenceVariable sequenceVariable = element as SequenceVariable;
          if (sequenceVariable != null) {
            sequenceVariables.Add(sequenceVariable.address);
          }
        }
      }

      return new Tuple<List<int>, List<int>>(elementVariables, sequenceVariables);
    }

    /// <summary>
    /// Builds the power set from both halves: the subsets of the tail without the head, followed by
    /// the same subsets with the head in front. For [a;b] this gives [[];[b];[a];[a;b]], which is
    /// 2^n lists. An empty list gives [[]].
    /// </summary>
    internal static FSharpList<FSharpList<T>> powerSet<T>(FSharpList<T> list) {
      if (!list.IsEmpty) {
        FSharpList<T> tail = list.Tail;
        T head = list.Head;
        FSharpList<FSharpList<T>> withoutHead = powerSet<T>(tail);
        FSharpList<T> single = FSharpList<T>.Cons(head, FSharpList<T>.Empty);
        return Operators.op_Append<FSharpList<T>>(withoutHead, ListModule.Map<FSharpList<T>, FSharpList<T>>(new PrependList<T>(single), powerSet<T>(tail)));
      }

      return FSharpList<FSharpList<T>>.Cons(list, FSharpList<FSharpList<T>>.Empty);
    }

    /// <summary>
    /// Each step moves the head to the end, so [a;b;c] with k=1 becomes [b;c;a]. When k &lt;= 0
    /// nothing changes, and an empty list throws in ListModule.Head.
    /// </summary>
    internal static void rotate(FSharpRef<FSharpList<Element>> temp, int k) {
      for (int step = 1; step <= k; step++) {
        temp.contents = Operators.op_Append<Element>(temp.contents, FSharpList<Element>.Cons(ListModule.Head<Element>(temp.contents), FSharpList<Element>.Empty));
        temp.contents = ListModule.Tail<Element>(temp.contents);
      }
    }

    static Helpers() {
      // The coefficients are set here before any binomial lookup, because the binomial table reads
      // them through logGamma only when a key is first requested.
      gammaCoefficients = (new double[] {2.4857408913875355E-05D, 1.0514237858172197D, -3.4568709722201625D, 4.512277094668948D, -2.9828522532357664D, 1.0563971157712670D, -0.19542877319164587D, 0.017097054340444120D, -0.00057192611740430570D, 4.6339947335990570E-06D, -2.7199490848860772E-09D});
      binomialTable = MyMath.memoize<Tuple<int, int>, double>(new MyMath.BinomialFunc());
    }

    [System.Serializable]
    internal class ExpandBindings : FSharpFunc<Element, Unit> {
      public bindings bindingMap;
      public List<Element> newChildrenList;
      internal ExpandBindings(bindings bindingMap, List<Element> newChildrenList) {
        this.bindingMap = bindingMap;
        this.newChildrenList = newChildrenList;
      }

      /// <summary>
      /// Unbound variables and ordinary elements pass through unchanged. A bound element variable
      /// contributes the first child of its Sequence, and a bound sequence variable contributes all
      /// of its children. A binding that is not a Sequence throws.
      /// </summary>
      public override Unit Invoke(Element e) {
        FSharpList<Element> expanded;
        ElementVariable elementVariable = e as ElementVariable;
        SequenceVariable sequenceVariable = e as SequenceVariable;
        if (elementVariable != null) {
          FSharpOption<Node> bound = bindingMap[elementVariable.address];
          // An F# None option is null at run time, so this null test marks an unbound slot.
          if (bound == null) {
            expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
          }
          else {
            Sequence sequence = bound.Value as Sequence;
            if (sequence == null) {
              throw new Exception("wrong binding");
            }

            expanded = FSharpList<Element>.Cons(sequence.children[0], FSharpList<Element>.Empty);
          }
        }
        else if (sequenceVariable != null) {
          FSharpOption<Node> bound = bindingMap[sequenceVariable.address];
          if (bound == null) {
            expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
          }
          else {
            Sequence sequence = bound.Value as Sequence;
            if (sequence == null) {
              throw new Exception("wrong binding");
            }

            expanded = SeqModule.ToList<Element>(sequence.children);
          }
        }
        else {
          expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
        }

        // The expansion is appended in call order, so iterating the original children keeps them
        // in their sequence order.
        newChildrenList.AddRange(expanded);
        return null;
      }
    }

    [System.Serializable]
    internal class ExpandBindings2 : FSharpFunc<Element, Unit> {
      public bindings bindingMap;
      public List<Element> newChildrenList;
      internal ExpandBindings2(bindings bindingMap, List<Element> newChildrenList) {
        this.bindingMap = bindingMap;
        this.newChildrenList = newChildrenList;
      }

      /// <summary>
      /// Performs the same expansion as ExpandBindings on the same kind of binding map and output
      /// list.
      /// </summary>
      public override Unit Invoke(Element e) {
        FSharpList<Element> expanded;
        ElementVariable elementVariable = e as ElementVariable;
        SequenceVariable sequenceVariable = e as SequenceVariable;
        if (elementVariable != null) {
          FSharpOption<Node> bound = bindingMap[elementVariable.address];
          if (bound == null) {
            expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
          }
          else {
            Sequence sequence = bound.Value as Sequence;
            if (sequence == null) {
              throw new Exception("wrong binding");
            }

            expanded = FSharpList<Element>.Cons(sequence.children[0], FSharpList<Element>.Empty);
          }
        }
        else if (sequenceVariable != null) {
          FSharpOption<Node> bound = bindingMap[sequenceVariable.address];
          if (bound == null) {
            expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
          }
          else {
            Sequence sequence = bound.Value as Sequence;
            if (sequence == null) {
              throw new Exception("wrong binding");
            }

            expanded = SeqModule.ToList<Element>(sequence.children);
          }
        }
        else {
          expanded = FSharpList<Element>.Cons(e, FSharpList<Element>.Empty);
        }

        newChildrenList.AddRange(expanded);
        return null;
      }
    }

    [System.Serializable]
    internal sealed class NodeComparer : IEqualityComparer<Node> {
      public NodeComparer() {
      }

      public int GetHashCode(Node obj) {
        // Uses F# generic hashing, paired with the same generic equality below, so nodes that
        // compare equal also hash alike as dictionary keys.
        return LanguagePrimitives.HashCompare.GenericHashIntrinsic<Node>(obj);
      }

      public bool Equals(Node x, Node y) {
        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Node>(x, y);
      }
    }

    [System.Serializable]
    internal sealed class NodeComparer2 : IEqualityComparer<Node> {
      public NodeComparer2() {
      }

      public int GetHashCode(Node obj) {
        return LanguagePrimitives.HashCompare.GenericHashIntrinsic<Node>(obj);
      }

      public bool Equals(Node x, Node y) {
        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Node>(x, y);
      }
    }

    [System.Serializable]
    internal class SumCounts : OptimizedClosures.FSharpFunc<long, KeyValuePair<Node, long>, long> {
      internal SumCounts() {
      }

      /// <summary>
      /// Used as a fold step, it sums the count values of all pairs, starting from the fold's seed.
      /// </summary>
      public override long Invoke(long acc, KeyValuePair<Node, long> keyVal) {
        return acc + keyVal.Value;
      }
    }

    [System.Serializable]
    internal class IsLoop : FSharpFunc<KeyValuePair<Node, long>, bool> {
      internal IsLoop() {
      }

      public override bool Invoke(KeyValuePair<Node, long> keyVal) {
        // Tests only the node's type; the count is ignored.
        return keyVal.Key is Loop;
      }
    }

    [System.Serializable]
    internal class CheckRequiredOccurrences : FSharpFunc<KeyValuePair<Node, long>, bool> {
      public Compartment compartment;
      public FSharpRef<long[]> output;
      public FSharpRef<long[]> required_occurrence_number_vector;
      public FSharpRef<int> counter;
      internal CheckRequiredOccurrences(Compartment compartment, FSharpRef<long[]> output, FSharpRef<long[]> required_occurrence_number_vector, FSharpRef<int> counter) {
        this.compartment = compartment;
        this.output = output;
        this.required_occurrence_number_vector = required_occurrence_number_vector;
        this.counter = counter;
      }

      public override bool Invoke(KeyValuePair<Node, long> keyVal) {
        // The counter is raised before any check, so each pair gets slot counter - 1. The counter
        // must start at 0, and both arrays need one slot per pair visited.
        counter.contents = counter.contents + 1;
        Node node = keyVal.Key;
        long required = keyVal.Value;
        long available = 0L;
        if (compartment.children.TryGetValue(node, out available)) {
          // A missing node or too few occurrences returns false. Slots filled for earlier pairs
          // remain in the arrays.
          if (available < required) {
            return false;
          }
          else {
            // For example, if the first pair requires 2 and the compartment holds 5, slot 0 gets 2
            // in the required vector and 5 in the output.
            required_occurrence_number_vector.contents[counter.contents - (1)] = required;
            output.contents[counter.contents - (1)] = available;
            return true;
          }
        }
        else {
          return false;
        }
      }
    }

    [System.Serializable]
    internal class Multiply : OptimizedClosures.FSharpFunc<long, long, long> {
      internal Multiply() {
      }

      public override long Invoke(long accumulator, long x) {
        return accumulator * x;
      }
    }

    [System.Serializable]
    internal class CombinationsFunc : OptimizedClosures.FSharpFunc<int, long, long> {
      public FSharpRef<long[]> required_occurrence_number_vector;
      internal CombinationsFunc(FSharpRef<long[]> required_occurrence_number_vector) {
        this.required_occurrence_number_vector = required_occurrence_number_vector;
      }

      /// <summary>
      /// Pairs index i with occurrences so that output[i] and required[i] match the slots that
      /// CheckRequiredOccurrences filled for the same node.
      /// </summary>
      public override long Invoke(int i, long occurrences) {
        return StaticHelper.compute_combinations(required_occurrence_number_vector, i, occurrences);
      }
    }

    class AddScaledStep : OptimizedClosures.FSharpFunc<int, long, Unit> {
      public long[] target;
      public long[] increments;
      public long rep;
      internal AddScaledStep(long[] target, long[] increments, long rep) {
        this.target = target;
        this.increments = increments;
        this.rep = rep;
      }

      /// <summary>
      /// el is target[i] as iteration reaches it, and each index is written exactly once.
      /// </summary>
      public override Unit Invoke(int i, long el) {
        target[i] = el + (increments[i] * rep);
        return null;
      }
    }

    internal class AddCountAtId : FSharpFunc<Element, Unit> {
      public long[] output;
      public KeyValuePair<Node, long> keyVal;
      internal AddCountAtId(long[] output, KeyValuePair<Node, long> keyVal) {
        this.output = output;
        this.keyVal = keyVal;
      }

      public override Unit Invoke(Element el) {
        // Adds the pair's count at the index given by the element's address, so output must be sized
        // to cover every such id.
        output[el.address] = output[el.address] + keyVal.Value;
        return null;
      }
    }

    class AddCountAtId2 : FSharpFunc<Element, Unit> {
      public long[] output;
      public KeyValuePair<Node, long> keyVal;
      internal AddCountAtId2(long[] output, KeyValuePair<Node, long> keyVal) {
        this.output = output;
        this.keyVal = keyVal;
      }

      /// <summary>
      /// Performs the same update as AddCountAtId: output is indexed by the element's address and
      /// must cover every address passed in.
      /// </summary>
      public override Unit Invoke(Element el) {
        output[el.address] = output[el.address] + keyVal.Value;
        return null;
      }
    }

    [System.Serializable]
    internal class PrependList<T> : FSharpFunc<FSharpList<T>, FSharpList<T>> {
      public FSharpList<T> list1;
      internal PrependList(FSharpList<T> list1) {
        this.list1 = list1;
      }

      /// <summary>
      /// powerSet builds this with a one-item list, so each subset of the tail gets the head put in
      /// front.
      /// </summary>
      public override FSharpList<T> Invoke(FSharpList<T> list2) {
        return Operators.op_Append<T>(list1, list2);
      }
    }

    [System.Serializable]
    internal class HasSameCount : FSharpFunc<KeyValuePair<Node, long>, bool> {
      public Compartment compartment;
      internal HasSameCount(Compartment compartment) {
        this.compartment = compartment;
      }

      /// <summary>
      /// A node missing from the compartment counts as a mismatch, even when the expected count is
      /// 0.
      /// </summary>
      public override bool Invoke(KeyValuePair<Node, long> keyVal) {
        long count = 0L;
        if (compartment.children.TryGetValue(keyVal.Key, out count)) {
          return count == keyVal.Value;
        }
        else {
          return false;
        }
      }
    }

    [System.Serializable]
    internal class ContentHash : OptimizedClosures.FSharpFunc<int, KeyValuePair<Node, long>, int> {
      internal ContentHash() {
      }

      /// <summary>
      /// XOR makes the fold independent of order, so any enumeration order of the same children
      /// gives the same hash. The count is cast to int before it is scaled.
      /// </summary>
      public override int Invoke(int output, KeyValuePair<Node, long> child) {
        return output ^ ((11 * child.Key.GetHashCode()) ^ (5 * (int)child.Value));
      }
    }

    [System.Serializable]
    internal class HasId : FSharpFunc<int, bool> {
      public Element element;
      internal HasId(Element element) {
        this.element = element;
      }

      public override bool Invoke(int i) {
        return i == element.address;
      }
    }

    [System.Serializable]
    internal class SequenceChildEquals : FSharpFunc<Element, bool> {
      public Sequence sequence;
      public FSharpRef<int> index;
      internal SequenceChildEquals(Sequence sequence, FSharpRef<int> index) {
        this.sequence = sequence;
        this.index = index;
      }

      /// <summary>
      /// The index is raised before use, so it must start at -1 for the first element to be
      /// compared with children[0].
      /// </summary>
      public override bool Invoke(Element e1) {
        index.contents = index.contents + 1;
        return e1.Equals(sequence.children[index.contents]);
      }
    }

    [System.Serializable]
    internal class SequenceHash : OptimizedClosures.FSharpFunc<int, Element, int> {
      internal SequenceHash() {
      }

      /// <summary>
      /// Folds in order, so order matters; from seed 0, addresses 2 then 3 give 2*70+3 = 143.
      /// </summary>
      public override int Invoke(int output, Element child) {
        return (output * 70) + child.address;
      }
    }

    class RotationStep : OptimizedClosures.FSharpFunc<int, Element, Unit> {
      public FSharpList<Element>[] @out;
      public FSharpRef<FSharpList<Element>> temp;
      internal RotationStep(FSharpList<Element>[] @out, FSharpRef<FSharpList<Element>> temp) {
        this.@out = @out;
        this.temp = temp;
      }

      /// <summary>
      /// The element is ignored. Each call rotates temp by one and keeps a snapshot, so for [a;b;c]
      /// out holds [b;c;a], [c;a;b] and [a;b;c]. The last entry equals the starting list.
      /// </summary>
      public override Unit Invoke(int i, Element e) {
        rotate(temp, 1);
        @out[i] = temp.contents;
        return null;
      }
    }

    [System.Serializable]
    internal class LoopingSequenceChildEquals : FSharpFunc<Element, bool> {
      public LoopingSequence ls;
      public FSharpRef<int> index;
      internal LoopingSequenceChildEquals(LoopingSequence ls, FSharpRef<int> index) {
        this.ls = ls;
        this.index = index;
      }

      /// <summary>
      /// Like SequenceChildEquals, the index is raised before the lookup, so it must start at -1.
      /// </summary>
      public override bool Invoke(Element e1) {
        index.contents = index.contents + 1;
        return e1.Equals(ls.children[index.contents]);
      }
    }

    [System.Serializable]
    internal class LoopingSequenceHash : OptimizedClosures.FSharpFunc<int, Element, int> {
      internal LoopingSequenceHash() {
      }

      public override int Invoke(int output, Element child) {
        // Works like SequenceHash but multiplies by 71; from seed 0, addresses 2 then 3 give 145.
        return (output * 71) + child.address;
      }
    }

    [System.Serializable]
    internal class OptionValue : FSharpFunc<FSharpOption<int>, int> {
      internal OptionValue() {
      }

      /// <summary>
      /// Reading Value on None fails at run time, so options should pass the IsSome test first.
      /// </summary>
      public override int Invoke(FSharpOption<int> o) {
        return o.Value;
      }
    }

    [System.Serializable]
    internal class IsSome : FSharpFunc<FSharpOption<int>, bool> {
      internal IsSome() {
      }

      public override bool Invoke(FSharpOption<int> o) {
        // F# represents None as null, so any non-null option holds a value.
        return o != null;
      }
    }

    [System.Serializable]
    internal class InverseLookup : FSharpFunc<string, FSharpOption<int>> {
      public SymbolTable symbols;
      internal InverseLookup(SymbolTable symbols) {
        this.symbols = symbols;
      }

      /// <summary>
      /// Passes each string to the symbol table's inverse_get and returns that option as it is.
      /// </summary>
      public override FSharpOption<int> Invoke(string st) {
        return symbols.inverse_get(st);
      }
    }

    [System.Serializable]
    internal class RuleVariablesCovered : FSharpFunc<Rule, bool> {
      internal RuleVariablesCovered() {
      }

      /// <summary>
      /// Returns true only when each of the three right-side variable lists is a subset of the
      /// matching left-side list. It stops at the first list that fails, and an empty right-side
      /// list always passes.
      /// </summary>
      public override bool Invoke(Rule r) {
        Tuple<List<int>, List<int>, List<int>> rightVariables = r.right.getVariables();
        Tuple<List<int>, List<int>, List<int>> leftVariables = r.left.getVariables();
        bool covered;
        if (new FSharpSet<int>(rightVariables.Item1).IsSubsetOf(new FSharpSet<int>(leftVariables.Item1))) {
          covered = new FSharpSet<int>(rightVariables.Item2).IsSubsetOf(new FSharpSet<int>(leftVariables.Item2));
        }
        else {
          covered = false;
        }

        if (covered) {
          return new FSharpSet<int>(rightVariables.Item3).IsSubsetOf(new FSharpSet<int>(leftVariables.Item3));
        }
        else {
          return false;
        }
      }
    }

    [System.Serializable]
    internal class IsNone : FSharpFunc<FSharpOption<Node>, bool> {
      internal IsNone() {
      }

      public override bool Invoke(FSharpOption<Node> o) {
        // None is null at run time, so only unbound slots return true.
        return !(o != null);
      }
    }

    [System.Serializable]
    internal class AppendBinding : OptimizedClosures.FSharpFunc<int, FSharpOption<Node>, Unit> {
      public System.Text.StringBuilder @out;
      internal AppendBinding(System.Text.StringBuilder @out) {
        this.@out = @out;
      }

      /// <summary>
      /// Writes "(i:=value)" for each bound slot in call order and writes nothing for unbound ones;
      /// slot 3 bound to a node appends "(3:=" plus the node's text and ")".
      /// </summary>
      public override Unit Invoke(int i, FSharpOption<Node> e) {
        if (e != null) {
          Node value = e.Value;
          @out.Append("(" + i.ToString() + ":=" + value.ToString() + ")");
        }

        return null;
      }
    }
  }
}
