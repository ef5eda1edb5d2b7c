/*
 * Static shortcuts that create an engine, or a parser bound to a given engine.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprHelper
    {
        public static ExprEngine CreateEngine()
        {
            return new ExprEngine();
        }

        public static ExprParser CreateParser(ExprEngine exprEngine)
        {
            return exprEngine.CreateParser();
        }
    }
}
