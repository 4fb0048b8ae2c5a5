/*
 * Checks comparison, equality, minimised leaves, weight and identifier for two leaves: one that
 * varies within a block (index 0) and one that is constant per block (index 6).
 */
using BooleanLib;

namespace Tests;

public class BooleanLibTests
{
    [Fact]
    public void LeavesCompareMinimiseWeighAndName()
    {
        LeafIndexProvider provider = new();
        // a gets index 0 and b gets index 1; since they share no leaf, they compare Independent.
        LeafExpr a = new("a", provider), b = new("b", provider);

        Assert.Equal(BooleanComparison.Equal, a.CompareExpressions(new LeafExpr("a", provider)));
        Assert.True(a == new LeafExpr("a", provider));
        Assert.Equal(BooleanComparison.Independent, a.CompareExpressions(b));
        Assert.False(a == b);
        Assert.Equal(1, a.MinimisedLeaves());
        Assert.Equal(1L << 61, a.HammingWeight());
        Assert.Equal("a_2", a.AsIdentifier(provider));
    }

    [Fact]
    public void LeafAboveSixVariesByBlock()
    {
        LeafIndexProvider provider = new();
        foreach (string name in new[] { "a", "b", "c", "d", "e", "f" })
            _ = new LeafExpr(name, provider);
        // As the seventh name, g gets index 6, the first index whose pattern follows a bit of the
        // block number.
        LeafExpr g = new("g", provider);

        Assert.Equal(BooleanComparison.Equal, g.CompareExpressions(new LeafExpr("g", provider)));
        Assert.Equal(1L << 6, g.MinimisedLeaves());
        Assert.Equal(1L << 61, g.HammingWeight());
        Assert.Equal("g_2", g.AsIdentifier(provider));
    }
}
