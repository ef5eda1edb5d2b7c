/*
 * A function-call node keeps its argument subtrees, in source order, in a FunctionParams list that
 * the parser fills one argument at a time. Arguments are not linked through LeftChild or
 * RightChild, so only walks that read this list reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprFunctionNode : ExprIDNode
    {
        public void AppendParams(ExprNode param)
        {
            m_params.AppendParams(param);
        }
        public FunctionParams GetParams()
        {
            return m_params;
        }
        private FunctionParams m_params = new FunctionParams();
    }

    public class FunctionParams
    {
        public void AppendParams(ExprNode param)
        {
            m_params.Add(param);
        }
        public int ParamCount()
        {
            return m_params.Count;
        }
        /// <summary>
        /// An index outside 0..Count-1 yields null instead of throwing; this variant returns only
        /// the argument node's Data.
        /// </summary>
        public ExprNodeData GetParam(int iIndex)
        {
            if (iIndex >= 0 && iIndex < m_params.Count)
                return m_params[iIndex].Data;
            return null;
        }

        public ExprNode GetParamNode(int iIndex)
        {
            if (iIndex >= 0 && iIndex < m_params.Count)
                return m_params[iIndex];
            return null;
        }

        private List<ExprNode> m_params = new List<ExprNode>();
    }
}
