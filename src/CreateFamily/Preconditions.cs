/*
 * A true condition returns at once; a false one throws a plain Exception, never a more specific
 * type.
 */
using System;

namespace InterOpVALMEVIO.CreateFamily
{
    public static class Preconditions
    {
        //条件不成立时抛出异常，由调用者的catch记录
        public static void Assert(bool bCondition, string sMessage)
        {
            if (!bCondition)
                throw new Exception(sMessage);
        }
    }
}
