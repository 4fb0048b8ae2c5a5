namespace BooleanLib;

/// <summary>
/// One named leaf. Leaves 0 to 5 vary within a 64-row block; leaf i from 6 up is constant in a
/// block and follows bit (i - 6) of the block number.
/// </summary>
public class LeafExpr : BoolExpr {

    private static readonly ulong[] blockPatterns = [
        0xAAAAAAAAAAAAAAAA, 0xCCCCCCCCCCCCCCCC, 0xF0F0F0F0F0F0F0F0,
        0xFF00FF00FF00FF00, 0xFFFF0000FFFF0000, 0xFFFFFFFF00000000];

    private readonly string name;
    private readonly int leafIndex;

    public LeafExpr(string name, LeafIndexProvider leafIndexProvider) {
        this.name = name;
        leafIndex = leafIndexProvider.FindLeafIndex(name);
    }

    public override long Leaves => 1L << leafIndex;

    public override ulong ResultBits(long blockNum) => Pattern(leafIndex, blockNum);

    public override ulong ResultBits(long blockNum, LeafIndexProvider leafIndexProvider) =>
        Pattern(leafIndexProvider.FindLeafIndex(name), blockNum);

    /// <summary>
    /// Row r of the block is true when bit leafIndex of r is set, for leaves below 6.
    /// </summary>
    public static ulong Pattern(int leafIndex, long blockNum) {
        if (leafIndex < 6) return blockPatterns[leafIndex];
        return ((blockNum >> (leafIndex - 6)) & 1) != 0 ? ulong.MaxValue : 0;
    }
}
