/*
 * Reversal operator node: the argument is resolved to a method (place notation, an & expression,
 * another ~, or one of these inside a function call), and the MethodFactory builds its reverse.
 * Any failure reports an error and gives the factory's dummy method, so trellis building can still
 * proceed.
 */
using System.Text;

namespace ChangeLib
{
    public class TildeNode : TreeNode
    {
		private Method method;

		public TildeNode(TouchBuilder touchBuilder,int id, string tokPos, TreeNode reversee) : base(touchBuilder, id, tokPos, reversee)
		{ 
		}

		public Method Method
		{
			get
			{
				// BuildMethod does not store its result, so each read rebuilds the reversal; the
				// field is set only when ValidateTree fails, after which every read returns the
				// dummy.
				return method ?? BuildMethod();
			}
		}

		private Method BuildMethod()
		{
			Method m;
			TreeNode reversee;
			reversee = Left;
			if (reversee == null)
			{
				ReportError("Argument of '~' should have been defined by this point");
				return TouchBuilder.MethodFactory.DummyMethod;
			}
			FuncNode funcRev = reversee as FuncNode;
			// Only one level of function call is looked through, to the expression it wraps.
			if (funcRev != null)
				reversee = funcRev.Left;
			ChangesNode pn = reversee as ChangesNode;
			if (pn != null)
			{
				m = pn.Method;
			}
			else
			{
				AndNode andRev = reversee as AndNode;
				if (andRev != null)
				{
					m = andRev.Method;
				}
				else
				{
					TildeNode tildeRev = reversee as TildeNode;
					if (tildeRev != null)
					{
						// A nested reversal recurses, so ~~x reverses the method twice.
						m = tildeRev.Method;
					}
					else
					{
						ReportError("Argument to '~' can only be simple place notation,\n\tanother '~' expression, an '&' expression, or\n\ta library method");
						return TouchBuilder.MethodFactory.DummyMethod;
					}
				}
			}
			return TouchBuilder.MethodFactory.Reverse(m);
		}

		public override TrellisNode BuildTrellis(TrellisFactory tf, TrellisNode successor)
		{
			successor = BuildFilters(tf, successor);
			// Filters are inserted before the method node, and the method node continues to them.
			return tf.MethodNode(successor, Method);
		}

        public override TreeNode Clone()
        {
            TreeNode l = Left?.Clone();
            var node = TouchBuilder.TildeNode(TokenPosition, l);
            CopyTo(node);
            return node;
        }

        public override void DebugPrintNode(StringBuilder sb)
        {
            // Shows "(null)" unless validation failed, because only then is the field set.
            sb.AppendLine($"{Id}: REVERSAL: {method?.Name ?? "(null)"}");
        }

        public override bool ValidateTree()
        {
            // The same argument kinds pass here as BuildMethod reverses, a function call being
            // looked through to the expression it wraps.
            if ((Left is FuncNode funcRev ? funcRev.Left : Left) is not (ChangesNode or AndNode or TildeNode))
            {
                ReportError("Argument to '~' must be place notation, a library method, an '&' expression or another '~' expression");
                // Storing the dummy makes the Method property return it instead of attempting the
                // reversal again.
                method = TouchBuilder.MethodFactory.DummyMethod;
                return false;
            }
            return true;
        }

        public override int LeadCount()
        {
            // The reversed method counts as a single lead whatever its argument.
            return 1;
        }

        public override string ToString()
        {
            return $"~{Left?.ToString()??"null"}";
        }
    }
}
