/*
 * Writes a conversion report as tab-separated text: a fixed header row, then one row per
 * ReportStatisticsInfomation with category, type, storey, reason and id.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 保存转换期间的统计信息（无法转换的构件类别、类型、所在楼层、原因及ID）
    /// </summary>
    public class CsvFileUtility
    {
        public CsvFileUtility()
        {
        }
        ~CsvFileUtility()
        {
        }
        public static bool Save(ref ArrayList infoList, string sFileName)
        {
            // Open the file for writing
            try
            {
                // FileMode.Create replaces any existing file of that name.
                FileStream file = new FileStream(sFileName, FileMode.Create, FileAccess.Write);
                if (file == null)
                {
                    return false;
                }
                // UnicodeEncoding writes UTF-16 little-endian with a byte order mark.
                StreamWriter stream = new StreamWriter(file, new UnicodeEncoding());

                if (stream == null)
                {
                    return false;
                }

                stream.Write("构件类别\t构件类型\t所属楼层\t原因\tID");
                stream.WriteLine("");
                // Each item is cast to ReportStatisticsInfomation; an item of any other type
                // throws and lands in the catch.
                foreach (ReportStatisticsInfomation info in infoList)
                {
                    stream.Write(info.m_sCategoryName);
                    stream.Write("\t");
                    stream.Write(info.m_sTypeName);
                    stream.Write("\t");
                    stream.Write(info.m_sStoreyName);
                    stream.Write("\t");
                    stream.Write(info.m_sReason);
                    stream.Write("\t");
                    stream.Write(info.m_nId);
                    stream.WriteLine("");
                }

                stream.Flush();
                stream.Close();

            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and reported as false, and the file may already
                // exist with whatever reached it before the failure.
                Utility.ShowError(ex);
                return false;
            }

            return true;
        }
    }
}
