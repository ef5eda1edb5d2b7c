/*
 * States of a scanner reading identifiers, integers, floats or strings until done.
 */
namespace InterOpVALMEVIO.ExpressionParser
{
    public enum StateType
    {
        START,
        INID,
        ININTEGER,
        INFLOAT,
        INSTRING,
        DONE
    };
}
