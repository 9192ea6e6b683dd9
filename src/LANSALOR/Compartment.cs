using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using LANSALOR.Internals;

namespace LANSALOR {

  /// <summary>
  /// A multiset of sequences, loops and term variables: each child is kept once, with its
  /// multiplicity.
  /// </summary>
  [Serializable]
  public class Compartment : Node
  {
    public Dictionary<Node, long> children;

    public Compartment([OptionalArgument] FSharpOption<FSharpOption<Node>> p) {
      children = new Dictionary<Node, long>(new Helpers.NodeComparer());
      if (p != null) {
        parent = p.Value;
      }
      else {
        parent = null;
      }
    }

    /// <summary>
    /// Adds the node with the given multiplicity; a node equal to one already there adds to its
    /// multiplicity. The bool says whether the node's parent becomes this compartment.
    /// </summary>
    public void AddChild(Tuple<Node, long, bool> child) {
      if (child.Item3) {
        child.Item1.parent = FSharpOption<Node>.Some(this);
      }
      long count;
      if (children.TryGetValue(child.Item1, out count)) {
        children[child.Item1] = count + child.Item2;
      }
      else {
        children.Add(child.Item1, child.Item2);
      }
    }

    public override long Size {get{
      long size = 0;
      foreach (KeyValuePair<Node, long> child in children) {
        size = size + child.Key.Size * child.Value;
      }
      return size;
    }}

    public bool hasLoop {get{
      return SeqModule.Exists<KeyValuePair<Node, long>>(new Helpers.IsLoop(), children);
    }}

    /// <summary>
    /// The ids of the element, sequence and term variables, one for each occurrence, so a child
    /// of multiplicity N gives its variables N times.
    /// </summary>
    public Tuple<List<int>, List<int>, List<int>> getVariables() {
      List<int> elementVariables = new List<int>();
      List<int> sequenceVariables = new List<int>();
      List<int> termVariables = new List<int>();
      foreach (KeyValuePair<Node, long> child in children) {
        Tuple<List<int>, List<int>, List<int>> own = variablesOf(child.Key);
        for (long n = 0; n < child.Value; n = n + 1) {
          elementVariables.AddRange(own.Item1);
          sequenceVariables.AddRange(own.Item2);
          termVariables.AddRange(own.Item3);
        }
      }
      return new Tuple<List<int>, List<int>, List<int>>(elementVariables, sequenceVariables, termVariables);
    }

    static Tuple<List<int>, List<int>, List<int>> variablesOf(Node node) {
      Loop loop = node as Loop;
      if (loop != null) {
        Tuple<List<int>, List<int>> membrane = Helpers.splitVariables(loop.membrane.children);
        Tuple<List<int>, List<int>, List<int>> content = loop.content.getVariables();
        membrane.Item1.AddRange(content.Item1);
        membrane.Item2.AddRange(content.Item2);
        return new Tuple<List<int>, List<int>, List<int>>(membrane.Item1, membrane.Item2, content.Item3);
      }
      Sequence sequence = node as Sequence;
      if (sequence != null) {
        Tuple<List<int>, List<int>> split = Helpers.splitVariables(sequence.children);
        return new Tuple<List<int>, List<int>, List<int>>(split.Item1, split.Item2, new List<int>());
      }
      List<int> terms = new List<int>();
      terms.Add(((TermVariable)node).address);
      return new Tuple<List<int>, List<int>, List<int>>(new List<int>(), new List<int>(), terms);
    }

    /// <summary>
    /// For each element id, how many times it occurs in the term, multiplicities counted; a loop's
    /// membrane and content count once for each copy of the loop.
    /// </summary>
    public long[] getConcentrations(int numberOfElements) {
      long[] output = new long[numberOfElements];
      foreach (KeyValuePair<Node, long> child in children) {
        Sequence sequence = child.Key as Sequence;
        Loop loop = child.Key as Loop;
        if (sequence != null) {
          SeqModule.Iterate<Element>(new Helpers.AddCountAtId(output, child), sequence.children);
        }
        else if (loop != null) {
          SeqModule.Iterate<Element>(new Helpers.AddCountAtId(output, child), loop.membrane.children);
          Helpers.addScaled(output, loop.content.getConcentrations(numberOfElements), child.Value);
        }
      }
      return output;
    }

    public override bool Equals(Object y) {
      Compartment other = y as Compartment;
      if (other == null) {
        return false;
      }
      if (children.Count != other.children.Count) {
        return false;
      }
      return SeqModule.ForAll<KeyValuePair<Node, long>>(new Helpers.HasSameCount(other), children);
    }

    public override int GetHashCode() {
      return SeqModule.Fold<KeyValuePair<Node, long>, int>(new Helpers.ContentHash(), 0, children);
    }

    public override Node Clone() {
      Compartment copy = new Compartment(FSharpOption<FSharpOption<Node>>.Some(parent));
      foreach (KeyValuePair<Node, long> child in children) {
        copy.AddChild(new Tuple<Node, long, bool>(child.Key.Clone(), child.Value, true));
      }
      return copy;
    }

    public override string ToString() {
      return join(node => node.ToString());
    }

    public override string ToString(SymbolTable s) {
      return join(node => node.ToString(s));
    }

    /// <summary>
    /// The parts joined by " | ", each written N*part when its multiplicity N is over 1.
    /// </summary>
    string join(Func<Node, string> show) {
      List<string> parts = new List<string>();
      foreach (KeyValuePair<Node, long> child in children) {
        parts.Add((child.Value > 1 ? child.Value.ToString() + "*" : "") + show(child.Key));
      }
      return String.Join(" | ", parts);
    }
  }

}
