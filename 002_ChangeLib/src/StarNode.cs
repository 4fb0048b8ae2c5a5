/*
 * Repeat operator node: its left expression is repeated between lower and upper times. A fixed
 * count keeps HasOrs and LeadCount exact, while a range is treated as containing alternatives and
 * as having no known lead count.
 */
using System.Text;

namespace ChangeLib
{
    public class StarNode : TreeNode
    {
        private readonly int lower;

        private readonly int upper;

        public StarNode(TouchBuilder touchBuilder, int id, string tokPos, TreeNode successor, int l, int u) : base(touchBuilder, id, tokPos, successor)
        {
            lower = l;
            upper = u;
        }

        public override bool HasOrs()
        {
            // the only time we can be sure is
            // when lower==upper: otherwise we can error
            // on the side of caution
            if (lower == upper)
                return Left?.HasOrs() ?? false;
            return true;
        }

        public override TreeNode Clone()
        {
            TreeNode l = Left?.Clone();
            var node = TouchBuilder.StarNode(TokenPosition, l, lower, upper);
            CopyTo(node);
            return node;
        }

        public override void DebugPrintNode(StringBuilder sb)
        {
            sb.AppendLine($"{Id}: STAR: [{lower} - {upper}]");
        }

        public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode successor)
        {
            // Filters wrap the successor first, so the optional-repeat branches below skip
            // straight to the filtered point.
            successor = BuildFilters(tf, successor); 
            // remember where we started
            TrellisNode startOfExpression = successor;
            // Copies are built from the innermost outward. For lower 1, upper 3: copy three, then
            // an Or that may skip to the end; copy two, then another Or; copy one with no Or,
            // giving one to three copies.
            for (int i = upper; i > 0; i--)
            {
                successor = Left?.BuildTrellis(tf, successor);
                // Only copies beyond lower get a skip branch, so the outermost lower copies are
                // compulsory.
                if (i > lower)
                    successor = tf.OrNode(successor, startOfExpression);
            }
            return successor;
        }
        public override bool ValidateTree()
        {
            if (lower < 0 || upper < lower)
            {
                ReportError("Repeat count range has negative value,or range of values wrong way round");
                return false;
            }
            // A missing left operand fails without an error message.
            return Left != null && Left.ValidateTree();
        }

        public override int LeadCount()
        {
            // A range has no single lead count, so 0 is returned; a fixed count multiplies, e.g.
            // two leads repeated 3 times gives 6.
            if (lower != upper)
                return 0;
            return (Left?.LeadCount()??0) * lower;
        }

        public override string ToString()
        {
            // Prints as "x*3" for a fixed count or "x*[1-3]" for a range.
            string s = (Left?.ToString() ?? "null") + "*";
            if (lower == upper)
            {
                s += lower.ToString();
            }
            else
            {
                s += $"[{lower}-{upper}]";
            }
            return s;
        }
    }
}
