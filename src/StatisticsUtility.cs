/*
 * Keeps report statistics entries in a list holding at most one entry per m_nId, until
 * ClearStatistics empties it.
 */
using System.Collections;

namespace InterOpVALMEVIO
{
    public class StatisticsUtility 
    {
        private ArrayList m_abnormalExchangeList;
        public void ClearStatistics()
        {
            m_abnormalExchangeList.Clear();
        }
        public StatisticsUtility()
        {
            m_abnormalExchangeList = new ArrayList();
        }
        ~StatisticsUtility()
        {
            m_abnormalExchangeList.Clear();
        }
        /// <summary>
        /// Scans the whole list before adding, so each add costs time linear in its size; a
        /// repeated id returns false and leaves the list unchanged.
        /// </summary>
        public bool AddAbnormalExchangeItem(ReportStatisticsInfomation info)
        {
            foreach (ReportStatisticsInfomation curinfo in m_abnormalExchangeList)
            {
                if (curinfo.m_nId == info.m_nId)
                    return false;
            }
            m_abnormalExchangeList.Add(info);
            return true;
        }
        public ArrayList GetAbnormalReportList()
        {
            return m_abnormalExchangeList;
        }
    }
}
