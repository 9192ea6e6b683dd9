/*
 * Checks bindings, built here from one optional id list per variable slot, and the ordering of
 * nfa_tt_entry values.
 */
using System;
using System.Collections;
using LANSALOR;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

public class BindingsTests
{
    static FSharpOption<FSharpList<int>> L(params int[] ids) => FSharpOption<FSharpList<int>>.Some(ListModule.OfArray(ids));

    static bindings B(params FSharpOption<FSharpList<int>>[] slots) => new bindings(slots);

    [Fact]
    public void BindingsFromLists()
    {
        // Slot 1 is empty and left out of the text; slot 0 becomes the sequence 3.4.
        bindings b = B(L(3, 4), null, L(5));
        Assert.Equal("[(0:=3.4)(2:=5)]", b.ToString());
        Assert.True(((Sequence)b[0].Value).isGround());
    }

    [Fact]
    public void MergingListsKeepsTheConsistentPairs()
    {
        FSharpList<bindings> first = ListModule.OfArray(new[] { B(L(1), null), B(L(2), null) });
        FSharpList<bindings> second = ListModule.OfArray(new[] { B(L(1), L(3)), B(null, L(4)) });

        // Each binding of the first list is paired with each of the second, and only pairs that
        // agree on shared slots are merged, so 0:=2 with 0:=1, 1:=3 is dropped.
        FSharpOption<FSharpList<bindings>> merged = bindings.mergeBindingsList(first, second);

        Assert.Equal(new[] { "[(0:=1)(1:=3)]", "[(0:=1)(1:=4)]", "[(0:=2)(1:=4)]" }, ListModule.Map(FSharpFunc<bindings, string>.FromConverter(b => b.ToString()), merged.Value));
        FSharpList<bindings> conflicting = ListModule.OfArray(new[] { B(L(5), L(3)) });
        // 0:=5 clashes with every merged result, so the whole merge gives null.
        Assert.Null(bindings.mergeArrayOfBindingsList(new[] { first, second, conflicting }));
    }

    [Fact]
    public void EntriesSortAsRecords()
    {
        FSharpOption<Element> none = null;
        nfa_tt_entry[] entries =
        {
            new nfa_tt_entry(1, none, 0, null),
            new nfa_tt_entry(0, FSharpOption<Element>.Some(new ConstantElement(2)), 0, null),
            new nfa_tt_entry(0, none, 5, FSharpOption<int>.Some(1)),
            new nfa_tt_entry(0, FSharpOption<Element>.Some(new ConstantElement(1)), 9, null),
            new nfa_tt_entry(0, none, 5, null),
            new nfa_tt_entry(0, none, 3, FSharpOption<int>.Some(7)),
        };

        // Entries order by their fields in turn, a missing option before a present one: 3 before 5
        // in the third field decides before the fourth is looked at.
        Array.Sort(entries);

        Assert.Equal(new[] { "[ 0 -  - 3 - 7 ]", "[ 0 -  - 5 -  ]", "[ 0 -  - 5 - 1 ]", "[ 0 - 1 - 9 -  ]", "[ 0 - 2 - 0 -  ]", "[ 1 -  - 0 -  ]" }, Array.ConvertAll(entries, e => e.ToString()));
        Assert.Equal(0, entries[4].CompareTo(new nfa_tt_entry(0, FSharpOption<Element>.Some(new ConstantElement(2)), 0, null)));
        Assert.Equal(-1, ((IStructuralComparable)entries[0]).CompareTo(entries[1], LanguagePrimitives.GenericComparer));
    }
}
