/*
 * Tree node for one sub-tree followed by another; it adds their lead counts and chains their
 * trellises in order.
 */
namespace ChangeLib;

using System.Text;

public class PlusNode : TreeNode {
	public PlusNode(TouchBuilder touchBuilder, int id, string tokPos, TreeNode l, TreeNode r) : base(touchBuilder, id, tokPos, l) {
		Right = r;
	}

	public override TreeNode Clone() {
		TreeNode? t1 = Left?.Clone(), t2 = Right?.Clone();
		PlusNode ret = TouchBuilder.PlusNode(TokenPosition, t1, t2);
		CopyTo(ret);
		return ret;
	}

	public override void DebugPrintNode(StringBuilder sb) {
		sb.AppendLine($"{Id}: PLUSNODE:");
	}

	public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode successor) {
		successor = BuildFilters(tf, successor);
		// Right is built onto the successor first, then Left onto Right's result, so the trellis
		// runs Left, then Right, then the filtered successor.
		successor = Right?.BuildTrellis(tf, successor)!;
		return Left?.BuildTrellis(tf, successor)!;
	}

	public override bool ValidateTree() => Left != null && Left.ValidateTree() && Right != null && Right.ValidateTree();

	public override int LeadCount() => (Left?.LeadCount() ?? 0) + (Right?.LeadCount() ?? 0);

	public override string ToString() => (Left?.ToString() ?? "null") + "+" + (Right?.ToString() ?? "null");
}
