/*
 * Tokenises with a small state machine. GetToken skips whitespace, records where the token begins,
 * then reads characters until a state reaches DONE. The token text is the trimmed slice between
 * that start and the current position, and identifiers are then tested against true, false (any
 * case) and the engine's function table. After each call GetTokenString and
 * GetCurrentTokenPosition describe the token just read; SetInputString resets the position, so one
 * scanner can be reused for another formula.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    /// <summary>
    /// Splits a formula into tokens. A name may hold spaces and Chinese characters (blanks at its
    /// ends are dropped); the end of input, and any character it does not know, give ettError.
    /// </summary>
    public class ExprTokenScanner
    {
        public ExprTokenScanner(ExprEngine exprEngine)
        {
            m_engine = exprEngine;
        }

        public void SetInputString(string sInput)
        {
            m_strInput = sInput;
            m_iPos = 0;
        }

        public ExprTokenType GetToken()
        {
            // 跳过空白
            while (m_iPos < m_strInput.Length && char.IsWhiteSpace(m_strInput[m_iPos]))
                m_iPos++;
            // Taken after the whitespace skip, so the position points at the token's first
            // character, or at the input length when only blanks remain.
            m_iTokenPos = m_iPos;

            // START never sets the token when it sees the end, so end of input leaves through this
            // default.
            ExprTokenType token = ExprTokenType.ettError;
            StateType state = StateType.START;
            while (state != StateType.DONE)
            {
                // Past the last character the scanner reads '\0', so a NUL inside the input is
                // read exactly like the end.
                char c = m_iPos < m_strInput.Length ? m_strInput[m_iPos] : '\0';
                switch (state)
                {
                    case StateType.START:
                        if (c == '\0')
                        {
                            state = StateType.DONE;
                            break;
                        }
                        // The first character is consumed before dispatch, so every later state
                        // inspects the character after it.
                        m_iPos++;
                        if (char.IsDigit(c)) state = StateType.ININTEGER;
                        else if (c == '.') state = StateType.INFLOAT;
                        else if (c == '"') state = StateType.INSTRING;
                        else if (char.IsLetter(c) || c == '_') state = StateType.INID;
                        else
                        {
                            // Operators finish in one step here; OperatorToken may also consume a
                            // following '='.
                            token = OperatorToken(c);
                            state = StateType.DONE;
                        }
                        break;
                    case StateType.ININTEGER:
                        // The '.' is consumed and switches to float; a second '.' then ends the
                        // float, so "1.2.3" gives "1.2" and then ".3".
                        if (c == '.') state = StateType.INFLOAT;
                        else if (!char.IsDigit(c))
                        {
                            // The stopping character is not consumed, so "12a" gives the integer
                            // "12" and leaves "a" for the next call.
                            token = ExprTokenType.ettInteger;
                            state = StateType.DONE;
                            break;
                        }
                        m_iPos++;
                        break;
                    case StateType.INFLOAT:
                        // A lone "." also comes out as ettFloat with the text ".", and "1." as the
                        // float "1.".
                        if (!char.IsDigit(c))
                        {
                            token = ExprTokenType.ettFloat;
                            state = StateType.DONE;
                            break;
                        }
                        m_iPos++;
                        break;
                    case StateType.INSTRING:
                        // 引号保留在记号文本中; 没有结束引号时读到末尾
                        if (c == '\0' || c == '"')
                        {
                            // No escapes exist: the first '"' after the opening one ends the
                            // string, and it is still consumed below in the same step.
                            token = ExprTokenType.ettString;
                            state = StateType.DONE;
                        }
                        if (c != '\0') m_iPos++;
                        break;
                    case StateType.INID:
                        // Spaces are consumed as part of a name, so "Wall Height + 1" yields the
                        // ID "Wall Height " and then the trim removes the trailing blank; "x y"
                        // becomes one ID.
                        if (char.IsLetterOrDigit(c) || c == '_' || c == ' ')
                        {
                            m_iPos++;
                            break;
                        }
                        token = ExprTokenType.ettID;
                        state = StateType.DONE;
                        break;
                }
            }

            // The trim matters mainly for the blanks an ID swallows before the next operator, and
            // for the end of an unterminated string.
            m_strToken = m_strInput.Substring(m_iTokenPos, m_iPos - m_iTokenPos).Trim();
            if (token == ExprTokenType.ettID)
            {
                // true and false are tested first on the trimmed text, so a function of either
                // name could never be recognised.
                if (string.Compare(m_strToken, "true", true) == 0)
                    token = ExprTokenType.ettTrue;
                else if (string.Compare(m_strToken, "false", true) == 0)
                    token = ExprTokenType.ettFalse;
                else if (m_engine.FindFunction(m_strToken) != null)
                    token = ExprTokenType.ettFunction;
            }
            return token;
        }

        public string GetTokenString()
        {
            return m_strToken;
        }

        public int GetCurrentTokenPosition()
        {
            return m_iTokenPos;
        }

        // Single "=" is read as "==" too, since Revit formulas write equality that way.
        ExprTokenType OperatorToken(char c)
        {
            // m_iPos already points past c, so this looks at the character right after the
            // operator.
            bool bEqual = m_iPos < m_strInput.Length && m_strInput[m_iPos] == '=';
            // Only these four take the '='; "+=" gives ettPlus and leaves '=' for the next call,
            // which reads it as ettEQ.
            if (bEqual && (c == '=' || c == '<' || c == '>' || c == '!'))
                m_iPos++;
            switch (c)
            {
                case '+': return ExprTokenType.ettPlus;
                case '-': return ExprTokenType.ettMinus;
                case '*': return ExprTokenType.ettTimes;
                case '/': return ExprTokenType.ettOver;
                case '^': return ExprTokenType.ettPow;
                case '=': return ExprTokenType.ettEQ;
                case '<': return bEqual ? ExprTokenType.ettLE : ExprTokenType.ettLT;
                case '>': return bEqual ? ExprTokenType.ettGE : ExprTokenType.ettGT;
                // A '!' without '=' returns ettError, but the '!' has still been consumed.
                case '!': return bEqual ? ExprTokenType.ettNotEQ : ExprTokenType.ettError;
                case '&': return ExprTokenType.ettAnd;
                case '|': return ExprTokenType.ettOr;
                case ',': return ExprTokenType.ettComma;
                case '(': return ExprTokenType.ettLParen;
                case ')': return ExprTokenType.ettRParen;
                default: return ExprTokenType.ettError;
            }
        }

        private ExprEngine m_engine = null;
        private string m_strInput = string.Empty;
        private string m_strToken = string.Empty;
        /// <summary>
        /// Index of the next unread character; m_iTokenPos keeps where the last token began.
        /// </summary>
        private int m_iPos = 0;
        private int m_iTokenPos = 0;
    }
}
