/*
 * Builds terms by hand from id-numbered elements and checks size, variables, concentrations,
 * equality, hashing, cloning, printing and instantiation.
 */
using System.Collections.Generic;
using LANSALOR;
using Microsoft.FSharp.Core;
using Xunit;

public class TermTests
{
    // Symbol ids: a=0 b=1 c=2 d=3 e=4 x=5 y=6.
    internal static Element C(int id) => new ConstantElement(id);

    internal static Sequence Seq(params Element[] elements) =>
        new Sequence(FSharpOption<List<Element>>.Some(new List<Element>(elements)), null);

    internal static Loop LoopOf(Element[] membrane, Compartment content) =>
        new Loop(new LoopingSequence(FSharpOption<List<Element>>.Some(new List<Element>(membrane)), null), content, null);

    /// <summary>
    /// Each part is added with its multiplicity and this compartment as its parent; equal parts
    /// merge, as the other term below shows.
    /// </summary>
    internal static Compartment Comp(params (Node node, long count)[] parts)
    {
        Compartment c = new Compartment(null);
        foreach (var part in parts)
        {
            c.AddChild(System.Tuple.Create(part.node, part.count, true));
        }
        return c;
    }

    [Fact]
    public void TermOfSequencesLoopsAndVariables()
    {
        // 2*a.b | loop(c.d)[e | $t:x], and the same term built in another order, with a.b added
        // twice and the membrane rotated.
        Compartment term = Comp((Seq(C(0), C(1)), 2), (LoopOf(new[] { C(2), C(3) }, Comp((Seq(C(4)), 1), (new TermVariable(5), 1))), 1));
        Compartment other = Comp((LoopOf(new[] { C(3), C(2) }, Comp((new TermVariable(5), 1), (Seq(C(4)), 1))), 1), (Seq(C(0), C(1)), 1), (Seq(C(0), C(1)), 1));

        // Size adds each child's size times its multiplicity.
        Assert.Equal(8, term.Size);
        Assert.True(term.hasLoop);
        var variables = term.getVariables();
        Assert.Empty(variables.Item1);
        Assert.Empty(variables.Item2);
        Assert.Equal(new[] { 5 }, variables.Item3);
        // a and b count twice from 2*a.b, c, d and e once from the loop; the term variable x at
        // index 5 adds nothing.
        Assert.Equal(new long[] { 2, 2, 1, 1, 1, 0 }, term.getConcentrations(6));
        Assert.Equal(term, other);
        Assert.Equal(term.GetHashCode(), other.GetHashCode());
        Assert.Equal(term, term.Clone());
        Assert.Equal("2*0.1 | loop(2.3)[4 | $t:5]", term.ToString());
        SymbolTable symbols = new SymbolTable();
        foreach (string name in new[] { "a", "b", "c", "d", "e", "x" })
        {
            symbols.add(name);
        }
        Assert.Equal("2*a.b |  loop( c.d ) [ e | $t:x ] ", term.ToString(symbols));
        symbols.remove("a");
        // Removing a frees id 0, which the next new name takes, so z prints where a did.
        Assert.Equal(0, symbols.add("z"));
        Assert.Equal("2*z.b |  loop( c.d ) [ e | $t:x ] ", term.ToString(symbols));
    }

    [Fact]
    public void MultiplicitiesCountInVariablesAndConcentrations()
    {
        // 2*loop($s:x)[3*a] | 2*$t:y
        Compartment term = Comp((LoopOf(new Element[] { new SequenceVariable(5) }, Comp((Seq(C(0)), 3))), 2), (new TermVariable(6), 2));
        var variables = term.getVariables();
        // The loop's multiplicity 2 repeats the membrane's $s:5, and 2*$t:6 gives 6 twice.
        Assert.Equal(new[] { 5, 5 }, variables.Item2);
        Assert.Equal(new[] { 6, 6 }, variables.Item3);
        // a counts 3 in each of the 2 loop copies, giving 6; the membrane's $s:5 adds 2 at index
        // 5, while $t:6 adds nothing at index 6.
        Assert.Equal(new long[] { 6, 0, 0, 0, 0, 2, 0 }, term.getConcentrations(7));
        // Differs only in $t:6's multiplicity, which equality compares.
        Assert.NotEqual(term, Comp((LoopOf(new Element[] { new SequenceVariable(5) }, Comp((Seq(C(0)), 3))), 2), (new TermVariable(6), 1)));
        Assert.Equal("2*loop($s:5)[3*0] | 2*$t:6", term.Clone().ToString());
        // The element variable keeps the cloned sequence from being ground.
        Assert.False(((Sequence)Seq(C(0), new ElementVariable(5)).Clone()).isGround());
    }

    [Fact]
    public void InstantiatesARightSide()
    {
        // a.$s:x | 2*$t:y under x := b.c and y := loop(d)
        Compartment right = Comp((Seq(C(0), new SequenceVariable(5)), 1), (new TermVariable(6), 2));
        // One slot per id 0 to 6; only slots 5 and 6 are bound.
        bindings b = new bindings(7);
        b[5] = FSharpOption<Node>.Some(Seq(C(1), C(2)));
        b[6] = FSharpOption<Node>.Some(LoopOf(new[] { C(3) }, Comp()));

        Node result = Node.instantiateNode(right, b);

        // $s:x is spliced into its sequence, giving a.b.c, and $t:y becomes loop(d) keeping its
        // multiplicity 2.
        Assert.Equal(Comp((Seq(C(0), C(1), C(2)), 1), (LoopOf(new[] { C(3) }, Comp()), 2)), result);
    }
}
