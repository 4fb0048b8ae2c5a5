/*
 * Base for the nodes of a parsed touch tree, each with optional Left and Right children, optional
 * music filters and a DefName. Subclasses turn a subtree into trellis nodes through BuildTrellis,
 * which is handed the successor node and returns the new entry node. HasOrs and the default
 * BuildTrellis recurse through the children. Errors go to the owning TouchBuilder, prefixed with
 * the node's token position.
 */
using System.Text;

namespace ChangeLib;

public abstract class TreeNode
{
    protected TreeNode(TouchBuilder touchBuilder, int id, string tokPos, TreeNode? l = null)
    {
        this.TouchBuilder = touchBuilder;
        TokenPosition = tokPos;
        Id = id;
        Left = l;
        DefName = string.Empty;
    }

    public TouchBuilder TouchBuilder { get; init; }
    public string TokenPosition { get; private set; }
    public int Id { get; private set; }
    public List<MusicPattern>? Filters { get; set; }
    public TreeNode? Left { get; set; }
    public TreeNode? Right { get; set; }
    public string DefName { get; set; } // empty indicates not a def

    public virtual bool HasOrs()
    {
        // A node reports ORs only if a child subtree does, so a childless base node reports false.
        return (Left?.HasOrs() ?? false) || (Right?.HasOrs() ?? false);
    }

    public abstract int LeadCount();
    public virtual void ReportError(string msg)
    {
        this.TouchBuilder.ReportError(TokenPosition + ": " + msg);
    }

    /// <summary>
    /// Pre-order text dump: each level adds four spaces, and a missing child prints "(null)" one
    /// level deeper, e.g. at indent 1 it is preceded by eight spaces.
    /// </summary>
    private StringBuilder DumpTree(int indent, StringBuilder sb)
    {
        for (int i = 0; i < indent; i++)
        {
            sb.Append("    ");
        }

        DebugPrintNode(sb);

        if (Left != null)
        {
            Left.DumpTree(indent + 1, sb);
        }
        else
        {
            for (int i = 0; i < indent; i++)
            {
                sb.Append("    ");
            }
            sb.AppendLine("    (null)");
        }

        if (Right != null)
        {
            Right.DumpTree(indent + 1, sb);
        }
        else
        {
            for (int i = 0; i < indent; i++)
            {
                sb.Append("    ");
            }
            sb.AppendLine("    (null)");
        }

        // Function arguments print after both children, at the child indent.
        if (this is FuncNode funcNode)
        {
            foreach (TreeNode arg in funcNode.FunctionArgs)
            {
                arg.DumpTree(indent + 1, sb);
            }
        }

        return sb;
    }

    public void DumpTree(TextLog textLog)
    {
        textLog.Info?.LogLine(DumpTree(0, new()).ToString());
    }

    /// <summary>
    /// Wraps the successor in a filter node, so the filters are checked before control reaches it;
    /// with no filters the successor comes back unchanged.
    /// </summary>
    public TrellisNode? BuildFilters(TrellisFactory tf, TrellisNode successor)
    {
        if (Filters != null)
        {
            return tf.MusicNode(successor, Filters);
        }
        else
        {
            return successor;
        }
    }

    /// <summary>
    /// Default build adds no node of its own and just threads the successor through the left
    /// subtree.
    /// </summary>
    public virtual TrellisNode? BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        return Left == null ? successor : Left.BuildTrellis(tf, successor);
    }

    public abstract void DebugPrintNode(StringBuilder sb);
    public abstract TreeNode? Clone();

    /// <summary>
    /// Copies only the metadata; Id and children stay the target's own, and the Filters list is
    /// shared by reference.
    /// </summary>
    public void CopyTo(TreeNode target)
    {
        target.DefName = DefName;
        target.Filters = Filters;
        target.TokenPosition = TokenPosition;
    }

    // Used to check that the tree is provable; filters at the ends of trees having no place notation should be in the 'holding nodes'
    // as FilterNodes are checked against lead ends during traversal of the trellis, which might not encompass those branches.
    public abstract bool ValidateTree();
}
