namespace InterOpVALMEVIO.ExpressionParser
{
    /// <summary>
    /// Kinds of expression tree node produced by the parser.
    /// </summary>
    public enum ExprType
    {
        etUnaryOperate,		//一元运算式
        etBinaryOperate,	//二元运算式
        etConst,			//常量
        etID,				//标识符
        etExpr,				//处理运算符优先级后的二叉树
        etFunction			//函数调用
    };
}
