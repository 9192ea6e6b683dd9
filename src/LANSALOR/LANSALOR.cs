/*
 * Defines the model's structural nodes and rewrite rules: flat element sequences, circular
 * sequences brought to a rotation-independent normal form, loops that pair a membrane sequence
 * with a content compartment, and rules that rewrite one compartment into another at a rate.
 * Loop's constructors set themselves as parent of both their membrane and their content, and the
 * two-argument one normalizes the membrane. Sequence equality compares elements in order, so loop
 * equality depends on that normalization. A Rule derives sizes, variable counts and voidability
 * from its compartments when constructed. It then picks a constant or an interpreted rate from the
 * source text, and init hands the preprocessed interpreted source to the evaluator that getRate
 * calls.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace LANSALOR {

  /// <summary>
  /// An ordered run of elements; its Size is the element count, and its parent lives in the field
  /// inherited from Node.
  /// </summary>
  [Serializable]
  public class Sequence : Node, IComparable
  {
    /// <summary>
    /// The list passed to the constructor is stored by reference, so caller and sequence share it.
    /// </summary>
    public List<Element> children;

    /// <summary>
    /// An omitted F# optional argument arrives as null (None), giving an empty list or a null
    /// parent; p is an option of an option, and parent takes its inner option, which may itself be
    /// null.
    /// </summary>
    public Sequence([OptionalArgument] FSharpOption<List<Element>> s, [OptionalArgument] FSharpOption<FSharpOption<Node>> p) {
      if (s != null) {
        children = s.Value;
      }
      else {
        children = new List<Element>();
      }
      if (p != null) {
        parent = p.Value;
      }
      else {
        parent = null;
      }
    }

    public void AddChild(Element elem) {
      children.Add(elem);
    }

    public override long Size {get{
      return children.Count;
    }}

    /// <summary>
    /// Fixed at 1 whatever the contents.
    /// </summary>
    public int Height {get{
      return 1;
    }}

    /// <summary>
    /// Returns true only if every element is a ConstantElement, so an empty sequence is ground. A
    /// variable sets false but the loop keeps going, so any other element kind still throws.
    /// </summary>
    public bool isGround() {
      bool ground = true;
      foreach (Element elem in children) {
        if (elem is ConstantElement) {
          continue;
        }
        if (elem is ElementVariable || elem is SequenceVariable) {
          ground = false;
        }
        else {
          throw new Exception("state corruption : an abstract element inside a sequence");
        }
      }
      return ground;
    }

    /// <summary>
    /// Empty prints "_", one element prints alone, and more are joined with dots: a, b, c gives
    /// "a.b.c" once the trailing dot is removed.
    /// </summary>
    public override string ToString() {
      switch (children.Count) {
        case 0:
          return "_";
        case 1:
          return children[0].ToString();
        default: {
          StringBuilder builder = new StringBuilder();
          foreach (Element elem in children) {
            builder.Append(elem.ToString() + ".");
          }
          builder.Remove(builder.Length - 1, 1);
          return builder.ToString();
        }
      }
    }

    /// <summary>
    /// Same layout as ToString(), but each element is rendered through the symbol table.
    /// </summary>
    public override string ToString(SymbolTable ss) {
      switch (children.Count) {
        case 0:
          return "_";
        case 1:
          return children[0].ToString(ss);
        default: {
          StringBuilder builder = new StringBuilder();
          foreach (Element elem in children) {
            builder.Append(elem.ToString(ss) + ".");
          }
          builder.Remove(builder.Length - 1, 1);
          return builder.ToString();
        }
      }
    }

    /// <summary>
    /// Counts elements whose address appears anywhere in what; repeats in what do not double-count.
    /// For addresses 3, 3, 7 and what {3, 5}, the result is 2.
    /// </summary>
    public long count(int[] what) {
      long total = 0;
      foreach (Element elem in children) {
        if (Array.Exists(what, w => w == elem.address)) {
          total = total + 1;
        }
      }
      return total;
    }

    /// <summary>
    /// Needs equal length and pairwise equal elements in stored order. TrueForAll gives no index,
    /// so the captured counter tracks the position and the check stops at the first mismatch.
    /// </summary>
    public override bool Equals(Object y) {
      Sequence other = y as Sequence;
      if (other == null) {
        return false;
      }
      if (children.Count != other.children.Count) {
        return false;
      }
      int index = -1;
      return children.TrueForAll(elem => {
        index = index + 1;
        return elem.Equals(other.children[index]);
      });
    }

    /// <summary>
    /// XOR ignores order, so rotations and permutations hash alike; a repeated pair cancels out, so
    /// "a.a" hashes to 1 like an empty sequence.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      foreach (Element elem in children) {
        hash = hash ^ elem.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// The copy gets the same parent option as this sequence, not a new parent.
    /// </summary>
    public override Node Clone() {
      Sequence copy = new Sequence(FSharpOption<List<Element>>.Some(new List<Element>()), FSharpOption<FSharpOption<Node>>.Some(parent));
      foreach (Element elem in children) {
        // Each element is rebuilt from its kind and id, so the copy does not share element objects
        // with the original.
        copy.children.Add((Element)Activator.CreateInstance(elem.GetType(), elem.address));
      }
      return copy;
    }

    /// <summary>
    /// Only tells equal (0) from unequal: a non-Sequence gives -1 and any unequal Sequence gives 1
    /// in both directions, so this is not an ordering.
    /// </summary>
    int IComparable.CompareTo(Object y) {
      Sequence other = y as Sequence;
      if (other == null) {
        return -1;
      }
      if (Equals(other)) {
        return 0;
      }
      return 1;
    }
  }

  [Serializable]
  public partial class LoopingSequence : Sequence, IComparable
  {
    /// <summary>
    /// A circular sequence; the constructor keeps the given order, and normalization happens only
    /// through putInNormalForm.
    /// </summary>
    public LoopingSequence([OptionalArgument] FSharpOption<List<Element>> s, [OptionalArgument] FSharpOption<FSharpOption<Node>> p) : base(s, p) {
    }

    /// <summary>
    /// Replaces children with a new list; sequences of zero or one element stay untouched.
    /// </summary>
    public void putInNormalForm() {
      if (children.Count > 1) {
        children = normalForm();
      }
    }

    /// <summary>
    /// Each step moves the head to the end: a.b.c yields [a;b;c], [b;c;a], [c;a;b]. One element
    /// yields one list, and an empty sequence yields an empty array.
    /// </summary>
    public FSharpList<Element>[] allRotations() {
      if (children.Count == 1) {
        return new FSharpList<Element>[]{ListModule.OfSeq<Element>(children)};
      }
      FSharpList<Element>[] rotations = new FSharpList<Element>[children.Count];
      FSharpList<Element> rotation = ListModule.OfSeq<Element>(children);
      for (int i = 0; i < children.Count; i++) {
        rotations[i] = rotation;
        rotation = ListModule.Append<Element>(rotation.Tail, FSharpList<Element>.Cons(rotation.Head, FSharpList<Element>.Empty));
      }
      return rotations;
    }

    /// <summary>
    /// Sorts all rotations with F# structural list comparison and keeps the smallest, so two
    /// rotations of one cycle get the same children. A one-element sequence returns its own list,
    /// not a copy.
    /// </summary>
    public List<Element> normalForm() {
      if (children.Count == 1) {
        return children;
      }
      FSharpList<Element>[] sorted = ArrayModule.Sort<FSharpList<Element>>(allRotations());
      return new List<Element>(sorted[0]);
    }

    /// <summary>
    /// Compares in stored order, so rotated membranes match only after both are in normal form.
    /// </summary>
    public override bool Equals(Object y) {
      LoopingSequence other = y as LoopingSequence;
      if (other == null) {
        return false;
      }
      if (children.Count != other.children.Count) {
        return false;
      }
      int index = -1;
      return children.TrueForAll(elem => {
        index = index + 1;
        return elem.Equals(other.children[index]);
      });
    }

    public override int GetHashCode() {
      int hash = 1;
      foreach (Element elem in children) {
        hash = hash ^ elem.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// The copy keeps the current element order; it is not renormalized.
    /// </summary>
    public override Node Clone() {
      LoopingSequence copy = new LoopingSequence(FSharpOption<List<Element>>.Some(new List<Element>()), FSharpOption<FSharpOption<Node>>.Some(parent));
      foreach (Element elem in children) {
        copy.children.Add((Element)Activator.CreateInstance(elem.GetType(), elem.address));
      }
      return copy;
    }

    int IComparable.CompareTo(Object y) {
      LoopingSequence other = y as LoopingSequence;
      if (other == null) {
        return -1;
      }
      if (Equals(other)) {
        return 0;
      }
      return 1;
    }
  }

  /// <summary>
  /// A membrane sequence enclosing a content compartment; both children get this loop as parent.
  /// </summary>
  [Serializable]
  public class Loop : Node, IComparable
  {
    /// <summary>
    /// Read-only properties expose these fields, but the objects themselves stay mutable.
    /// </summary>
    internal LoopingSequence membraneSequence;
    internal Compartment contentCompartment;

    public LoopingSequence membrane{get {
      return membraneSequence;
    }}

    public Compartment content{get {
      return contentCompartment;
    }}

    /// <summary>
    /// The content is built with a null parent and then re-parented to this loop.
    /// </summary>
    public Loop([OptionalArgument] FSharpOption<FSharpOption<Node>> p) {
      membraneSequence = new LoopingSequence(FSharpOption<List<Element>>.Some(new List<Element>()), null);
      contentCompartment = new Compartment(FSharpOption<FSharpOption<Node>>.Some(null));
      if (p != null) {
        parent = p.Value;
      }
      else {
        parent = null;
      }
      membraneSequence.parent = FSharpOption<Node>.Some(this);
      contentCompartment.parent = FSharpOption<Node>.Some(this);
    }

    /// <summary>
    /// seq and cont are adopted, not copied: seq is normalized in place and both are re-parented,
    /// which changes the caller's objects.
    /// </summary>
    public Loop(LoopingSequence seq, Compartment cont, [OptionalArgument] FSharpOption<FSharpOption<Node>> p) {
      seq.putInNormalForm();
      membraneSequence = seq;
      contentCompartment = cont;
      if (p != null) {
        parent = p.Value;
      }
      else {
        parent = null;
      }
      membraneSequence.parent = FSharpOption<Node>.Some(this);
      contentCompartment.parent = FSharpOption<Node>.Some(this);
    }

    /// <summary>
    /// Membrane element count plus the content compartment's own Size.
    /// </summary>
    public override long Size {get{
      return membraneSequence.Size + contentCompartment.Size;
    }}

    /// <summary>
    /// Prints "loop(a.b)[content]", or just "loop(a.b)" when the content is empty.
    /// </summary>
    public override string ToString() {
      StringBuilder builder = new StringBuilder("loop(");
      if (contentCompartment.children.Count != 0) {
        builder.Append(membraneSequence.ToString() + ")[" + contentCompartment.ToString() + "]");
      }
      else {
        builder.Append(membraneSequence.ToString() + ")");
      }
      return builder.ToString();
    }

    public override string ToString(SymbolTable s) {
      StringBuilder builder = new StringBuilder(" loop( ");
      if (contentCompartment.children.Count != 0) {
        builder.Append(membraneSequence.ToString(s) + " ) [ " + contentCompartment.ToString(s) + " ] ");
      }
      else {
        builder.Append(membraneSequence.ToString(s) + " ) ");
      }
      return builder.ToString();
    }

    /// <summary>
    /// Membranes are compared first and content only if they match, relying on the membrane's
    /// normal form.
    /// </summary>
    public override bool Equals(Object y) {
      Loop other = y as Loop;
      if (other == null) {
        return false;
      }
      if (membraneSequence.Equals(other.membraneSequence)) {
        return contentCompartment.Equals(other.contentCompartment);
      }
      return false;
    }

    /// <summary>
    /// XOR of the F# generic hashes of content and membrane, which use each object's own hash.
    /// </summary>
    public override int GetHashCode() {
      return LanguagePrimitives.HashCompare.GenericHashIntrinsic<Compartment>(contentCompartment) ^ LanguagePrimitives.HashCompare.GenericHashIntrinsic<LoopingSequence>(membraneSequence);
    }

    /// <summary>
    /// Deep copy: both parts are cloned, and the constructor renormalizes the cloned membrane.
    /// </summary>
    public override Node Clone() {
      return new Loop((LoopingSequence)membraneSequence.Clone(), (Compartment)contentCompartment.Clone(), FSharpOption<FSharpOption<Node>>.Some(parent));
    }

    int IComparable.CompareTo(Object y) {
      Loop other = y as Loop;
      if (other == null) {
        return -1;
      }
      if (Equals(other)) {
        return 0;
      }
      return 1;
    }
  }

  /// <summary>
  /// A rewrite from the left compartment to the right, with a constant or interpreted rate.
  /// </summary>
  [Serializable]
  public class Rule
  {
    internal string ruleName;
    internal Compartment leftSide;
    internal Compartment rightSide;
    /// <summary>
    /// Filled by the five-argument constructor; the default constructor leaves them zero.
    /// </summary>
    public int lhs_var_count;
    public long lhs_size;
    public int rhs_var_count;
    public long rhs_size;
    public bool voidable;
    internal CSharpCodeExpressionEvaluator evaluator;
    public string rate_function_source;
    public bool use_interpreted_rate_function;
    public double constant_rate;

    public string name{get {
      return ruleName;
    }}

    public Compartment left{get {
      return leftSide;
    }}

    public Compartment right{get {
      return rightSide;
    }}

    public CSharpCodeExpressionEvaluator rate_function{get {
      return evaluator;
    }}

    public Rule() {
      ruleName = "";
      leftSide = new Compartment(FSharpOption<FSharpOption<Node>>.Some(null));
      rightSide = new Compartment(FSharpOption<FSharpOption<Node>>.Some(null));
      lhs_var_count = 0;
      lhs_size = 0;
      rhs_var_count = 0;
      rhs_size = 0;
      voidable = false;
      evaluator = new CSharpCodeExpressionEvaluator();
      rate_function_source = "";
      use_interpreted_rate_function = true;
      constant_rate = 0;
    }

    /// <summary>
    /// Sizes and variable counts are set before checkIfVoidable, which reads lhs_size. A leading
    /// '#' marks an interpreted expression and Trim removes '#' from both ends; otherwise the text
    /// is parsed in invariant culture, so "0.5" gives 0.5 and "0,5" throws.
    /// </summary>
    public Rule(string n, Compartment l, Compartment r, string rf, SymbolTable st) {
      ruleName = n;
      leftSide = l;
      rightSide = r;
      lhs_var_count = 0;
      lhs_size = 0;
      rhs_var_count = 0;
      rhs_size = 0;
      voidable = false;
      evaluator = new CSharpCodeExpressionEvaluator();
      rate_function_source = rf;
      use_interpreted_rate_function = true;
      constant_rate = 0;
      lhs_size = leftSide.Size;
      rhs_size = rightSide.Size;
      Tuple<List<int>, List<int>, List<int>> leftVariables = leftSide.getVariables();
      // getVariables returns three lists, and their lengths are summed.
      lhs_var_count = leftVariables.Item1.Count + leftVariables.Item2.Count + leftVariables.Item3.Count;
      Tuple<List<int>, List<int>, List<int>> rightVariables = rightSide.getVariables();
      rhs_var_count = rightVariables.Item1.Count + rightVariables.Item2.Count + rightVariables.Item3.Count;
      voidable = checkIfVoidable;
      if (rate_function_source[0] == '#') {
        use_interpreted_rate_function = true;
        rate_function_source = rate_function_source.Trim(new char[]{'#'});
      }
      else {
        use_interpreted_rate_function = false;
        constant_rate = Double.Parse(rate_function_source, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Constant rules reparse and print their rate. Interpreted rules preprocess the source with
    /// the symbol table and pass it to the evaluator; a false result raises an exception naming the
    /// rule and source.
    /// </summary>
    public void init(SymbolTable st) {
      if (!use_interpreted_rate_function) {
        constant_rate = Double.Parse(rate_function_source, CultureInfo.InvariantCulture);
        Console.WriteLine(constant_rate.ToString());
        return;
      }
      if (evaluator.init(preprocessing_rate_function_source(rate_function_source, st))) {
        return;
      }
      string message = "Error in compilation of rate function for rule " + ruleName + ": " + rate_function_source;
      throw new Exception(message);
    }

    /// <summary>
    /// The state goes only to the evaluator; a constant rate ignores it.
    /// </summary>
    public double getRate<T>(T state) {
      if (use_interpreted_rate_function) {
        return evaluator.evalRateFunction(state);
      }
      return constant_rate;
    }

    /// <summary>
    /// True only if the left side has no loop and its size equals the combined length of the second
    /// and third variable lists. For example, size 2 with one entry in each list gives true; the
    /// first list is not counted.
    /// </summary>
    public bool checkIfVoidable {get{
      Tuple<List<int>, List<int>, List<int>> variables = leftSide.getVariables();
      List<int> third = variables.Item3;
      List<int> second = variables.Item2;
      if (!leftSide.hasLoop) {
        return lhs_size == second.Count + third.Count;
      }
      return false;
    }}

    /// <summary>
    /// Concentrations are indexed by element id up to numberOfElements, and ids with a positive
    /// count form the set: [0, 2, 1] gives {1, 2}.
    /// </summary>
    public FSharpSet<int> getReactantsSet(int numberOfElements) {
      long[] concentrations = leftSide.getConcentrations(numberOfElements);
      List<int> present = new List<int>();
      for (int i = 0; i < concentrations.Length; i++) {
        if (concentrations[i] > 0) {
          present.Add(i);
        }
      }
      return new FSharpSet<int>(present);
    }

    /// <summary>
    /// Same as getReactantsSet, but for the right side.
    /// </summary>
    public FSharpSet<int> getProductSet(int numberOfElements) {
      long[] concentrations = rightSide.getConcentrations(numberOfElements);
      List<int> present = new List<int>();
      for (int i = 0; i < concentrations.Length; i++) {
        if (concentrations[i] > 0) {
          present.Add(i);
        }
      }
      return new FSharpSet<int>(present);
    }

    /// <summary>
    /// The SyntaxPreprocessor does the work; init uses this before compiling.
    /// </summary>
    public static string preprocessing_rate_function_source(string src, SymbolTable st) {
      return SyntaxPreprocessor.PreprocessSource(src, st);
    }

    /// <summary>
    /// Prints "Rule = name : L --rate--&gt; R", where an interpreted rate shows without its '#'.
    /// </summary>
    public override string ToString() {
      return "Rule = " + ruleName + " : " + leftSide.ToString() + " --" + rate_function_source + "--> " + rightSide.ToString();
    }
  }

}
