/*
 * Creates and holds the state for building a touch from parsed input. Every tree node is made
 * here, appended to a node list and given the list's count as its id, so ids run 0, 1, 2… in
 * creation order. It also keeps function and valof definitions, a method library, a MethodFactory
 * and TouchFinder matched to the bell count, and routes errors to the log.
 */
using System.Collections.Generic;
using System.Linq;

namespace ChangeLib
{
    public class TouchBuilder
    {
        /// <summary>
        /// Default bell count when none is given.
        /// </summary>
        private int numBells = 4;

        public TouchFinder TouchFinder { get; private set; }

        public MethodFactory MethodFactory { get; private set; }

        /// <summary>
        /// Library that NodeFromMethod looks method names up in.
        /// </summary>
        private EvreVex.MethodStore MethodStore { get; init; }

        public TrellisFactory TrellisFactory { get; } = new TrellisFactory();

        public TextLog Log { get; init; }

        /// <summary>
        /// Only the list's starting capacity; the list grows past it as needed.
        /// </summary>
        private const int MaxNodes = 8192;
        private readonly List<TreeNode> nodes = new List<TreeNode>(MaxNodes);

        public bool LogTrellis { get; set; }

        /// <summary>
        /// The TouchFinder made here does not log the trellis; setting NumBells again, as the
        /// header does, replaces it with one that follows LogTrellis.
        /// </summary>
        public TouchBuilder(TextLog log, int numBells = 4)
        {
            MethodStore = new EvreVex.MethodStore();
            Log = log;
            // The NumBells setter on the next line builds the MethodFactory and TouchFinder again
            // for the same count.
            MethodFactory = new MethodFactory(numBells);
            NumBells = numBells;
        }

        public int NumBells
        {
            get
            {
                return numBells;
            }
            // Setting the bell count, even to the same value, replaces the method factory and
            // touch finder so both match it.
            set
            {
                numBells = value;
                MethodFactory = new MethodFactory(value);
                // LogTrellis is read only here, so setting it later has no effect until the bell
                // count is set again.
                TouchFinder = new TouchFinder(value, LogTrellis?Log:null, TrellisFactory);
            }
        }

        private TreeNode AllocateNode(TreeNode netNode)
		{
            // Ids are taken from nodes.Count before this append, so each id is the node's index in
            // the list.
            nodes.Add(netNode);
            return netNode;
		}

        public TreeNode NodeFromPlaceNotation(string tokPos,string pn)
		{
            return AllocateNode(new ChangesNode(this, nodes.Count, tokPos, pn));
		}

		public TreeNode NodeFromMethod(string tokPos, string methodName)
		{
			// An unknown name is reported and replaced by the dummy method, so parsing can
			// continue.
			Method m = MethodFactory.FromLibrary(MethodStore, methodName);
			if (m == null)
			{
				ReportError(tokPos + ": Method " + methodName + " not found in method library");
				m = MethodFactory.DummyMethod;
			}
			return AllocateNode(new ChangesNode(this, nodes.Count, tokPos, m));
        }

		public AndNode AndNode(string tokPos, TreeNode left, TreeNode right)
        {
            return (AndNode)AllocateNode(new AndNode(this,nodes.Count,tokPos,left,right));
        }

		public FuncDefNode BeingDefined { get; set;}
        public Dictionary<string, FuncDefNode> FuncDefs { get; } = new Dictionary<string, FuncDefNode>();

        public FuncDefNode FuncDefNode(string tokPos,string funcName, IEnumerable<string> parms)
        {
            // A null parameter list becomes an empty one.
            return (FuncDefNode)AllocateNode(new FuncDefNode(this, nodes.Count, tokPos, funcName, parms ?? System.Array.Empty<string>()));
        }

        public FuncNode FuncNode(string tokPos, FuncDefNode fdNode, List<TreeNode> argVals)
        {
            return (FuncNode)AllocateNode(new FuncNode(this,nodes.Count, tokPos,fdNode,argVals));
        }

        public Stack<FuncNode> NestedFuncs { get; init; } = new Stack<FuncNode>();

        public OrNode OrNode(string tokPos, TreeNode left, TreeNode right)
        {
            return (OrNode)AllocateNode(new OrNode(this, nodes.Count, tokPos, left, right));
        }

        public ParamNode ParamNode(string tokPos, string nm)
        {
            return (ParamNode)AllocateNode(new ParamNode(this, nodes.Count, tokPos, nm));
        }

        public PlusNode PlusNode(string tokPos, TreeNode left, TreeNode right)
        {
            return (PlusNode)AllocateNode(new PlusNode(this, nodes.Count, tokPos, left, right));
        }

        public ShiftNode ShiftNode(string tokPos, TreeNode shiftee, int count)
        {
            return (ShiftNode)AllocateNode(new ShiftNode(this, nodes.Count, tokPos, shiftee, count));
        }

        public StarNode StarNode(string tokPos, TreeNode next,int lower, int upper)
        {
            return (StarNode)AllocateNode(new StarNode(this, nodes.Count, tokPos, next, lower, upper));
        }

        public TildeNode TildeNode(string tokPos,TreeNode reversee)
		{
            return (TildeNode)AllocateNode(new TildeNode(this,nodes.Count,tokPos,reversee));
		}

        public List<ValofDefNode> ValofDefinitions { get; } = new List<ValofDefNode>();

        public ValofDefNode UpsertValofDefNode(string tokPos, string nm, TreeNode expr)
        {
            // A new node is always created. An existing definition with the same name is replaced
            // in place, keeping its position in the list; otherwise the new one is appended. The
            // replaced node stays in the node list.
            ValofDefNode v = (ValofDefNode)AllocateNode(new ValofDefNode(this,nodes.Count, tokPos, nm, expr));
            // can we find an existing definition with the same name?
            int idx = ValofDefinitions.FindIndex(d => d.Name == nm);
            if (idx >= 0)
                ValofDefinitions[idx] = v;
            else
                ValofDefinitions.Add(v);
            return v;
        }

        public Dictionary<string, int> ValofPaths { get; } = new Dictionary<string, int>();

        public ValofDefNode FindValof(string nm)
        {
            // A null name gives null; otherwise the first definition with that name, which is the
            // only one when definitions are added only through UpsertValofDefNode.
            return (nm != null) ? ValofDefinitions.FirstOrDefault(v => v.Name == nm) : null;
        }

        public void ReportError(string msg)
        {
            // The message is dropped when there is no log or no writer at the error level.
            Log?.Err?.LogLine(msg);
        }
    }
}
