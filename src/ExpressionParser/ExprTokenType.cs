/*
 * Kinds of token an expression scanner yields: end, error, identifiers, literals and functions,
 * then operators, boolean words, comma and parentheses.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    public enum ExprTokenType
    {
        ettEndInput = 0,
        ettError,
        ettID,
        ettInteger,
        ettFloat,
        ettString,
        ettFunction,
        ettExprPaser,
        /// <summary>
        /// Pinning ettPlus to 8 matches the implicit numbering, as the eight kinds above run from 0
        /// to 7.
        /// </summary>
        ettPlus = 8,//'+'
        ettMinus,//'-'
        ettTimes,//'*'
        ettOver,//'/'
        ettPow,//'^'
        ettEQ,//'=='
        ettLT,//'<'
        ettLE,//'<='
        ettGT,//'>'
        ettGE,//'>='
        ettNotEQ,//'！='
        ettAnd,//'&'
        ettOr,//'|'
        ettNot,
        ettTrue,
        ettFalse,
        ettComma,//','
        ettLParen,//'('
        ettRParen//')'
    };
}
