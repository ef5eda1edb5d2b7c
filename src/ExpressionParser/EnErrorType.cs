namespace InterOpVALMEVIO.ExpressionParser
{
    /// <summary>
    /// Values after the first two are numbered implicitly, so inserting a member shifts the rest.
    /// </summary>
    public enum EnErrorType
    {
        ET_UNDEFINE = 0,//未定义
        ET_LPAREN_AFTER_PARAM = 1,//函数参数后应该是右小括号
        ET_REDUNDANT_RPAREN,//多余的小括号
        ET_LAST_BINARY,//程序降低语法规则，如最后句末尾不能有二元运算符加号
        ET_NULL_EXPR_IN_PARENS,//括号中的表达式为空
        ET_DIVISOR_IS_ZERO,//除数为零
        ET_UNIT_INVALID,//单位数不合法
    };
}
