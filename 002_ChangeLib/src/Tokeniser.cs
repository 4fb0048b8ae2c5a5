/*
 * Lexer for the touch language: the constructor reads the parser's whole input stream into a token
 * list that ends with an EOF token, and enumeration returns that list. Characters come through
 * NextChar with a single pushed-back character, and tokens through NextToken, which first takes
 * any pushed-back tokens from UngetTokens. Each token carries lineNumber + 1 as its line, and
 * letter-and-digit runs are classed as place notation, number, both, or name.
 */
using Parsing;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ChangeLib
{
    public class Tokeniser : ITokeniser, IEnumerable<IToken>
	{
		int lineNumber;
		/// <summary>
		/// Sentinels: EMPTYCHAR marks that no character is pushed back, and EOF replaces the -1
		/// that Read returns at the end of input.
		/// </summary>
		private const char EMPTYCHAR = (char)65535;
		private const char EOF = (char)65534;
		// interfaces for comms with parser library

		public void UngetToken(IToken t)
		{
			UngetTokens(new IToken[] { t });
		}

		public void UngetTokens(IEnumerable<IToken> t)
		{
			if (t == null)
				return;
			// The pushed-back tokens are logged only at the TestDiagnostics message level.
			if (theParser.ErrorLevel == MessageLevel.TestDiagnostics)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("UngetTokens");
				foreach (IToken tok in t)
				{
					sb.AppendFormat(" {0}", tok.ToString());
				}
				theParser.Log.Debug?.LogLine(sb.ToString());
			}
			// Inserting at the front means these tokens come out next, in the order given, before
			// any pushed back earlier.
			pushBackTokens.InsertRange(0, t);
		}


		// expose internals of the tokeniser to the parser
		internal IToken GetPushBackToken()
		{
			IToken t;

			// Null tells NextToken to read characters instead.
			if (pushBackTokens.Count == 0)
				return null;
			t = pushBackTokens[0];
			pushBackTokens.RemoveAt(0);
			return t;
		}

		// class variables

		private char peekc = EMPTYCHAR;
        private readonly ChangeLibParser theParser;
        private readonly List<IToken> tokenStream;
        private readonly TwoWayMap<string,int> tokenMap;
        private List<IToken> pushBackTokens;

        public Tokeniser(ChangeLibParser p)
		{
			if (p is null)
				throw new System.ArgumentException("Tokeniser must be constructed with a valid parser object");
			// Maps the parser's token names to their integer types.
			tokenMap = ParserFactory<ChangeLibParser>.Tokens;
			if (p.InputStream is null)
				throw new System.ArgumentException("Tokeniser must be constructed with a readable input stream");
			theParser = p;

			lineNumber = 1;

			pushBackTokens = new List<IToken>();
			tokenStream = new List<IToken>();
			IToken token;
			// All input is read here; the EOF token is added last so the enumerated stream ends
			// with it.
			while ((token = NextToken()).Type != tokenMap["EOF"])
			{
				tokenStream.Add(token);
			}
			tokenStream.Add(token);

		}


		internal char NextChar()
		{
			int tmp;
			if (peekc != EMPTYCHAR)
			{
				tmp = peekc;
				peekc = EMPTYCHAR;
			}
			else
			{
				tmp = theParser.InputStream.Read();
			}
			// A line end is counted on every read, including one read back after UngetChar.
			if (tmp == '\n')
			{
				lineNumber++;
			}
			else if (tmp == -1)
			{
				tmp = EOF;
			}
			return (char)tmp;
		}

		internal void UngetChar(char c)
		{
			// NextChar counts a line end again when it is read back.
			if (c == '\n')
				lineNumber--;
			// Only one character is held; a second UngetChar before a read replaces the first.
			peekc = c;
		}

		public IToken NextToken()
		{
			char c;
			IToken t;
			if ((t = GetPushBackToken()) != null)
				return t;
			while (true)
			{
				// Skips blanks, line ends and EOF; a single '/' starts a comment that runs to the
				// end of the line.
				while ( ( (c = NextChar()) == ' ')
					|| c == '/'
					|| (c == EOF)
					|| ( c == '\t')
					|| (c == '\n')
					|| ( c== '\r'))
				{
					if (c == '/')
					{
						while (  ( (c = NextChar()) != '\n') && c != '\r' &! (c == EOF))
							;
					}
					// EOF is among the skipped characters, so it has to be caught here to return
					// the EOF token.
					if (c == EOF)
						return new ParserToken(tokenMap["EOF"], null, lineNumber + 1);
				}
				switch (c)
				{
                    case '+':
                        return new ParserToken(tokenMap["PLUS"], null, lineNumber + 1);

                    case '*':
                        return new ParserToken(tokenMap["STAR"], null, lineNumber + 1);

                    case '~':
                        return new ParserToken(tokenMap["TILDE"], null, lineNumber + 1);

                    case ']':
                        return new ParserToken(tokenMap["RBRACK"], null, lineNumber + 1);

                    case '[':
                        return new ParserToken(tokenMap["LBRACK"], null, lineNumber + 1);

                    case ')':
                        return new ParserToken(tokenMap["RPAREN"], null, lineNumber + 1);

                    case '(':
                        return new ParserToken(tokenMap["LPAREN"], null, lineNumber + 1);

                    case '.':
                        return new ParserToken(tokenMap["PERIOD"], null, lineNumber + 1);

                    case '-':
                        // "->" gives ARROW; otherwise '-' is CROSS and the following character is
                        // pushed back.
                        char d = NextChar();
                        if (d == '>')
                        {
                            return new ParserToken(tokenMap["ARROW"], null, lineNumber + 1);
                        }
                        UngetChar(d);
                        return new ParserToken(tokenMap["CROSS"], null, lineNumber + 1);

                    case '|':
                        return new ParserToken(tokenMap["OR"], null, lineNumber + 1);

                    case ';':
                        return new ParserToken(tokenMap["ENDSTMT"], null, lineNumber + 1);

                    case '=':
                        return new ParserToken(tokenMap["EQUALS"], null, lineNumber + 1);

                    case '&':
                        return new ParserToken(tokenMap["AND"], null, lineNumber + 1);

                    case '<':
                    case '>':
                        // A doubled character gives LSHIFT or RSHIFT; otherwise ERRORTOK, with the
                        // first character as its Value.
                        d = NextChar();
                        if (d == c)
                        {
                            // this is a shiftint
                            return new ParserToken(c == '<' ? tokenMap["LSHIFT"] : tokenMap["RSHIFT"], null, lineNumber + 1);
                        }
                        // this is an error
                        return new ParserToken(tokenMap["ERRORTOK"], null, lineNumber + 1) { Value = c };

                    case '"':
                        string s = GetStr();
                        // An empty or unterminated string (GetStr returns null at EOF) yields an
                        // EOF token; this also guarantees IsMusicString never sees an empty
                        // string.
                        return !string.IsNullOrEmpty(s) ? IsMusicString(s) ? new ParserToken(tokenMap["MUSICSTRING"], s, lineNumber + 1) : new ParserToken(tokenMap["STRING"], s, lineNumber + 1) : new ParserToken(tokenMap["EOF"], s, lineNumber + 1);

                    case ',':
                        return new ParserToken(tokenMap["COMMA"], null, lineNumber + 1);

                    default:
                        if (char.IsLetterOrDigit(c))
                        {
                            // The run is read greedily. If it passes both checks it is PLACEORNUM;
                            // if it passes only the place check and starts with uppercase X it is
                            // CROSS; otherwise PLACE, NUMBER or NAME.
                            string name = GetName(c);
                            bool pLn = IsPlaceNotation(name);
                            bool num = IsNumber(name);
                            if (pLn && num)
                            {
                                return new ParserToken(tokenMap["PLACEORNUM"], name, lineNumber + 1);
                            }
                            else if (pLn)
                            {
                                return new ParserToken(c == 'X' ? tokenMap["CROSS"] : tokenMap["PLACE"], name, lineNumber + 1);
                            }
                            else if (num)
                            {
                                return new ParserToken(tokenMap["NUMBER"], name, lineNumber + 1);
                            }
                            else
                            {
                                return new ParserToken(tokenMap["NAME"], name, lineNumber + 1);
                            }
                        }
                        // Any other character becomes an ERRORTOK carrying that character as text.
                        return new ParserToken(tokenMap["ERRORTOK"], c.ToString(), lineNumber + 1);
                }
			}
		}

		internal string GetStr()
		{
			char c;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Collects characters up to the closing quote; neither quote is kept.
			while ((c = NextChar()) != '"')
			{
				if (c == EOF)
					return null;
				sb.Append(c);
			}
			return sb.ToString();
		}

		internal string GetName(char c)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(c);
			while (char.IsLetterOrDigit(c = NextChar()))
			{
				sb.Append(c);
			}
			// The character that ended the name is pushed back so the next token starts with it.
			UngetChar(c);
			return sb.ToString();
		}

		internal static bool IsPlaceNotation(string s)
		{
			// "X", "x" and "-" pass whatever Row.ValidChars holds; otherwise every character must
			// be a valid row character.
			if (s == "X" || s == "x" || s=="-")
				return true;
			foreach (char c in s)
			{
				if (!Row.ValidChars.Contains(c))
					return false;
			}
			return true;
		}

		internal void ClearInputStreams()
		{
			// Drops any pushed-back character and tokens; the pre-read token list is left as it
			// is.
			peekc = EMPTYCHAR;
			pushBackTokens = new List<IToken>();
		}

		internal static bool IsNumber(string s)
		{
			// Every character must be a decimal digit; GetName never passes an empty string.
			foreach (char c in s)
				if (!char.IsDigit(c))
					return false;
			return true;
		}

		internal static bool IsMusicString(string s)
		{
			// we allow a '*' at the start, or otherwise a '*' at the end, as a wildcard.
			bool starAllowed = false;
			int i = 0;
			// Needs a non-empty string. A leading '*' disables the trailing wildcard, so "*12*"
			// fails on its last character.
			if (s[i] == '*')
			{
				starAllowed = true;
				i++;
			}
			while (i < s.Length)
			{
				if (s[i] == '.')
					i++;
				else if (Row.ValidChars.Contains(s[i]))
					i++;
				else if (!starAllowed && s[i] == '*' && i == s.Length - 1)
					i++;
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Enumerates the list read by the constructor, so later pushbacks do not affect it.
		/// </summary>
		public IEnumerator<IToken> GetEnumerator()
		{
			return tokenStream.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return tokenStream.GetEnumerator();
		}
	}
}
