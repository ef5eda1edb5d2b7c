/*
 * Tests the formula parser that ExprHelper builds. It covers validity, nested-if detection, the
 * parameter names found, and the text that ExprUnparser writes back from the parsed tree.
 */
using InterOpVALMEVIO.ExpressionParser;
using Xunit;

namespace InterOpVALMEVIO.Tests
{
    public class ExprParserTests
    {
        /// <summary>
        /// Each call gets a fresh engine and parser, so no state carries over from one formula to
        /// the next.
        /// </summary>
        static ExprParser Parse(string sFormula)
        {
            ExprParser parser = ExprHelper.CreateParser(ExprHelper.CreateEngine());
            parser.SetExpression(sFormula);
            return parser;
        }

        [Fact]
        public void ExportUnparsesParsedFormula()
        {
            ExprParser parser = Parse("if(Length>=1000,(Length-100)*2,Length/2)");
            Assert.True(parser.GetIsValid());
            Assert.False(parser.ExistNestIf());
            Assert.Equal("if(Length >= 1000, (Length - 100) * 2, Length / 2)", new ExprUnparser(parser.GetRootNode()).Unparser());
            // Unit marks go only after numbers.
            Assert.Equal("Hammer Width * 2 + 500", new ExprUnparser(Parse("Hammer Width * 2 + 500mm").GetRootNode()).Unparser());
        }

        [Fact]
        public void ImportFindsNamedParameters()
        {
            // Parameter names may hold spaces and non-Latin letters, and they are expected back in
            // order of appearance.
            Assert.Equal(new[] { "门 宽度", "Frame Width" }, Parse("门 宽度 * 2 + Frame Width").GetAllParameters());
        }

        /// <summary>
        /// An extra closing bracket makes the formula invalid. An if inside an if counts as nested,
        /// but two ifs side by side under and do not.
        /// </summary>
        [Theory]
        [InlineData("(a + b))", false, false)]
        [InlineData("if(a > 1, if(b > 1, 1, 2), 3)", true, true)]
        [InlineData("and(if(a > 1, 1, 0), if(b > 1, 1, 0))", true, false)]
        public void ErrorPaths(string sFormula, bool bValid, bool bNestIf)
        {
            ExprParser parser = Parse(sFormula);
            Assert.Equal(bValid, parser.GetIsValid());
            Assert.Equal(bNestIf, parser.ExistNestIf());
        }
    }
}
