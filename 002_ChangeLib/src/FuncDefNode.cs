/*
 * Holds a function definition: a name, its parameter names, and its expansion tree stored in Left
 * by SetRHS. The node adds nothing to the trellis and counts zero leads. Clone returns the same
 * instance, so every call refers to one shared definition. ValidateTree always reports an error,
 * because a definition may only come before a touch specification.
 */
using System.Text;

namespace ChangeLib;

public class FuncDefNode : TreeNode
{
    public List<string> ParameterNames { get; init; } = new List<string>();
    public FuncDefNode(TouchBuilder touchBuilder, int id, string tokPos, string funcName, IEnumerable<string> parms) : base(touchBuilder, id, tokPos, null)
    {
        if (string.IsNullOrWhiteSpace(funcName))
        {
            // An empty name is reported, but the name is still stored.
            ReportError("Function definition needs an identifier name");
        }
        DefName = funcName;
        ParameterNames.AddRange(parms);
    }

    public void SetRHS(TreeNode? expansion)
    {
        // Calls clone and validate against this Left.
        Left = expansion;
    }

    public string SignatureAsString()
    {
        // For example, name f with parameters a and b gives "f(a, b)". With no parameters it gives
        // just "f".
        var tr = DefName ?? "(null)";
        if (ParameterNames.Count > 0)
        {
            tr += "(" + string.Join(", ", ParameterNames) + ")";
        }
        return tr;
    }

    public override bool HasOrs() => false;

    public override TrellisNode? BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        return successor;
    }

    public override TreeNode? Clone()
    {
        // Don't copy the def.
        return this;
    }

    public override void DebugPrintNode(StringBuilder sb)
    {
        sb.AppendLine($"{Id}: FUNCDEF: {SignatureAsString()} = ");
    }

    public override bool ValidateTree()
    {
        ReportError("A function definition can only precede a touch specification");
        return false;
    }

    public override int LeadCount() => 0;
}
