/*
 * Parse-tree node for a << or >> shift: it keeps a count and one left operand, which validation
 * accepts only as plain place notation. It adds nothing to the lead count, and a clone is made
 * through the touch builder so it gets its own id and a cloned left operand.
 */
using System.Text;

namespace ChangeLib
{
    public class ShiftNode : TreeNode
    {
        public int ShiftCount { get; init; }

        public ShiftNode(TouchBuilder touchBuilder,int id, string tokPos, TreeNode shiftee, int count) : base(touchBuilder, id, tokPos, shiftee)
        {
            ShiftCount = count;
        }
        public override TreeNode Clone()
        {
            TreeNode l = Left?.Clone();
            // The factory registers the copy under a new id; CopyTo then carries over the base
            // node's remaining state.
            var node = TouchBuilder.ShiftNode(TokenPosition, l, ShiftCount);
            CopyTo(node);
            return node;
        }

        public override void DebugPrintNode(StringBuilder sb)
        {
            sb.AppendLine($"{Id}: SHNODE: shift by {ShiftCount}");
        }

        public override bool ValidateTree()
        {
            // The child itself is not validated further; only its kind is checked.
            if (Left==null || !(Left is ChangesNode) )
            {
                ReportError("<< or >> operator must have simple place notation to its left");
                return false;
            }
            return true;
        }

        public override int LeadCount()
        {
            return 0;
        }

        public override string ToString()
        {
            return $"{(Left?.ToString() ?? "null")}>>{ShiftCount}";
        }
    }
}
