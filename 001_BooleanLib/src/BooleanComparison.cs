namespace BooleanLib;

/// <summary>
/// How two expressions' truth tables relate. Equal is Intersect with both subset flags, and
/// Independent (no shared leaves) has no flag set.
/// </summary>
[Flags]
public enum BooleanComparison {
    Independent = 0,
    Intersect = 1,
    Disjoint = 2,
    LeftIsSubsetOfRight = 4,
    RightIsSubsetOfLeft = 8,
    Equal = Intersect | LeftIsSubsetOfRight | RightIsSubsetOfLeft,
}
