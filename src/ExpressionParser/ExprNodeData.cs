/*
 * Holds a node's text value, which starts as the empty string rather than null.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprNodeData 
    {
        public void SetValue(string sValue)
        {
            m_sValue = sValue;
        }

        public string GetValue()
        {
            return m_sValue;
        }
        private string m_sValue = string.Empty;
    }
}
