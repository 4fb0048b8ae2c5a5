using System.Text;

namespace ChangeLib;

/// <summary>
/// Depth-first search over a trellis. searchStack holds the current path, and prover holds the
/// leads that the METHOD nodes on it have added, so each pop of a METHOD node must undo exactly one
/// lead.
/// </summary>
public class TouchFinder(int nb, TextLog logger, TrellisFactory tf)
{
    public List<Touch> Touches { get; init; } = [];
    private readonly Stack<TrellisNode> searchStack = [];
    private readonly Prover prover = new();
    private readonly int numBells = nb;
    private readonly TrellisFactory trellisFactory = tf;
    private List<FuncRef> funcRefs = [];

    public TextLog Logger { get; init; } = logger;

    /// <summary>
    /// Pops nodes until it finds an OR it owns that has not yet tried its upper branch. It flips
    /// that OR to UPPER, re-pushes it and returns true. If the stack empties, the whole search is
    /// exhausted and the ProveTouch loop ends.
    /// </summary>
    private bool BackTrack()
    {
        // Remove (undo the effect of) all the nodes we've visited
        while (searchStack.Count > 0)
        {
            TrellisNode node = searchStack.Pop();
            Logger?.Debug?.LogLine("Popping " + (searchStack.Count + 1) + ": " + (node?.ToString() ?? "(null)"));
            if (node != null)
            {
                if (node.NodeType == NodeType.METHOD)
                {
                    Logger?.Debug?.LogLine("Removing lead " + prover.Leads.Count + ": " +  prover.Leads[^1].Method.Name);
                    prover.RollBackLead();
                }
                else if (node.NodeType == NodeType.OR)
                {
                    // Only the OR that first set the shared Paths entry flips or clears it. Other
                    // ORs using the same PathIndex follow that choice and are simply popped.
                    if (node.ControlsValof)
                    {
                        // Assert: the OrPath is currently DOWN
                        if (trellisFactory.Paths[node.PathIndex] == OrPath.LOWER)
                        {
                            // move to the right hand path
                            trellisFactory.Paths[node.PathIndex] = OrPath.UPPER;
                            Logger?.Debug?.LogLine("OrPath => OrPath.UPPER");
                            searchStack.Push(node);
                            Logger?.Debug?.LogLine($"Pushed {searchStack.Count}: {node}");
                            return true;    // advance
                        }
                        // Mark the OR as no longer being any use to anyone
                        trellisFactory.Paths[node.PathIndex] = OrPath.NONE;
                        node.ControlsValof = false;
                        Logger?.Debug?.LogLine("OrPath => OrPath.NONE");
                    }
                }
            }
        }
        // Signal search failure
        return false;
    }

    /// <summary>
    /// Returns true when the top node is accepted and its Lower successor should be pushed. Returns
    /// false to make the caller backtrack, including after a touch has been reported.
    /// </summary>
    private bool Advance()
    {
        // If there are nodes on the stack, we're not at the top (the end of the trellis);,
        // so move down one
        if (searchStack.Count <= 0)
        {
            return false;
        }

        TrellisNode node = searchStack.Peek();

        // Descends through chained ORs, pushing the branch chosen by the shared path state. NONE
        // means unexplored, so this OR takes ownership and goes lower first.
        while (node != null && node.NodeType == NodeType.OR)
        {
            // Will fork the virtual path?  i.e., not previously explored
            OrPath orPath = trellisFactory.Paths[node.PathIndex];
            Logger?.Debug?.LogLine($"OrPath == {orPath:G}");
            TrellisNode nextNode = node.Lower;
            if (orPath == OrPath.NONE)
            {
                // mark node so we can clear it later
                node.ControlsValof = true;
                trellisFactory.Paths[node.PathIndex] = OrPath.LOWER;
                Logger?.Debug?.LogLine("OrPath => OrPath.LOWER");
            }
            else if (orPath == OrPath.UPPER)
            {
                // Move down the right hand branch
                nextNode = node.Upper;
            }

            searchStack.Push(nextNode);
            Logger?.Debug?.LogLine("Pushed " + searchStack.Count + ": " + (nextNode?.ToString() ?? "(null)"));

            // follow lower edge (if this is an OR node, otherwise next is null)
            node = nextNode;
        }

        // A null node means an OR branch or a successor was empty. False makes BackTrack pop it.
        if (node == null)
        {
            return false;
        }

        if (node.NodeType == NodeType.FUNC)
        {
            // A function marker is held until the next method lead is accepted, and is then
            // attached to that lead.
            funcRefs.Add(new FuncRef(node.FuncName ?? "Unnamed function", node.FuncLeadCount));
            return true;
        }

        if (node.NodeType == NodeType.FILTER)
        {
            // The node rejects the row when none of its patterns match the last row. A filter node
            // with a null list lets everything through.
            bool isFiltered = node.Filters != null && !node.Filters.Any(f => prover.EndsWith(f));

            Logger?.Debug?.LogLine("Row " + prover.Rows[^1] + " " + (isFiltered ? "" : " not") + " filtered");
            if (isFiltered)
            {
                return false;
            }

            // There's no valid path from here because we're at the end
            if (node.IsAnEdge)
            {
                ReportTouch();
                return false;
            }
            return true;
        }
        if (node.NodeType != NodeType.METHOD)
        {
            return false;
        }

        // Proceed if not already seen
        bool result = prover.TryMethod(node.Method);

        Logger?.Debug?.LogLine("Adding lead " + prover.Leads.Count + ": " + node.Method.Name + " " + prover.Rows[^1] + " is " + result);
        {
            // Pending function markers go only to a lead that was accepted. Otherwise they are
            // discarded, so they cannot attach to an unrelated later lead.
            if (result && funcRefs.Count > 0)
            {
                prover.Leads[^1].FuncRefs = funcRefs;
                funcRefs = [];
            }
            funcRefs.Clear();
        }

        // Coming round ends this branch either way. It counts as a touch only if the trellis may
        // end after this node.
        if (prover.RanRound)
        {
            bool edge = node.IsAnEdge;
            Logger?.Debug?.LogLine("Ran round in lead" + (edge ? " and edge of trellis" : ""));
            if (edge)
                ReportTouch();
            return false;
        }

        // "result" false will force the caller to BackTrack
        return result;
    }

    private void ReportTouch()
    {
        Touch touch = new()
        {
            NumBells = numBells,
            Length = prover.Rows.Count,
            Leads = SummariseLeads(),
            Music = MusicPattern.ContainedMusic(prover.Rows, numBells)
        };
        Logger?.Debug?.LogLine("Adding: " + touch.ToString(true));
        Touches.Add(touch);
    }

    /// <summary>
    /// From the Prover's lead list (where each lead relates to exactly one method and is a single lead long), derive
    /// a list of Leads which have filled pre- and post- lead blocks filled in appropriately
    /// </summary>
    /// <returns></returns>
    private List<Lead> SummariseLeads()
    {
        List<Lead> result = [];

        for (int i = 0; i < prover.Leads.Count; i++)
        {
            Lead lead = prover.Leads[i];
            FuncRef? fRef = lead.FuncRefs?.FirstOrDefault(fr => fr.LeadCount <= prover.Leads.Count - i);
            if (fRef != null)
            {
                // The next <lead.FuncRef.LeadCount() - 1> leads will be folded into this one
                i += fRef.LeadCount - 1;
                Lead nextLead = prover.Leads[i];
                Lead newLead = new(nextLead.Method, nextLead.LeadHead, nextLead.StartingRowIndex, fRef.FuncName);
                result.Add(newLead);
            }
            else
            {
                result.Add(prover.Leads[i]);
            }
        }

        return result;
    }

    // BuildTrellis with the first_music_node as root
    public void ProveTouch(TrellisNode root)
    {
        if (root == null)
        {
            return;
        }

        Logger?.Info?.LogLine(root.DumpTrellis());
        searchStack.Push(root);
        Logger?.Debug?.LogLine($"Pushed {searchStack.Count}: {root}");

        while (searchStack.Count > 0)
        {
            // The pushed Lower may be null; the next Advance then fails and BackTrack pops it.
            if (Advance())
            {
                TrellisNode node = searchStack.Peek().Lower;
                searchStack.Push(node);
                Logger?.Debug?.LogLine("Pushed " + searchStack.Count + ": " + (node?.ToString() ?? "(null)"));
            }
            else
            {
                BackTrack();
            }
        }
    }
}

public class TouchReport
{
    public int NBells { get; set; }
    public int Length { get; set; }
    public PatternCount[] Music { get; set; } = [];
    public LeadInfo[] Leads { get; set; } = [];

    public string ToString(bool verbose)
    {
        StringBuilder sb = new();

        if (verbose)
        {
            sb.AppendLine($"{Length} CHANGES");
            DescribeMusic(sb, true);
            foreach (LeadInfo lead in Leads)
            {
                sb.AppendLine($"{lead.Row} {lead.Method}");
            }
        }
        else
        {
            sb.Append($"{Length} rows, music:");
            DescribeMusic(sb, false);
        }

        return sb.ToString();
    }

    public override string ToString()
    {
        return ToString(false);
    }
    
    /// <summary>
    /// A negative Count marks a pattern to print without a count. Blank patterns of that kind are
    /// skipped.
    /// </summary>
    private void DescribeMusic(StringBuilder sb, bool verbose)
    {
        foreach (PatternCount pc in Music)
        {
            if (verbose)
            {
                if (pc.Count < 0)
                {
                    if (!string.IsNullOrWhiteSpace(pc.Pattern))
                    {
                        sb.AppendLine($"{pc.Pattern}");
                    }
                }
                else
                {
                    sb.AppendLine($"{pc.Pattern,12} {pc.Count}");
                }
            }
            else
            {
                if (pc.Count < 0)
                {
                    if (!string.IsNullOrWhiteSpace(pc.Pattern))
                    {
                        sb.Append($"{pc.Pattern} ");
                    }
                }
                else
                {
                    sb.Append($"{pc.Pattern}={pc.Count} ");
                }
            }
        }
    }
}

public struct PatternCount
{
    public string Pattern { get; set; }
    public int Count { get; set; }
}

public struct LeadInfo
{
    public string Row { get; set; }
    public string Method { get; set; }
}
