/*
 * A leaf node that holds a method, built from place notation by the method factory or passed in
 * ready-made. It has no children, is always valid and counts as one lead. Its trellis contribution
 * is a single method node placed after any filters.
 */
using System.Text;
using Parsing;

namespace ChangeLib;

/// <summary>
/// ChangesNode specifies raw change data via place
/// notation.
/// </summary>
public class ChangesNode : TreeNode
{
    public Method Method { get; init; }

    public ChangesNode(TouchBuilder touchBuilder, int id, string tokPos, string pn) 
        : base(touchBuilder, id, tokPos, null) 
    {
        Method = touchBuilder.MethodFactory.FromPlaceNotation(pn);
    }

    public ChangesNode(TouchBuilder touchBuilder, int id, string tokPos, Method m)
        : base(touchBuilder, id, tokPos, null)
    {
        Method = m;
    }

    public override TreeNode Clone()
    {
        // Clones share this same instance rather than getting a copy.
        return this;
    }

    public override void DebugPrintNode(StringBuilder sb)
    {
        sb.AppendLine($"{Id}: CHANGES: {Method.Name} on {Method.NumBells}");
    }

    public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode? successor)
    {
        successor = BuildFilters(tf, successor);
        return tf.MethodNode(successor!, Method);
    }

    public override bool ValidateTree() => true;

    public override int LeadCount() => 1;

    public override string ToString() => "\"" + Method.Name + "\"";
}
