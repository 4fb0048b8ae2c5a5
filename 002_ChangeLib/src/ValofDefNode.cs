/*
 * A named definition whose OR nodes share OrPath slots across every place it is built, so each
 * copy takes the same branch. The constructor marks the name -1 (no slot yet). The first build
 * records the factory's NextPathIndex and builds normally. Later builds rewind the factory to that
 * index so their ORs reuse the same Paths entries.
 */
using System.Text;

namespace ChangeLib;

public class ValofDefNode : TreeNode
{
    public ValofDefNode(TouchBuilder tb, int id, string tokPos, string? nm, TreeNode? expr) : base(tb, id, tokPos, expr)
    {
        // The constructor sets the name's entry to -1, replacing any slot already recorded for
        // that name.
        Name = nm ?? $"_{GetHashCode()}";
        this.TouchBuilder.ValofPaths[Name] = -1;
    }

    public string Name { get; init; }

    public override TrellisNode? BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        successor = BuildFilters(tf, successor);

        if (this.TouchBuilder.ValofPaths[Name] == -1)
        {
            this.TouchBuilder.ValofPaths[Name] = tf.NextPathIndex;
            return Left?.BuildTrellis(tf, successor);
        }

        // Switch paths for each of the ValofRefNodes that describes the current name so that they use the same OrPath
        int oldPath = tf.SwitchPath(this.TouchBuilder.ValofPaths[Name]);
        TrellisNode? built = Left?.BuildTrellis(tf, successor);
        // Restoring matters so later ORs elsewhere resume numbering. E.g. recorded 3, factory at
        // 7: ORs get 3, 4…, then the factory returns to 7.
        tf.SwitchPath(oldPath);
        return built;
    }

    public override TreeNode Clone()
    {
        TreeNode? expr = Left?.Clone();
        ValofDefNode newNode = this.TouchBuilder.UpsertValofDefNode(TokenPosition, Name, expr);
        CopyTo(newNode);
        return newNode;
    }

    public override void DebugPrintNode(StringBuilder sb)
    {
        sb.AppendLine($"{Id}: VALOF: {Name}={this.TouchBuilder.ValofPaths[Name]}");
    }

    public override bool ValidateTree()
    {
        return true;    // TouchBuilder.UpsertValofDefNode is all we need to prove this tree
    }

    public override int LeadCount()
    {
        return Left?.LeadCount() ?? 0;
    }

    public override string ToString()
    {
        return $"[{Name}={Left?.ToString() ?? "null"}]";
    }
}
