/*
 * The '&' operator yields a method made by patching the changes from its right argument into the
 * method of its left argument, at an offset taken from an optional '<<' or '>>' shift. The Method
 * property builds that result on first read and caches it. BuildMethod looks through any
 * function-call wrappers on the right, takes the shift count, and walks down to the place notation
 * block. It then gets the left method from place notation, a '~' node or a nested '&'.
 * ValidateTree checks the same shapes up front, and stores a dummy method when they are wrong.
 */
using System.Text;

namespace ChangeLib;

/// <summary>
/// AndNode patches the place notation of its right argument into the method of its left argument.
/// </summary>
public class AndNode : TreeNode
{
    private Method? method;

    /// <summary>
    /// The method resulting from the 'and' between left and right args.
    /// Must be a ChangesNode, another AndNode, or a place notation TildeNode
    /// </summary>
    public Method Method 
    {
        get 
        {
            // Built once and cached. BuildMethod stores the dummy before it does any work, so a
            // read of Method made during the build returns that dummy instead of recursing.
            method ??= BuildMethod();
            return method;
        }
    }

    public AndNode(TouchBuilder touchBuilder, int id, string tokPos, 
        TreeNode? l, TreeNode? r) : base(touchBuilder, id, tokPos, l)
    {
        Right = r;
    }

    /// <summary>
    /// Builds the result method if it's possible at the time,
    /// otherwise returns a dummy method.
    /// </summary>
    private Method BuildMethod()
    {
        // The dummy stays as the result on every error path. It is also what the read of Method in
        // the default case below returns.
        method = TouchBuilder.MethodFactory.DummyMethod;

        var shift = 0;
        if (Right == null)
        {
            ReportError("Right argument of '&' should be defined by this point");
        }
        Method leftMethod;
        var node = Right;
        // The right argument may sit under any number of function calls; each call's expansion is
        // held in its Left.
        while (node != null && node is FuncNode)
        {
            node = node.Left;
        }

        if (node is ShiftNode shiftNode)
        {
            shift = shiftNode.ShiftCount;
        }
        else if (node is ChangesNode)
        {
            // shift == 0
        }
        else
        {
            ReportError("An '&' may only have place notation or a single shift ('<<' or '>>') expression as its right argument.");
        }
        // Below a ShiftNode, follow Left links down to the place notation block that supplies the
        // patch changes.
        while (node != null && node is not ChangesNode)
        {
            node = node.Left;
        }
        if (node == null)
        {
            ReportError("Left argument of '<<' or '>>' should evaluate to a simple place notation block");
        }
        if (Left == null)
        {
            ReportError("Left argument of '&' should be defined by now");
        }
        TreeNode? leftNode = Left;
        // On the left, only one level of function call is looked through.
        if (leftNode is FuncNode funcNode)
        {
            leftNode = funcNode.Left;
        }
        switch (leftNode)
        {
            case ChangesNode ln:
                leftMethod = ln.Method;
                break;
            case AndNode and:
                leftMethod = and.Method;
                break;
            case TildeNode tn:
                leftMethod = tn.Method;
                break;
            default:
                ReportError("Left argument of an '&' expression should reduce to place notation, a method, a '~' expression, or another '&' expression");
                leftMethod = Method;    // dummy
                break;
        }
        // The accepted shifts run from -(LeadLength-1) up to LeadLength. With a 32-row lead, -32
        // is rejected and 32 is accepted.
        if (shift <= -leftMethod.LeadLength || shift > leftMethod.LeadLength)
        {
            ReportError("Offset in a '<<' or '>>' expression outside a lead of the method to left of the '&' operator");
        }
        else
        {
            // A zero or negative shift is mapped into 1..LeadLength. For a 32-row lead, -4 becomes
            // 28 and 0 becomes 32.
            if (shift <= 0)
            {
                shift += leftMethod.LeadLength;
            }
            var s = (node as ChangesNode)?.Method.Changes;
            method = TouchBuilder.MethodFactory.Patch(leftMethod, s!, shift);
        }
        return method;
    }

    public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        // Filters are attached to the successor first, and the method node is then built in front
        // of them.
        successor = BuildFilters(tf, successor);
        return tf.MethodNode(successor, Method);
    }

    public override TreeNode Clone()
    {
        var left = Left?.Clone();
        var right = Right?.Clone();
        AndNode n = TouchBuilder.AndNode(TokenPosition!, left, right);
        CopyTo(n);
        return n;
    }

    public override void DebugPrintNode(StringBuilder sb)
    {
        sb.AppendLine($"{Id}: ANDNODE: method = {method?.Name}");
    }

    /// <summary>
    /// Checks run in order and only the first failure is reported. The left child is validated
    /// before the right, and the right is skipped if the left fails.
    /// </summary>
    public override bool ValidateTree()
    {
        if (Left == null)
        {
            ReportError("'&' operator has no left argument");
        }
        // As in BuildMethod, one function call on the left is looked through.
        else if ((Left is FuncNode funcNode ? funcNode.Left : Left) is not (ChangesNode or TildeNode or AndNode))
        {
            ReportError("Left argument to '&' operator must be a method, place notation, a reversal '~' expression, or another '&' expression");
        }
        else if (Right == null)
        {
            ReportError("'&' operator has no right argument");
        }
        else if (Right is not (ShiftNode or ChangesNode))
        {
            ReportError("Right argument to '&' operator must be place notation or a '<<' or '>>' expression");
        }
        else if (Left.ValidateTree() && Right.ValidateTree())
        {
            return true;
        }
        // Default to a no-op method
        method = TouchBuilder.MethodFactory.DummyMethod;
        return false;
    }

    public override string ToString()
    {
        return (Left?.ToString() ?? "null") + "&" + (Right?.ToString() ?? "null");
    }

    /// <summary>
    /// An '&amp;' expression always produces one method, so it counts as a single lead.
    /// </summary>
    public override int LeadCount() => 1;
}
