/*
 * Two values; their declaration order gives them the underlying integers 0 and 1.
 */
namespace InterOpVALMEVIO.CreateFamily
{
    //族导入的形体转换方式，与DataHelper.ConvertMethod比较
    public enum VALMEVIOFormOperationResult
    {
        FormOperationMerge,
        FormOperationFoundationPile
    }
}
