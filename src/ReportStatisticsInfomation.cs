/*
 * Holds one report entry for an element: its id, category, type name, storey and reason. The
 * constructor takes its strings through ref parameters but only reads them, and the finalizer
 * clears the string properties.
 */
namespace InterOpVALMEVIO
{
    public class ReportStatisticsInfomation
    {
        /// <summary>
        /// The ref parameters are only read; their current string values are stored in the
        /// properties.
        /// </summary>
        public ReportStatisticsInfomation(long id, ref string sCate, ref string sType, ref string sStorey, ref string sRea)
        {
            m_nId = id;
            m_sCategoryName = sCate;
            m_sTypeName = sType;
            m_sStoreyName = sStorey;
            m_sReason = sRea;
        }

        ~ReportStatisticsInfomation()
        {
            m_sCategoryName = null;
            m_sTypeName = null;
            m_sStoreyName = null;
            m_sReason = null;
        }

        //构件类型
        public string m_sCategoryName
        {
            get;
            set;
        }

        //类型名称
        public string m_sTypeName
        {
            get;
            set;
        }

        //楼层
        public string m_sStoreyName
        {
            get;
            set;
        }

        //原因
        public string m_sReason
        {
            get;
            set;
        }

        //Id
        public long m_nId
        {
            get;
            set;
        }
    }
}
