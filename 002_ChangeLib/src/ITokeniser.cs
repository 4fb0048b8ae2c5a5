using Parsing;
using System.Collections.Generic;

namespace ChangeLib
{
    /// <summary>
    /// A token stream that can push tokens back, which allows lookahead without losing tokens.
    /// </summary>
    public interface ITokeniser : IEnumerable<Parsing.IToken>
    {
        IToken NextToken();

        /* Put the specified token back to be returned in the next NextToken() call */
        void UngetToken(IToken t);

        /* Put all the tokens in the specified enumerable object back to be returned in subsequent NextToken() calls */
        void UngetTokens(IEnumerable<IToken> t);
    }
}
