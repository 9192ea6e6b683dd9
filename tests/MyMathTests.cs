/*
 * Checks the binomial memo table and the memoize helper.
 */
using System;
using LANSALOR;
using Microsoft.FSharp.Core;
using Xunit;

public class MyMathTests
{
    [Fact]
    public void BinomialThroughTheMemoTable()
    {
        Assert.Equal(10.0, MyMath.internalBinomial[Tuple.Create(5, 2)]);
        Assert.Equal(1.0, MyMath.internalBinomial[Tuple.Create(7, 0)]);
        // Choosing more items than there are gives 0.
        Assert.Equal(0.0, MyMath.internalBinomial[Tuple.Create(2, 3)]);
        // The third argument allows a relative error of 1e-12 on this value near 1.3e14.
        Assert.Equal(126410606437752.0, MyMath.internalBinomial[Tuple.Create(50, 25)], 126410606437752.0 * 1e-12);
    }

    [Fact]
    public void MemoizedFunctionRunsOnceAKeyUntilDisposed()
    {
        int calls = 0;
        MyMath.ITable<int, int> square = MyMath.memoize(FSharpFunc<int, int>.FromConverter(x => { calls++; return x * x; }));
        Assert.Equal(9, square[3]);
        Assert.Equal(9, square[3]);
        Assert.Equal(1, calls);
        // After Dispose the next lookup runs the function again, as calls reaching 2 shows.
        square.Dispose();
        Assert.Equal(9, square[3]);
        Assert.Equal(2, calls);
    }
}
