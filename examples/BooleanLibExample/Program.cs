/*
 * Prints comparisons and measures of the leaves "a" and "b", which share one provider.
 */
using BooleanLib;

LeafIndexProvider provider = new();
LeafExpr a = new("a", provider);
LeafExpr b = new("b", provider);

// The provider gives this second "a" leaf the same index 0, so it compares equal to a.
Console.WriteLine($"a compared with a: {a.CompareExpressions(new LeafExpr("a", provider))}");
Console.WriteLine($"a compared with b: {a.CompareExpressions(b)}");
Console.WriteLine($"MinimisedLeaves of a: {a.MinimisedLeaves()}");
Console.WriteLine($"HammingWeight of a: {a.HammingWeight()}");
Console.WriteLine($"AsIdentifier of a: {a.AsIdentifier(provider)}");
