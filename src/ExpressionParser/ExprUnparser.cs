/*
 * Walks the tree recursively. Binary nodes print their children with spaces around the operator,
 * unary nodes print the operator directly before the operand, and function nodes print their name
 * and comma-separated arguments. Each operand of an operator passes through Operand, which
 * compares its precedence with the parent's to decide on parentheses.
 */
using System.Collections.Generic;

namespace InterOpVALMEVIO.ExpressionParser
{
    /// <summary>
    /// Writes an expression tree back as formula text, with parentheses only where the parser's
    /// precedence would otherwise read the tree differently. Missing nodes of a failed parse give
    /// empty text.
    /// </summary>
    public class ExprUnparser
    {
        public ExprUnparser(ExprNode root)
        {
            m_root = root;
        }

        public string Unparser()
        {
            return Unparse(m_root);
        }

        string Unparse(ExprNode node)
        {
            if (node == null) return string.Empty;
            switch (node.NodeType)
            {
                case ExprType.etBinaryOperate:
                    // 运算符左结合; 关系运算每层只有一个, 所以同级的左子式也要加括号
                    int iPrec = Precedence(node);
                    // For (a - b) - c the left child has equal precedence 3 and needs none, giving
                    // "a - b - c"; for a - (b - c) the right child does, giving "a - (b - c)".
                    return Operand(node.LeftChild, iPrec, iPrec == 2) + " " + OperatorText(node.Token) + " "
                        + Operand(node.RightChild, iPrec, true);
                case ExprType.etUnaryOperate:
                    // Passing 6 with equal precedence bracketed means anything below an operand is
                    // wrapped, so -(a + b) and -(-a) keep their parentheses.
                    return OperatorText(node.Token) + Operand(node.LeftChild, 6, true);
                case ExprType.etFunction:
                    FunctionParams funcParams = ((ExprFunctionNode)node).GetParams();
                    List<string> lsParams = new List<string>();
                    for (int i = 0; i < funcParams.ParamCount(); i++)
                        lsParams.Add(Unparse(funcParams.GetParamNode(i)));
                    // Arguments are unparsed on their own, not through Operand, so they are never
                    // wrapped in extra parentheses.
                    return node.Data.GetValue() + "(" + string.Join(", ", lsParams) + ")";
                default:
                    return node.Data.GetValue();
            }
        }

        string Operand(ExprNode child, int iParentPrec, bool bEqualNeedsParen)
        {
            int iPrec = Precedence(child);
            string sText = Unparse(child);
            // A null child has precedence 7 and empty text, so a missing operand never gets
            // parentheses.
            if (iPrec < iParentPrec || (iPrec == iParentPrec && bEqualNeedsParen))
                return "(" + sText + ")";
            return sText;
        }

        // 1 and/or, 2 relational, 3 + -, 4 * /, 5 ^, 6 unary, 7 operands and functions
        static int Precedence(ExprNode node)
        {
            if (node == null) return 7;
            if (node.NodeType == ExprType.etUnaryOperate) return 6;
            if (node.NodeType != ExprType.etBinaryOperate) return 7;
            switch (node.Token)
            {
                case ExprTokenType.ettAnd:
                case ExprTokenType.ettOr: return 1;
                case ExprTokenType.ettPlus:
                case ExprTokenType.ettMinus: return 3;
                case ExprTokenType.ettTimes:
                case ExprTokenType.ettOver: return 4;
                case ExprTokenType.ettPow: return 5;
                // Every other binary token, that is the comparisons, falls to level 2.
                default: return 2;
            }
        }

        static string OperatorText(ExprTokenType token)
        {
            // The array is read by offset from ettPlus, so its order must match the enum's from
            // ettPlus onward; a token before ettPlus would give a negative index.
            return s_operatorTexts[token - ExprTokenType.ettPlus];
        }

        private static readonly string[] s_operatorTexts = { "+", "-", "*", "/", "^", "==", "<", "<=", ">", ">=", "!=", "&", "|" };
        private ExprNode m_root = null;
    }
}
