using System.Text;

namespace ChangeLib;

/// <summary>
/// Manages the factory floor for Trellis nodes, and encapsulates the paths which are (for now) used to determine
/// how the nodes are traversed and applied in touch generation
/// </summary>
public class TrellisFactory
{
    private const int MaxNodes = 8192;
    private readonly List<TrellisNode> nodes = new(MaxNodes);

    public List<OrPath> Paths { get; } = [];

    public int NextPathIndex { get; set; } = 0;

    /// <summary>
    /// Returns the previous index so that callers can restore it after building under a borrowed
    /// path.
    /// </summary>
    public int SwitchPath(int index)
    {
        int currentIndex = NextPathIndex;
        NextPathIndex = index;
        return currentIndex;
    }

    /// <summary>
    /// A node's Id is its index in nodes. OrNode, MethodNode and the others pass nodes.Count before
    /// adding, to keep this true.
    /// </summary>
    private TrellisNode AllocateNode(TrellisNode netNode)
    {
        nodes.Add(netNode);
        return netNode;
    }

    public TrellisNode OrNode(TrellisNode next, TrellisNode branch)
    {
        // A new Paths entry is added only when the index is fresh. Indexes reused through
        // SwitchPath share an existing entry, so those ORs always take the same branch.
        if (NextPathIndex == Paths.Count)
        {
            Paths.Add(OrPath.NONE);
        }
        return AllocateNode(new(nodes.Count, NextPathIndex++, next, branch));
    }

    public TrellisNode MethodNode(TrellisNode next, Method method)
    {
        return AllocateNode(new(nodes.Count, next, method));
    }

    public TrellisNode FuncNode(TrellisNode next, string outputString, int nLeads)
    {
        return AllocateNode(new(nodes.Count, next, outputString, nLeads));
    }

    public TrellisNode MusicNode(TrellisNode next, IEnumerable<MusicPattern> patterns)
    {
        return AllocateNode(new(nodes.Count, next, patterns));
    }

    public TrellisNode MusicNode(TrellisNode next, MusicPattern pattern)
    {
        return AllocateNode(new(nodes.Count, next, [pattern]));
    }
}

/// <summary>
/// TrellisNode is the building block of our search trellis; it can contextually represent one of the
/// concepts into which the tree of instructions we build from our internal DSL should be translated:
/// 
/// - OrNode
/// - MethodNode
/// - FilterNode
/// - FuncNode - where a function can 'hold' an integer number of leads (the callee doesn't know
///              how long the function definition was, but we can use this number when building
///              the method list for output)
/// </summary>
public class TrellisNode
{
    public int Id { get; init; }
    public int PathIndex { get; set; }
    public int FuncLeadCount { get; init; }
    public NodeType NodeType { get; init; }
    public TrellisNode? Lower { get; init; }
    public TrellisNode? Upper { get; init; }
    public string? FuncName { get; init; }
    public Method? Method { get; init; }
    public List<MusicPattern>? Filters { get; init; }
    /// <summary>
    /// Set on the OR that took ownership of a shared Paths entry. Only that OR may flip or clear it
    /// during backtracking.
    /// </summary>
    public bool ControlsValof = false;

    private TrellisNode(int id, TrellisNode? next)
    {
        Id = id;
        Lower = next;
    }

    public TrellisNode(
        int id,
        int pathIdx,
        TrellisNode? next,
        TrellisNode? branch
    ) : this(id, next)
    {
        NodeType = NodeType.OR;
        Upper = branch;
        PathIndex = pathIdx;
    }

    public TrellisNode(int id, TrellisNode? next, Method method) : this(id, next)
    {
        NodeType = NodeType.METHOD;
        Method = method;
    }

    public TrellisNode(int id, TrellisNode? next, IEnumerable<MusicPattern> patterns) : this(id, next)
    {
        NodeType = NodeType.FILTER;
        Filters = patterns.ToList();
    }       

    public TrellisNode(int id, TrellisNode? next, string message, int leads) : this(id, next)
    {
        NodeType = NodeType.FUNC;
        FuncName = message;
        FuncLeadCount = leads;
    }

    private string LowerNodeId => Lower != null ? Lower.Id.ToString() : "(null)";
    private string UpperNodeId => Upper != null ? Upper.Id.ToString() : "(null)";

    public override string ToString()
    {
        return NodeType switch
        {
            NodeType.OR => $"{Id}: OR {LowerNodeId} {UpperNodeId}, orPath: {PathIndex}",
            NodeType.FILTER => $"{Id}: FILTER {LowerNodeId} {string.Join(", ", Filters!)}",
            NodeType.FUNC => $"{Id}: FUNC {LowerNodeId}, {FuncName}, leads: {FuncLeadCount} ",
            NodeType.METHOD => $"{Id}: METHOD {LowerNodeId}, {Method!}",
            _ => $"{Id}: UNKNOWN {LowerNodeId}",
        };

    }

    // Top level, only dump the root node and its decendants
    public string DumpTrellis()
    {
        return DumpTrellis(0, [], new()).ToString();
    }

    /// <summary>
    /// Unwraps the current (sub)trellis, for debugging purposes.  Assumes no cycles (nodes who's successors
    /// are themselves!)
    /// </summary>
    /// <param name="indent">The indent level to join trellis nodes together</param>
    /// <param name="addedNodes">List of nodes seen already</param>
    /// <param name="sb">The current string builder</param>
    /// <returns></returns>
    private StringBuilder DumpTrellis(int indent, List<int> addedNodes, StringBuilder sb)
    {
        // Nodes can share successors, so each Id is printed once. This also stops repeats, but the
        // recursion itself is not limited.
        if (addedNodes.Contains(Id))
        {
            return sb;
        }

        // Not already seen it, so add it in
        addedNodes.Add(Id);
        sb.Append($"{new string(' ', indent)}");
        sb.AppendLine(ToString());

        if (Lower != null)
        {
            sb = Lower.DumpTrellis(indent + 1, addedNodes, sb);
        }

        if (Upper != null)
        {
            sb = Upper.DumpTrellis(indent + 1, addedNodes, sb);
        }

        return sb;
    }

    public bool IsAnEdge
    {
        get
        {
            return EdgeOfTrellis(Lower);
        }
    }

    /// <summary>
    /// True when the sequence may end without ringing another method. That holds for a null
    /// successor, an OR with either branch able to end, or a filter that accepts rounds and is
    /// itself followed by an end.
    /// </summary>
    private static bool EdgeOfTrellis(TrellisNode? node)
    {
        if (node == null)
            return true;
        if (node.NodeType == NodeType.OR)
            return EdgeOfTrellis(node.Lower) || EdgeOfTrellis(node.Upper);
        if (node.NodeType == NodeType.FILTER)
            return (node.Filters!.Any(f => f.Matches(Row.Rounds))) && EdgeOfTrellis(node.Lower);
        return false;
    }
}
