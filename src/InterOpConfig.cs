/*
 * Opens ConfigDlg modally and reports Succeeded however the dialog is closed. InterOpApp.OnStartup
 * adds this command's button only when ConvertConfig.ShowConfigDialog returns true.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using InterOpVALMEVIO.Dlg;
using Forms = System.Windows.Forms;

namespace InterOpVALMEVIO
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InterOpConfig : IExternalCommand
    {
        #region Revit Access Points
        #region IExternalCommand Members
        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            ConfigDlg configDlg = new ConfigDlg();
            configDlg.ShowDialog();
            return Result.Succeeded;
        }
        #endregion
        #endregion
    }
}
