/*
 * A function call. Right holds the shared definition node, FunctionArgs holds the argument trees,
 * and Left holds this call's own copy of the expansion. Clone makes a new call and copies the
 * definition's expansion into its Left. While the body is being cloned, the new call is pushed on
 * TouchBuilder.NestedFuncs. ValidateTree fails unless the definition exists and has an expansion.
 * BuildTrellis builds the expansion's trellis and may add a call node in front of it.
 */
using System.Text;

namespace ChangeLib;

/// <summary>
/// A function call, with arg values supplied.
/// </summary>
public class FuncNode : TreeNode
{
    public List<TreeNode> FunctionArgs { get; init; }

    public FuncNode(TouchBuilder touchBuilder, int id, string tokPos,
                FuncDefNode fdNode, List<TreeNode>? argVals)
        : base(touchBuilder, id, tokPos, null)
    {
        // A call with no arguments gets an empty list, not null.
        FunctionArgs = argVals ?? new List<TreeNode>();
        Right = fdNode;
    }

    public override void DebugPrintNode(StringBuilder sb)
    {
        if (Right is FuncDefNode funcDef)
        {
            sb.AppendLine($"{Id}: FUNC: {funcDef.SignatureAsString()}");
        }
        else
        {
            sb.AppendLine("*** Right subtree of FuncNode should be a FuncDefNode");
        }
    }

    public override TrellisNode? BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        // The trellis is constructed in reverse order (from the end forwards), so we 
        // need to construct before recursing to build remainder of trellis.
        successor = BuildFilters(tf, successor);
        // Without an expanded body the successor becomes null.
        successor = Left?.BuildTrellis(tf, successor);
        // A call node carrying the call's text and lead count is added only when the body has no
        // alternatives and yields at least one lead.
        if (Left != null && !Left.HasOrs())
        {
            var lc = LeadCount();
            if (lc > 0)
            {
                ArgumentNullException.ThrowIfNull(Right as FuncDefNode, "funcDef");
                successor = tf.FuncNode(successor, ToString(), lc);
            }
        }

        return successor;
    }

    public override int LeadCount()
    {
        // Zero until an expansion has been cloned into Left.
        return Left?.LeadCount() ?? 0;
    }

    public override TreeNode? Clone()
    {
        // Clone the args
        List<TreeNode> argsClone = FunctionArgs.Select(n => n.Clone()!).ToList();
        var funcDef = Right as FuncDefNode;
        ArgumentNullException.ThrowIfNull(funcDef, "fdNode");
        ArgumentNullException.ThrowIfNull(funcDef.Left, "fdNode.Left");

        // Make a clone of the function call
        FuncNode f = TouchBuilder.FuncNode(TokenPosition!, funcDef, argsClone);
        CopyTo(f);

        // The new call stays on the nested-call stack only while its body is being cloned. Cloning
        // inside the body can therefore see the enclosing call.
        TouchBuilder.NestedFuncs.Push(f);
        // Clone the LHS
        f.Left = funcDef.Left.Clone();
        TouchBuilder.NestedFuncs.Pop();
        return f;
    }

    public override bool ValidateTree()
    {
        if (Right is not FuncDefNode funcDef)
        {
            ReportError("Function call seen for an undefined function");
        }
        else if (funcDef.Left == null)
        {
            ReportError("Function '" + funcDef.SignatureAsString() + "' not substituted with expansion");
        }
        else
        {
            // Only the call's expanded copy is validated, not the definition.
            return Left != null && Left.ValidateTree();
        }
        return false;
    }

    public override string ToString()
    {
        var tr = new StringBuilder();

        if (Right is not FuncDefNode fdef || string.IsNullOrWhiteSpace(fdef.DefName))
        {
            tr.Append("Unknown_Function");
        }
        else
        {
            tr.Append(fdef?.DefName);
        }

        if (FunctionArgs != null && FunctionArgs.Count > 0)
        {
            tr.Append('(');
            // Arguments are joined with ',' and no space. With place-notation arguments named A
            // and B, a call to f prints as f("A","B").
            tr.Append(string.Join<string>(',', FunctionArgs.Select(n => n.ToString())));
            tr.Append(')');
        }
        return tr.ToString();
    }
}
