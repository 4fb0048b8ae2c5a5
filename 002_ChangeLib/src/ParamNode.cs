/*
 * Stands for a named parameter of the function or macro that TouchBuilder is currently defining,
 * and is replaced by the matching argument when that function is expanded.
 */
namespace ChangeLib;
using System;
using System.Text;

public class ParamNode : TreeNode {
	public FuncDefNode? FuncDef { get; private set; }
	public int ParameterIndex { get; private set; }

	public ParamNode(TouchBuilder touchBuilder, int id, string tokenPos, string nm) : base(touchBuilder, id, tokenPos, null) {
		if(touchBuilder.BeingDefined == null) {
			ReportError("Not parsing a function/macro definition");
		} else {
			FuncDef = touchBuilder.BeingDefined;
		}
		// The index is -1 when no definition is open or the name is not one of its parameters;
		// Name then gives null.
		ParameterIndex = FuncDef?.ParameterNames.IndexOf(nm) ?? -1;
		if(ParameterIndex < 0) {
			ReportError("Function: " + (touchBuilder.BeingDefined?.DefName ?? "(null)") + " has no parameter: " + nm);
		}
	}

	public string? Name => ParameterIndex < 0 ? null : FuncDef?.ParameterNames[ParameterIndex];


	public override TreeNode Clone() {
		// Cloning performs the substitution: the argument at this index in the function call on
		// top of NestedFuncs is cloned in place of this node.
		if(TouchBuilder.NestedFuncs.Count > 0) {
			return TouchBuilder.NestedFuncs.Peek().FunctionArgs![ParameterIndex].Clone();
		}
		throw new InvalidOperationException("Parameter not found when expanding functions");
	}

	public override void DebugPrintNode(StringBuilder sb) {
		sb.AppendLine($"{Id}: PARAM {Name}");
	}

	public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode successor) {
		throw new InvalidOperationException("Cannot build trellis from a ParamNode");
	}

	public override bool ValidateTree() {
		// Any ParamNode still in a tree being validated was never substituted, so validation
		// always fails here.
		ReportError("Unsubstituted parameter " + Name + " in expression");
		return false;
	}

	public override int LeadCount() => 0;
}
