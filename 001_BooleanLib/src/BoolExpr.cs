/*
 * Models a Boolean expression by its truth table, read in 64-row blocks: ResultBits gives one
 * block's bits, and Leaves packs the leaf set, with the low six bits for leaves inside a block and
 * the higher bits for leaves that pick the block number. Comparison, minimisation and weight walk
 * every block number that is a submask of the block part via MaskedIncrement. AsIdentifier caches
 * its string, and equality uses that cache only when both sides have one, otherwise comparing
 * truth tables.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BooleanLib;

public abstract class BoolExpr {

    /// <summary>
    /// Cached result of AsIdentifier; once set, it is returned whatever provider a later call
    /// passes.
    /// </summary>
    private string? asIdentifier = null;

    public abstract ulong ResultBits(long blockNum);
    public abstract ulong ResultBits(long blockNum, LeafIndexProvider leafIndexProvider);

    public abstract long Leaves { get; }

    /// <summary>
    /// Two nulls are equal and one null is not; cached identifiers decide only when both sides
    /// already have one.
    /// </summary>
    public static bool operator ==(BoolExpr? l, BoolExpr? r) {
        if (ReferenceEquals(l, r)) return true;
        if (l is null || r is null) return false;
        if (l.asIdentifier is not null && r.asIdentifier is not null)
            return l.asIdentifier == r.asIdentifier;
        return l.CompareExpressions(r) == BooleanComparison.Equal;
    }

    public override bool Equals(object? obj) => this == (obj as BoolExpr);

    /// <summary>
    /// Constant, so expressions that compare equal by truth table always hash equal, at the cost of
    /// one shared bucket.
    /// </summary>
    public override int GetHashCode() => 0;

    public static bool operator !=(BoolExpr? l, BoolExpr? r) => !(l == r);

    public BooleanComparison CompareExpressions(BoolExpr otherExpr) {
        ArgumentNullException.ThrowIfNull(otherExpr);
        // With no shared leaf, nothing is evaluated.
        if ((Leaves & otherExpr.Leaves) == 0) return BooleanComparison.Independent;
        long myMask = (Leaves | otherExpr.Leaves) >> 6;
        ulong intersect = 0, disjoint = 0, subset = 0;
        long blockNum = 0;
        // intersect gathers rows true in both, disjoint rows true only here, subset rows true only
        // in the other; the loop stops once all three are nonzero, because the result can no
        // longer change.
        do {
            ulong otherBits = otherExpr.ResultBits(blockNum);
            ulong myBits = ResultBits(blockNum);
            intersect |= myBits & otherBits;
            disjoint |= myBits & ~otherBits;
            subset |= ~myBits & otherBits;
            blockNum = MaskedIncrement(myMask, blockNum);
        } while (blockNum != 0 && (intersect == 0 || disjoint == 0 || subset == 0));
        BooleanComparison result = BooleanComparison.Intersect;
        // Disjoint replaces Intersect, then subset flags are ORed on, so tables with no stray rows
        // on either side get both flags.
        if (intersect == 0) result = BooleanComparison.Disjoint;
        if (disjoint == 0) result |= BooleanComparison.LeftIsSubsetOfRight;
        if (subset == 0) result |= BooleanComparison.RightIsSubsetOfLeft;
        return result;
    }

    /// <summary>
    /// Returns the leaves the truth table actually depends on, in the same packed form as Leaves.
    /// </summary>
    public long MinimisedLeaves() {
        long examineFirst = Leaves;
        int blockLeaves = (int)(examineFirst & 63);
        long maskInBlocks = examineFirst >> 6;
        examineFirst = 0;
        long examineSupplement = 0;
        long block = 0;
        do {
            ulong oldBits = 0;
            bool valid = false;
            if (blockLeaves != 0) {
                oldBits = ResultBits(block);
                valid = true;
                for (int leafIndex = 0; leafIndex < 6; leafIndex++) {
                    int bitIndex = 1 << leafIndex;
                    if ((blockLeaves & bitIndex) != 0 && (examineFirst & bitIndex) == 0) {
                        ulong binMask = LeafExpr.Pattern(leafIndex, 0);
                        // Compares the rows picked by the Pattern mask with the other rows shifted
                        // up by 2^leafIndex; any difference means this leaf changes the result.
                        // Leaves already found are not checked again.
                        if ((oldBits & binMask) != ((oldBits & ~binMask) << bitIndex))
                            examineFirst |= (uint)bitIndex;
                    }
                }
            }
            long checkMask = maskInBlocks & ~examineSupplement;
            while (checkMask != 0) {
                // x & -x isolates the lowest set bit, e.g. 0b1100 gives 0b0100.
                long checkIndex = checkMask & -checkMask;
                checkMask -= checkIndex;
                // Each block with this block leaf clear is compared with its partner block where
                // it is set; oldBits is read only once per block, on first need.
                if ((block & checkIndex) == 0 && (examineSupplement & checkIndex) == 0) {
                    if (!valid) {
                        oldBits = ResultBits(block);
                        valid = true;
                    }
                    if (oldBits != ResultBits(block | checkIndex))
                        examineSupplement |= checkIndex;
                }
            }
            block = MaskedIncrement(maskInBlocks, block);
        } while (block != 0);
        return examineFirst | (examineSupplement << 6);
    }

    public long HammingWeight() {
        long result = 0, count = 0;
        long blockCount = Leaves >> 6;
        long block = 0;
        do {
            count += 64;
            result += HammingWeight(ResultBits(block));
            block = MaskedIncrement(blockCount, block);
        } while (block != 0);
        // count is 64 times 2^k for k block leaves, and these shifts lift it to 2^62, scaling
        // result alike: one block takes shifts 32, 16 and 8, giving result = ones*2^56, so
        // result/2^62 is the fraction of true rows.
        for (int shift = 32; shift > 0; shift >>= 1)
            if (count < (1L << (63 - shift))) {
                count <<= shift;
                result <<= shift;
            }
        return result;
    }

    public static int HammingWeight(ulong blockBits) {
        // Counts bits in parallel: per pair, then per nibble, then per byte; the multiply sums all
        // byte counts into the top byte.
        blockBits -= (blockBits & 0xaaaaaaaaaaaaaaaa) >> 1;
        blockBits = (blockBits & 0x3333333333333333) + ((blockBits & 0xcccccccccccccccc) >> 2);
        blockBits = (blockBits & 0x0f0f0f0f0f0f0f0f) + ((blockBits & 0xf0f0f0f0f0f0f0f0) >> 4);
        return (int)((blockBits * 0x0101010101010101) >> 56);
    }

    public virtual string AsIdentifier(LeafIndexProvider leafIndexProvider) {
        if (asIdentifier == null) {
            ArgumentNullException.ThrowIfNull(leafIndexProvider);
            StringBuilder builder = new();
            long leaves = MinimisedLeaves();
            List<string> prefix = leafIndexProvider.LeafNamesFromMask(leaves);
            // The fresh provider holds only the relevant names, registered in printed order, so
            // the table below is evaluated over that compact leaf set.
            LeafIndexProvider newIndexer = new();
            foreach (string prefixItem in prefix) {
                newIndexer.FindLeafIndex(prefixItem);
                builder.Append(prefixItem);
                builder.Append('_');
            }
            int length = prefix.Count;
            if (length <= 5) { // 1 << 5 = 32 bits for longest printed piece
                ulong bits = ResultBits(0, newIndexer);
                // Keeps the 2^length rows that exist, printed as 2^length/4 hex digits, e.g.
                // length 3 gives 8 bits and {0:X2}; lengths 0 and 1 still print one digit.
                bits &= (1ul << (1 << length)) - 1;
                string format = "{0:X1}";
                if (length >= 2) format = "{0:X" + (1 << (length - 2)) + '}';
                builder.AppendFormat(format, bits);
            } else {
                // Six or more leaves print 2^(length-6) whole blocks, 16 hex digits each.
                long upperBound = (1L << (length - 6));
                for (long count = 0; count < upperBound; count++) {
                    ulong bits = ResultBits(count, newIndexer);
                    builder.AppendFormat("{0:X16}", bits);
                }
            }
            asIdentifier = builder.ToString();
        }
        return asIdentifier;
    }
    /// <summary>
    /// Gives the next submask of mask in increasing order and wraps to 0 after mask itself; for
    /// mask 5 it yields 1, 4, 5, then 0.
    /// </summary>
    private static long MaskedIncrement(long mask, long previousValue) => (previousValue - mask) & mask;

}
