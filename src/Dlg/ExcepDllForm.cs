/*
 * Supplies only fixed message text; TipsForm provides layout and button.
 */
namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 找不到转换库时的提示
    /// </summary>
    public class ExcepDllForm : TipsForm
    {
        public ExcepDllForm() : base("找不到转换所需的动态库，请检查安装目录下的转换组件是否完整。")
        {
        }
    }
}
