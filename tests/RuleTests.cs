/*
 * Checks rule rates, the model's checks on rules and on excluded names, and what a rule reports
 * about its two sides.
 */
using System;
using System.Globalization;
using System.Threading;
using LANSALOR;
using Microsoft.FSharp.Collections;
using Xunit;
using static TermTests;

public class RuleTests
{
    /// <summary>
    /// Names are added in the given order; the tests rely on the first getting id 0, so
    /// Symbols("b", "a") gives a id 1.
    /// </summary>
    static SymbolTable Symbols(params string[] names)
    {
        SymbolTable symbols = new SymbolTable();
        foreach (string name in names)
        {
            symbols.add(name);
        }
        return symbols;
    }

    [Fact]
    public void ConstantRateWhateverTheCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // A culture whose decimal separator is a comma; the constant "0.5" must still read as 0.5.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Rule r = new Rule("r", Comp((Seq(C(0)), 1)), Comp(), "0.5", Symbols("a"));
            r.init(Symbols("a"));
            Assert.Equal(0.5, r.getRate(new long[1]));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void RateFunctionOfTheState()
    {
        SymbolTable symbols = Symbols("b", "a");
        Compartment term = Comp((Seq(C(1), C(1)), 2), (Seq(C(0)), 1));
        // A rate between '#' marks is compiled as a rate function, with [a] standing for a's
        // count.
        Rule r = new Rule("r", Comp((Seq(C(1)), 1)), Comp(), "#2*[a]#", symbols);

        r.init(symbols);

        // The state has a at index 1 with count 4, from a.a twice, so 2*[a] gives 8.
        Assert.Equal(8.0, r.getRate(term.getConcentrations(symbols.table.Count)));
    }

    [Fact]
    public void RateFunctionThatDoesNotCompileNamesTheRule()
    {
        Rule r = new Rule("decay", Comp((Seq(C(0)), 1)), Comp(), "#2*[a]+#", Symbols("a"));
        // The trailing '+' keeps the expression from compiling, and the error names the rule.
        Exception e = Assert.Throws<Exception>(() => r.init(Symbols("a")));
        Assert.Contains("rule decay", e.Message);
    }

    [Fact]
    public void ModelRefusesARuleThatBringsANewVariable()
    {
        SymbolTable symbols = Symbols("a", "x", "y");
        Rule good = new Rule("good", Comp((new TermVariable(1), 1)), Comp((new TermVariable(1), 1)), "1", symbols);
        // The right side uses variable 2, which the left side does not bind.
        Rule bad = new Rule("bad", Comp((new TermVariable(1), 1)), Comp((new TermVariable(2), 1)), "1", symbols);
        FSharpSet<int> vars = new FSharpSet<int>(new[] { 1, 2 });

        new Model(new[] { good }, new Pattern[0], Comp(), symbols, vars, SetModule.Empty<string>());
        Exception e = Assert.Throws<Exception>(() => new Model(new[] { good, bad }, new Pattern[0], Comp(), symbols, vars, SetModule.Empty<string>()));
        Assert.Equal("Not Well Formed Rules !", e.Message);
    }

    [Fact]
    public void ModelExcludesOnlyKnownNames()
    {
        SymbolTable symbols = Symbols("b", "a");
        Model m = new Model(new Rule[0], new Pattern[0], Comp(), symbols, SetModule.Empty<int>(), new FSharpSet<string>(new[] { "a", "zz" }));
        // "zz" is not in the table and is dropped; "a" has id 1.
        Assert.Equal(new[] { 1 }, m.exclude);
    }

    [Fact]
    public void VoidabilityAndReactantAndProductSets()
    {
        SymbolTable symbols = Symbols("a", "b", "c", "x", "y");
        Compartment variablesOnly = Comp((Seq(new SequenceVariable(3)), 1), (new TermVariable(4), 1));
        // Only sequence and term variables on the left make the rule voidable; a constant, an
        // element variable or a loop does not.
        Assert.True(new Rule("r", variablesOnly, Comp(), "1", symbols).voidable);
        Assert.False(new Rule("r", Comp((Seq(new SequenceVariable(3), C(0)), 1)), Comp(), "1", symbols).voidable);
        Assert.False(new Rule("r", Comp((Seq(new ElementVariable(3)), 1)), Comp(), "1", symbols).voidable);
        Assert.False(new Rule("r", Comp((LoopOf(new Element[] { new SequenceVariable(3) }, Comp()), 1)), Comp(), "1", symbols).voidable);

        Rule bind = new Rule("bind", Comp((Seq(C(0)), 1), (LoopOf(new[] { C(1) }, Comp()), 1)), Comp((Seq(C(2)), 1)), "1", symbols);
        // Reactants gather ids from sequences and loop membranes on the left: a and b.
        Assert.Equal(new[] { 0, 1 }, bind.getReactantsSet(5));
        Assert.Equal(new[] { 2 }, bind.getProductSet(5));
    }
}
