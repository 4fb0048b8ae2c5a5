/*
 * Tree node for a choice between two sub-trees; its trellis branch sends both sides on to the same
 * successor.
 */
namespace ChangeLib;

using System.Text;

public class OrNode : TreeNode {
	public OrNode(TouchBuilder touchBuilder, int id, string tokenPos, TreeNode l, TreeNode r) : base(touchBuilder, id, tokenPos, l) {
		Right = r;
	}

	public override bool HasOrs() => true;

	public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode successor) {
		successor = BuildFilters(tf, successor);
		// Filters wrap the successor first, so both branches pass through them before reaching it.
		TrellisNode? l = Left?.BuildTrellis(tf, successor), r = Right?.BuildTrellis(tf, successor);
		return tf.OrNode(l, r);
	}

	public override TreeNode Clone() {
		TreeNode? lft = Left?.Clone();
		TreeNode? rt = Right?.Clone();
		OrNode ret = TouchBuilder.OrNode(TokenPosition, lft, rt);
		CopyTo(ret);
		return ret;
	}


	public override void DebugPrintNode(StringBuilder sb) {
		sb.AppendLine($"{Id}: ORNODE:");
	}

	public override bool ValidateTree() => Left != null && Left.ValidateTree() && Right != null && Right.ValidateTree();

	/// <summary>
	/// Reports zero leads rather than counting either branch.
	/// </summary>
	public override int LeadCount() => 0;

	public override string ToString() => (Left?.ToString() ?? "null") + "|" + (Right?.ToString() ?? "null");
}
