/*
 * A tree node whose name or code is kept as the string value of its inherited Data.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprIDNode : ExprNode
    {

        public void SetNodeCode(string sValue)
        {
            Data.SetValue(sValue);
        }

        public string GetNodeCode()
        {
            return Data.GetValue();
        }
    }
}
