/*
 * Like ExcepDllForm, a TipsForm whose sole addition is its fixed message.
 */
namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 找不到族样板文件时的提示
    /// </summary>
    public class TemplateFileCheckForm : TipsForm
    {
        public TemplateFileCheckForm() : base("找不到族样板文件，请检查安装目录下的族样板文件是否完整。")
        {
        }
    }
}
