/*
 * Defines the nodes and elements of a term structure and rebuilds a term under a set of variable
 * bindings. Node is the abstract base for terms, each with an optional parent link.
 * instantiateNode works out the node's concrete kind and recursively builds a new node of that
 * kind, replacing variables with their bound values. Elements are identified only by an integer
 * address, which drives their equality, hashing, ordering and SymbolTable name lookup. The Element
 * subclasses differ only in the prefix they print, and TermVariable is the one variable that is
 * itself a Node.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Compatibility;

namespace LANSALOR
{
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class Node : IComparable
    {
        /// <summary>
        /// Null for a fresh node; otherwise an option whose value is the enclosing node.
        /// </summary>
        public FSharpOption<Node> parent;
        public abstract System.Int64 Size
        { get; }
        public abstract String ToString(SymbolTable s);
        public abstract Node Clone();
        protected Node()
        {
            this.parent = null;
        }
        /// <summary>
        /// Returns a new node of the same kind as n and leaves n untouched. Any other kind,
        /// TermVariable included, ends in the exception at the bottom.
        /// </summary>
        public static Node instantiateNode(Node n, bindings b)
        {
            // LoopingSequence is tested before Sequence, so if it is also a Sequence it still
            // keeps its own kind.
            LANSALOR.LoopingSequence ls = n as LANSALOR.LoopingSequence;
            if (ls != null)
            {
                List<LANSALOR.Element> children = new List<LANSALOR.Element>();
                ResizeArrayModule.iter<LANSALOR.Element>(FSharpFunc<LANSALOR.Element, Unit>.FromConverter(delegate(Element e)
                {
                    // A bound sequence variable is spliced in as its Sequence's children. For
                    // example, [a, $s:x, b] with x bound to [c, d] becomes [a, c, d, b]. An
                    // unbound variable, or one bound to a non-Sequence, is dropped.
                    if (e is SequenceVariable)
                    {
                        FSharpOption<Node> bound = b[e.addr];
                        if (bound != null)
                        {
                            LANSALOR.Sequence s = bound.Value as LANSALOR.Sequence;
                            if (s != null)
                            {
                                children.AddRange(s.children);
                            }
                        }
                    }
                    else children.Add(e);
                    // Returns the Unit value the F# function type expects.
                    return null;
                }), ls.children);
                FSharpOption<List<LANSALOR.Element>> l = FSharpOption<List<LANSALOR.Element>>.Some(children);
                // The parent option is wrapped once more because the constructor takes an optional
                // parent option.
                return new LANSALOR.LoopingSequence(l, FSharpOption<FSharpOption<Node>>.Some(ls.parent));
            }
            LANSALOR.Sequence seq = n as LANSALOR.Sequence;
            if (seq != null)
            {
                List<LANSALOR.Element> children = new List<LANSALOR.Element>();
                ResizeArrayModule.iter<LANSALOR.Element>(FSharpFunc<LANSALOR.Element, Unit>.FromConverter(delegate(Element e)
                {
                    if (e is SequenceVariable)
                    {
                        FSharpOption<Node> bound = b[e.addr];
                        if (bound != null)
                        {
                            LANSALOR.Sequence s2 = bound.Value as LANSALOR.Sequence;
                            if (s2 != null)
                            {
                                children.AddRange(s2.children);
                            }
                        }
                    }
                    else children.Add(e);
                    return null;
                }), seq.children);
                FSharpOption<List<LANSALOR.Element>> l = FSharpOption<List<LANSALOR.Element>>.Some(children);
                return new LANSALOR.Sequence(l, FSharpOption<FSharpOption<Node>>.Some(seq.parent));
            }
            LANSALOR.Loop loop = n as LANSALOR.Loop;
            if (loop != null)
            {
                // The casts hold because instantiateNode returns a LoopingSequence for a
                // LoopingSequence and a Compartment for a Compartment. A membrane or content of
                // another kind would throw here.
                LANSALOR.LoopingSequence newLS = (LANSALOR.LoopingSequence)instantiateNode(loop.membrane, b);
                LANSALOR.Compartment newC = (LANSALOR.Compartment)instantiateNode(loop.content, b);
                // The spliced membrane is normalised before it goes into the new Loop.
                newLS.putInNormalForm();

                return new LANSALOR.Loop(newLS, newC, FSharpOption<FSharpOption<Node>>.Some(loop.parent));
            }
            LANSALOR.Compartment comp = n as LANSALOR.Compartment;
            if (comp != null)
            {
                // Unlike the other branches, the copy gets Some(null) as its parent argument
                // instead of the source's parent.
                LANSALOR.Compartment newC = new LANSALOR.Compartment(FSharpOption<FSharpOption<Node>>.Some(null));

                //Iterate
                foreach (KeyValuePair<Node, long> nodePair in comp.children)
                {
                    LANSALOR.Node node = nodePair.Key;
                    // A bound term variable is replaced by its bound node, not by a copy, and
                    // keeps the long value paired with it. An unbound one is left out of the copy.
                    if (node is LANSALOR.TermVariable)
                    {
                        LANSALOR.TermVariable tv = (LANSALOR.TermVariable)node;
                        FSharpOption<Node> bound = b[tv.addr];
                        if (bound != null)
                        {
                            newC.AddChild(new Tuple<LANSALOR.Node, long, bool>(bound.Value, nodePair.Value, true));
                        }
                    }
                    else
                    {
                        // Other children are instantiated recursively, so nested compartments and
                        // loops are rebuilt too.
                        LANSALOR.Node newNode = instantiateNode(nodePair.Key, b);
                        newC.AddChild(new Tuple<LANSALOR.Node, long, bool>(newNode, nodePair.Value, true));
                    }
                }

                return newC;
            }

            throw (new Exception(" Runtime error in binding "));
        }
        /// <summary>
        /// Gives only an equality answer: 0 when Equals holds, 1 for any other Node, and -1 for
        /// anything that is not a Node.
        /// </summary>
        int IComparable.CompareTo(Object y)
        {

            if (y is LANSALOR.Node)
            {
                LANSALOR.Node s = (LANSALOR.Node)y;
                if (this.Equals(s)) return 0;
                return 1;
            }
            return -1;
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Element : IComparable
    {
        /// <summary>
        /// The address is the element's whole identity for equality, hashing and ordering.
        /// </summary>
        internal int addr;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int address
        {
            get
            {
                return addr;
            }
        }

        public Element(int a)
        {
            addr = a;
        }


        public override String ToString()
        {
            return (addr).ToString();
        }
        /// <summary>
        /// The element's name in the table, or an empty string when the table lacks its address.
        /// </summary>
        public virtual String ToString(SymbolTable s)
        {
            FSharpOption<String> x = s.get(addr);
            if (x != null)
            {
                return x.Value;
            }
            return "";
        }
        /// <summary>
        /// The check accepts any Element subclass, so a ConstantElement and an ElementVariable with
        /// the same address compare equal.
        /// </summary>
        public override Boolean Equals(Object y)
        {

            if (y is Element)
            {
                Element s = (Element)y;
                return (addr == s.addr);
            }
            return false;
        }
        public override System.Int32 GetHashCode()
        {
            return addr;
        }
        /// <summary>
        /// Orders elements by address, and anything that is not an Element sorts as -1.
        /// </summary>
        int IComparable.CompareTo(object y)
        {

            if (y is Element)
            {
                Element s = (Element)y;
                return Int32Module.compare(addr, s.addr);
            }
            return -1;
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ConstantElement : Element
    {
        public ConstantElement(int a) : base(a)
        {
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ElementVariable : Element
    {
        public ElementVariable(int a) : base(a)
        {
        }

        public override String ToString()
        {
            return ("$e:" + (addr).ToString());
        }

        /// <summary>
        /// Prefixes the table name with "$e:". When the address is missing from the table it
        /// returns an empty string without the prefix.
        /// </summary>
        public override String ToString(SymbolTable s)
        {
            FSharpOption<String> x = s.get(addr);
            if (x != null)
            {
                return ("$e:" + x.Value);
            }
            return "";
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class SequenceVariable : Element
    {
        public SequenceVariable(int a) : base(a)
        {
        }

        public override String ToString()
        {
            return ("$s:" + (addr).ToString());
        }

        /// <summary>
        /// Same lookup as the base class, with the "$s:" prefix added only when a name is found.
        /// </summary>
        public override String ToString(SymbolTable s)
        {
            FSharpOption<String> x = s.get(addr);
            if (x != null)
            {
                return ("$s:" + x.Value);
            }
            return "";
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class TermVariable : Node, IComparable
    {
        /// <summary>
        /// TermVariable is a Node, not an Element, so it keeps its own address and its own equality
        /// rules.
        /// </summary>
        internal int addr;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int address
        {
            get
            {
                return addr;
            }
        }

        public TermVariable(int a)
        {
            addr = a;
            this.parent = null;
        }
        /// <summary>
        /// p becomes the parent directly, without extra wrapping, unlike the parents built in
        /// instantiateNode.
        /// </summary>
        public TermVariable(int a, FSharpOption<LANSALOR.Node> p)
        {
            addr = a;
            this.parent = p;
        }
        public override String ToString()
        {
            return ("$t:" + (addr).ToString());
        }
        public override String ToString(SymbolTable s)
        {
            FSharpOption<String> x = s.get(addr);
            if (x != null)
            {
                return ("$t:" + x.Value);
            }
            return "";
        }
        /// <summary>
        /// A term variable counts as one unit, whatever it may later be bound to.
        /// </summary>
        public override System.Int64 Size
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Matches only another TermVariable with the same address, never an Element with that
        /// address.
        /// </summary>
        public override Boolean Equals(Object y)
        {
            if (y is LANSALOR.TermVariable)
            {
                LANSALOR.TermVariable s = (LANSALOR.TermVariable)y;
                return (addr == s.addr);
            }
            return false;
        }
        public override System.Int32 GetHashCode()
        {
            return addr;
        }
        /// <summary>
        /// Returns this instance, so callers that clone share the variable.
        /// </summary>
        public override LANSALOR.Node Clone()
        {
            return this;
        }
        /// <summary>
        /// Replaces Node's explicit comparison for this type, ordering term variables by address.
        /// Any other object gets -1.
        /// </summary>
        int System.IComparable.CompareTo(System.Object  y)
        {
            if (y is LANSALOR.TermVariable)
            {
                LANSALOR.TermVariable s = (LANSALOR.TermVariable)y;
                return Int32Module.compare(addr, s.addr);
            }
            return -1;
        }
    }
}
