/*
 * Offers one shared instance whose ProcessFailures deletes every warning-severity message; errors
 * and other severities stay untouched.
 */
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 导入时删除事务中的警告，让事务继续提交
    /// </summary>
    public class FailuresProcessing
    {
        private static FailuresProcessing m_instance = new FailuresProcessing();

        public static FailuresProcessing GetInstance()
        {
            return m_instance;
        }

        public FailureProcessingResult ProcessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor msg in failuresAccessor.GetFailureMessages())
            {
                if (msg.GetSeverity() == FailureSeverity.Warning)
                    failuresAccessor.DeleteWarning(msg);
            }
            // Continue is returned even when non-warning failures remain.
            return FailureProcessingResult.Continue;
        }
    }
}
