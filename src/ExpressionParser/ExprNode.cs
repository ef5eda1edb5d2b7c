namespace InterOpVALMEVIO.ExpressionParser
{
    /// <summary>
    /// A node of the parse tree holds its kind, the token that produced it, a text value and two
    /// children. Binary operators use both children, a unary operator keeps its operand in
    /// LeftChild only, and leaves have both children null. Data starts as a fresh empty value, so
    /// it is never null unless replaced.
    /// </summary>
    public class ExprNode
    {

        public ExprNode()
        {
        }

        public ExprNode LeftChild
        {
            get { return m_LeftChild; }
            set { m_LeftChild = value; }
        }

        public ExprNode RightChild
        {
            get { return m_RightChild; }
            set { m_RightChild = value; }
        }


        public ExprNodeData Data
        {
            get { return m_NodeData; }
            set {m_NodeData = value; }
        }

        public ExprType NodeType
        {
            get { return m_NodeType; }
            set { m_NodeType = value; }
        }
       
        public ExprTokenType Token
        {
            get { return m_Token; }
            set { m_Token = value; }
        }
        private ExprNodeData m_NodeData = new ExprNodeData();
        private ExprNode m_LeftChild = null;
        private ExprNode m_RightChild = null;
        private ExprType m_NodeType;
        private ExprTokenType m_Token;
    }
}
