/*
 * Turns an expression string into a tree of ExprNode objects by recursive descent, with one
 * grammar method per precedence level. SetExpression strips unit marks, hands the text to the
 * scanner, reads one lookahead token into m_currentToken and calls Expr; every grammar method
 * inspects that lookahead and consumes it through Match. Precedence runs from and/or (lowest)
 * through comparisons, + and -, times and over, and ^, up to unary operators and atoms, and every
 * binary level groups left to right. Syntax errors never throw: ParseError clears the valid flag,
 * records where and what went wrong, and parsing continues. ExistNestIf and GetAllParameters walk
 * the tree from the last non-empty SetExpression.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprParser
    {

        /// <summary>
        /// One scanner is created per parser and reused by every SetExpression call.
        /// </summary>
        public ExprParser(ExprEngine exprEngine)
        {
            m_engine = exprEngine;
            m_scanner = new ExprTokenScanner(m_engine);
        }


        public string SetExpression(string sValue)
        {
            // Validity is reset for each call; only ParseError sets it false again.
            m_isValid = true;
            // For null or empty input only m_isNull changes; the previous tree and expression text
            // stay, and the old text is returned.
            if (!string.IsNullOrEmpty(sValue) && sValue.Length > 0)
            {
                m_strExpression = DelUnitCharacter(sValue);
                m_scanner.SetInputString(m_strExpression );
                // Primes the single lookahead token that all grammar methods read.
                m_currentToken = m_scanner.GetToken();
                m_isNull = false;
                m_rootNode = Expr();
                // A complete parse must leave the lookahead at ettError. Any other leftover token,
                // such as the ')' remaining after "a)", is reported as a redundant right
                // parenthesis.
                if (m_currentToken != ExprTokenType.ettError)
                {
                    ParseError(EnErrorType.ET_REDUNDANT_RPAREN);
                }
            }
            else
            {
                m_isNull = true;
            }

            return m_strExpression;
        }

        public bool ExistNestIf()
        {
            // Only function nodes are examined, starting at the root, so a root that is an
            // operator or a constant gives 0 even when ifs sit below it: "1+if(a,if(b,1,2),3)"
            // returns false.
            if (m_rootNode == null) return false;

            int iCount = 0;
            SearchNestIf(m_rootNode, ref iCount);
         
            // Gives the deepest chain of ifs inside function arguments. More than one means an if
            // is nested in another if's arguments.
            return iCount > 1;
        }
        public List<string>  GetAllParameters()
        {
            List<string> lsParameters = new List<string>();
            // Names come back in pre-order with duplicates kept, so "x*x+y" gives x, x, y.
            if (m_rootNode == null) return lsParameters;

            SearchParameters(m_rootNode, lsParameters);

            return lsParameters;
        }

        public void Evaluate()
        {

        }

        public bool GetIsNull()
        {
            return m_isNull;
        }

        public bool GetIsValid()
        {
            return m_isValid;
        }

        public ExprEngine GetEngine()
        {
            return m_engine;
        }

        public ExprNode GetRootNode() 
        {
            return m_rootNode;
        }
       //////////////////////////////////////////////////////
        //
        //    语法分析器，采用递归下降的方法
        //    大部分函数都按语法规则书写
        //
        //////////////////////////////////////////////////////
        void Match(ExprTokenType expected)
        {
            // On a mismatch the token is not consumed; the error is recorded and the caller
            // carries on with the same lookahead. Passing m_currentToken itself always advances,
            // which is how the grammar skips one token.
            if ( m_currentToken == expected )
            {
               // 获取下一个Token
               m_currentToken = m_scanner.GetToken();
            }
            else
            {
               // 出现错误
               ParseError(EnErrorType.ET_UNDEFINE);
            }
        }

        //expr→Expr
        ExprNode Expr()
        {
            // An ettEndInput where an expression should start is recorded as an error and consumed
            // before parsing continues.
            if (m_currentToken == ExprTokenType.ettEndInput)
            {
                ParseError(EnErrorType.ET_REDUNDANT_RPAREN);
                Match(m_currentToken );
            }

            ExprNode stateNode = State_Expr();
            // and/or share one level and group left to right: "a and b or c" becomes ((a and b) or
            // c).
            while (m_currentToken == ExprTokenType.ettAnd || m_currentToken == ExprTokenType.ettOr)
            {
                ExprNode opNode = new ExprNode();
                opNode.NodeType = ExprType.etBinaryOperate;
                opNode.Token = m_currentToken;
                opNode.LeftChild = stateNode;
                Match(m_currentToken);
                opNode.RightChild = State_Expr();
                stateNode = opNode;
            }
            return stateNode;
        }

        //state_expr→simple_expr {relop simple_expr}
        ExprNode State_Expr()
        {
            ExprNode simpleNode = Simple_Expr();
            // The range test relies on ettEQ through ettGE being declared consecutively. Only one
            // comparison is taken, so in "a<b<c" the second '<' is left as lookahead and, at top
            // level, SetExpression reports it.
            if (m_currentToken >= ExprTokenType.ettEQ && m_currentToken <= ExprTokenType.ettGE)
            {
                ExprNode opNode = new ExprNode();
                opNode.NodeType = ExprType.etBinaryOperate;
                opNode.Token = m_currentToken;
                opNode.LeftChild = simpleNode;

                Match(m_currentToken);
                opNode.RightChild = Simple_Expr();
                simpleNode = opNode;
               
            }
            return simpleNode;
        }
        //simple_expr→term{addOP term}　或　simple_expr→term｛weakOP term}
        ExprNode Simple_Expr()
        {
           ExprNode termNode = Term();
            // Left associative: "a-b-c" builds ((a-b)-c).
            while (m_currentToken == ExprTokenType.ettPlus 
                || m_currentToken == ExprTokenType.ettMinus  )
            {
                ExprNode opNode = new ExprNode();
                opNode.NodeType = ExprType.etBinaryOperate;
                opNode.Token = m_currentToken;
                opNode.LeftChild = termNode;

                Match(m_currentToken);
                opNode.RightChild = Term();
                termNode = opNode;
               
            }
            return termNode;
        }

        //term→exponentiation｛mulOp  exponentiation}　或　term→exponentiation{stroOP exponentiation}
        ExprNode Term()
        {
            ExprNode exponentNode = Exponentiation();
            // Uses the same left-to-right grouping as addition, one level tighter: in "a+b*c" the
            // b*c node becomes the '+' node's right child.
            while (m_currentToken == ExprTokenType.ettTimes
                 || m_currentToken == ExprTokenType.ettOver)
            {
                ExprNode opNode = new ExprNode();
                opNode.NodeType = ExprType.etBinaryOperate;
                opNode.Token = m_currentToken;
                opNode.LeftChild = exponentNode;

                Match(m_currentToken);
                opNode.RightChild = Exponentiation();
                exponentNode = opNode;
             
            }
            return exponentNode;
        }

        //exponentiation→factor｛expop  factor}
        ExprNode Exponentiation()
        {
            ExprNode factorNode = Factor();
            // A '(' right after a complete factor, as in "2(3)", is an error; that one '(' is
            // skipped and parsing goes on.
            if (m_currentToken == ExprTokenType.ettLParen)
            {
                ParseError(EnErrorType.ET_LPAREN_AFTER_PARAM);
                Match(m_currentToken ); //想象出现： fff((((
            }
            // The right operand is a Factor and the loop builds leftwards, so "2^3^2" becomes
            // ((2^3)^2). Because Factor already applied any leading minus, "-2^2" becomes
            // ((-2)^2).
            while (m_currentToken == ExprTokenType.ettPow)
            {
                ExprNode opNode = new ExprNode();
                opNode.NodeType = ExprType.etBinaryOperate;
                opNode.Token = m_currentToken;
                opNode.LeftChild = factorNode;

                Match(m_currentToken);
                opNode.RightChild = Factor();

                factorNode = opNode;

            }
            return factorNode;
        }

        //factor→number　或　factor→identifier　或　factor→(sim_expr)
        ExprNode Factor()
        {
            ExprNode header = null;
            ExprNode bottom = null;
           
            // At most one leading '-' or not is taken. In "--x" the second '-' falls through to
            // the last branch and is recorded as ET_LAST_BINARY.
            if ( m_currentToken == ExprTokenType.ettMinus || m_currentToken == ExprTokenType.ettNot)
            {
                header = new ExprNode();
                header.NodeType = ExprType.etUnaryOperate;
                header.Token = m_currentToken;
                Match(m_currentToken);
               
            }

            // Number, string and true/false constants all keep the scanner's raw token text as
            // their value; nothing is converted here.
            if ( m_currentToken == ExprTokenType.ettInteger )  //　factor→number
            {
               ExprNode temp = new ExprNode();
               temp.NodeType = ExprType.etConst;
               temp.Token = m_currentToken;
               temp.Data.SetValue( m_scanner.GetTokenString() );
               Match(m_currentToken);
               bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettFloat)  //　factor→number
            {
                ExprNode temp = new ExprNode();
                temp.NodeType = ExprType.etConst;
                temp.Token = m_currentToken;
                temp.Data.SetValue(m_scanner.GetTokenString());
                Match(m_currentToken);
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettString)  //　factor→number
            {
                ExprNode temp = new ExprNode();
                temp.NodeType = ExprType.etConst;
                temp.Token = m_currentToken;
                temp.Data.SetValue(m_scanner.GetTokenString());
                Match(m_currentToken);
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettTrue || m_currentToken == ExprTokenType.ettFalse)  //　factor→number
            {
                ExprNode temp = new ExprNode();
                temp.NodeType = ExprType.etConst;
                temp.Token = m_currentToken;
                temp.Data.SetValue(m_scanner.GetTokenString());
                Match(m_currentToken);
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettID )  //　 factor→identifier
            {
                ExprIDNode temp = new ExprIDNode();
                temp.NodeType = ExprType.etID;
                temp.Token = m_currentToken;
                temp.SetNodeCode( m_scanner.GetTokenString());
                Match(m_currentToken);
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettFunction )  // function
            {
                ExprFunctionNode temp = new ExprFunctionNode ();
                temp.NodeType = ExprType.etFunction ;
                temp.Token = m_currentToken;
                temp.SetNodeCode(m_scanner.GetTokenString());
                Match(m_currentToken);
                if (m_currentToken == ExprTokenType.ettLParen)
                {
                    Match(ExprTokenType.ettLParen);
                    if (m_currentToken == ExprTokenType.ettRParen)
                        Match(ExprTokenType.ettRParen);
                    else
                    {
                        ExprNode paramNode = Expr(); // get first param
                        temp.AppendParams(paramNode);
                        // get second and more param
                        while (m_currentToken == ExprTokenType.ettComma)
                        {
                            Match(ExprTokenType.ettComma);
                            paramNode = Expr();
                            temp.AppendParams(paramNode);
                        }
                        // find ettRParen for match ettLParen
                        Match(ExprTokenType.ettRParen);
                    }    
                }
              
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettExprPaser )
            {
                ExprIDNode temp = new ExprIDNode();
                temp.NodeType = ExprType.etExpr ;
                temp.Token = m_currentToken;
                temp.SetNodeCode(m_scanner.GetTokenString());
                Match(m_currentToken);
    
                bottom = temp;
            }
            else if (m_currentToken == ExprTokenType.ettLParen)  //　factor→(sim_expr)
            {
                Match(ExprTokenType.ettLParen );

                bottom = Expr();

                Match(ExprTokenType.ettRParen);

            }
            else if (m_currentToken == ExprTokenType.ettRParen)  //(（））
            {
                // For "()" nothing is built, so this factor returns null, or a unary node whose
                // LeftChild is null.
                ParseError(EnErrorType.ET_NULL_EXPR_IN_PARENS );
                Match(m_currentToken );
            }
            else
            {
                // Any other token, such as an operator where an operand is expected, is recorded
                // and skipped, and the factor also returns null.
                ParseError(EnErrorType.ET_LAST_BINARY );
                Match(m_currentToken ); //if if
            }

            // A unary operator becomes the parent of its operand, which is placed in LeftChild.
            if (header != null) header.LeftChild = bottom; else header = bottom;

            return header;
        }

        void EvaluateNode(ExprNode node)
        {
        }

        bool FindToken(ExprNode node, string tokenName)
        {
            return true;
        }

        /// <summary>
        /// Only the most recent error survives; each later call overwrites the position and type.
        /// </summary>
        void ParseError(EnErrorType errorType)
        {
            m_isValid = false;
            m_errorPos = m_scanner.GetCurrentTokenPosition();
            m_errorType  = errorType;
        }
        #region


        /// <summary>
        /// Every degree sign is removed wherever it appears. Then "mm" or "'" is dropped, along
        /// with any spaces before it, when it follows a run of digits and dots that starts at a
        /// word boundary. For example, "30°+5 mm" becomes "30+5", while "x5mm" is left alone
        /// because no boundary precedes its 5.
        /// </summary>
        string DelUnitCharacter(string sExpr)
        {
            string returnStr = sExpr;
            returnStr = returnStr.Replace("°", "");
            // "mm" and "'" are unit marks only right after a number; in names and strings they stay.
            returnStr = Regex.Replace(returnStr, @"(?<=\b[0-9.]+)\s*(mm|')", "");
            return returnStr;
        }

        // The recursive function to search if if have nesting expression
        void SearchNestIf(ExprNode rootNode,ref int iCount)
        {
            if (rootNode == null) return;
            if (ExprType.etFunction == rootNode.NodeType)
            {
                ExprFunctionNode funcNode = rootNode as ExprFunctionNode;
                if (funcNode != null)
                {
                    int iDeepest = 0;
                    int iParmaCounter = funcNode.GetParams().ParamCount();
                    for (int i = 0; i < iParmaCounter; i++)
                    {
                        int iParamDepth = 0;
                        SearchNestIf(funcNode.GetParams().GetParamNode(i), ref iParamDepth);
                        iDeepest = Math.Max(iDeepest, iParamDepth);
                    }
                    if (string.Compare(funcNode.Data.GetValue(), "if", true) == 0)
                    {
                        iDeepest = iDeepest + 1;
                    }
                    iCount = Math.Max(iCount, iDeepest);
                }
            }
        }

        // The recursive function to collect the parameter names of the expression
        void SearchParameters(ExprNode rootNode,  List<string> lsParameters)
        {
            if (rootNode == null) return;
            if (ExprType.etID == rootNode.NodeType)
            {
                string svalue = rootNode.Data.GetValue();
                if (!string.IsNullOrEmpty(svalue))
                {
                    lsParameters.Add(svalue);
                }
                
              
            }

            // recursive left child
            if (rootNode.LeftChild != null)
            {
                SearchParameters(rootNode.LeftChild, lsParameters);
            }
            // recursive right child
            if (rootNode.RightChild != null)
            {
                SearchParameters(rootNode.RightChild, lsParameters);
            }
        }
        #endregion



        #region
        /// <summary>
        /// Written only by ParseError; holds the scanner position and the type of the latest error.
        /// </summary>
        private int m_errorPos;
        private EnErrorType m_errorType ;
        #endregion
        private ExprEngine m_engine = null;
        private ExprNode m_rootNode = null;
        private string m_strExpression = string.Empty;
        private ExprTokenScanner  m_scanner = null;
        /// <summary>
        /// Starts at ettError, the same value a finished parse is expected to leave.
        /// </summary>
        private ExprTokenType m_currentToken = ExprTokenType.ettError;
        private bool m_isValid = false;
        /// <summary>
        /// Stays true until a non-empty expression is set.
        /// </summary>
        private bool m_isNull = true;
    }
}
