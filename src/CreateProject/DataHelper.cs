/*
 * Holds the shared state of one conversion in a single, lazily created instance. This covers maps
 * from source ids to Revit ids for levels, walls and other hosts, and lists of converted,
 * geometry-only, failed and unsupported source ids. It also keeps family naming tables, statistics
 * and directories to delete later. AddConvertFailedObject and the two AddConvertSucceeded methods
 * move a source id between the success lists and the failure list, so the last of these calls
 * decides where it ends up. Init clears everything but the directory list, and OutputIdMapToFile
 * writes the unsupported ids and the id map to a text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using System.IO;
using Autodesk.Revit;
using System.Windows.Media.Media3D;
using RevitAPIUI = Autodesk.Revit.UI;
using InterOpVALMEVIO.Dlg;
using System.Collections;

namespace InterOpVALMEVIO.CreateProject
{
    /// <summary>
    /// 该类主要存储了相关的关联信息
    /// </summary>
    public class DataHelper
    {
        #region

        /// <summary>
        /// The instance is created on the first GetInstance call and is never replaced, so its data
        /// lasts across runs until Init clears it.
        /// </summary>
        private static DataHelper m_dataHelper = null;
        StatisticsUtility m_statisticsUtil = new StatisticsUtility();

        Dictionary<long, ElementId> m_dictLevelId = new Dictionary<long, ElementId>();
        Dictionary<long, ElementId> m_dictWallId = new Dictionary<long, ElementId>();
        Dictionary<long, ElementId> m_dictRaftFoundation = new Dictionary<long, ElementId>();
        Dictionary<long, ElementId> m_dictCushion = new Dictionary<long, ElementId>();
        Dictionary<long, ElementId> m_dictRoof = new Dictionary<long, ElementId>();
        List<Tuple<string, string>> m_lsInsIdAndFName = new List<Tuple<string, string>>();
        Dictionary<string, Dictionary<string, string>> m_dictFamilyTypeName = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Each pair is a Revit element id and a source id. m_lsConvertGeoId holds the pairs for
        /// elements converted as imported geometry.
        /// </summary>
        List<Tuple<ElementId, long>> m_lsConvertId = new List<Tuple<ElementId, long>>();
        List<Tuple<ElementId, long>> m_lsConvertGeoId = new List<Tuple<ElementId, long>>();
        List<long> m_lsConvertFailId = new List<long>();
        List<long> m_lsUnsupportedExportId = new List<long>();
        Dictionary<string, string> m_dictFamilyNameOriginalAndNew = new Dictionary<string, string>();

        /// <summary>
        /// Full paths of directories to delete later; Init does not clear this list.
        /// </summary>
        ArrayList m_directoryList = new ArrayList();

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public DataHelper()
        {
        }

        public ArrayList GetReportList()
        {
            if (m_statisticsUtil != null)
            {
                return m_statisticsUtil.GetAbnormalReportList();
            }

            return null;
        }

        public bool OutputIdMapToFile(string sFilePath)
        {
            StreamWriter StreamW = null;
            // An existing file is truncated before the new content is written.
            if (!File.Exists(sFilePath))
            {
                StreamW = File.CreateText(sFilePath);
            }
            else
            {
                FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.Write);
                StreamW = new StreamWriter(fs);
            }
            
            // The unsupported section is written only when there are unsupported ids, one source
            // id per line.
            if (0 < m_lsUnsupportedExportId.Count)
            {
                StreamW.WriteLine("-----------------UnsupportedId-----------------");
                StreamW.WriteLine("BmkId\tRvtId");

                foreach (long nId in m_lsUnsupportedExportId)
                {
                    StreamW.WriteLine(string.Format("{0}", nId.ToString()));
                }

                StreamW.WriteLine("-----------------UnsupportedId-----------------");
            }

            StreamW.WriteLine("-----------------BmkId--RvtId--Map-----------------");
            StreamW.WriteLine("BmkId\tRvtId");

            // Each line is the source id, a tab, then the Revit element id, in the order they were
            // recorded.
            foreach (Tuple<ElementId, long> item in m_lsConvertId)
            {
                StreamW.WriteLine(string.Format("{0}\t{1}", item.Item2, item.Item1.ToString()));
            }

            StreamW.Flush();
            StreamW.Close();

            return true;
        }

        /// <summary>
        /// 对象的单件实例
        /// </summary>
        static public DataHelper GetInstance()
        {
            // The instance is created on the first call and returned to every later caller.
            if (m_dataHelper == null)
            {
                m_dataHelper = new DataHelper();
            }
            return m_dataHelper;
        }

        public ArrayList DirectoryList
        {
            get { return m_directoryList; }
        }

        //添加
        public static bool AddNeedDelDirPath(string sDir)
        {
            DataHelper data = DataHelper.GetInstance();
            DirectoryInfo directory = new DirectoryInfo(sDir);
            // A directory that does not exist is not recorded but still reports true. false means
            // its full path is already listed.
            if (!directory.Exists)
            {
                return true;
            }

            string fullName = directory.FullName;

            //判断是否已经存在
            foreach (string sExistDirectory in data.DirectoryList)
            {
                // Paths are compared by exact, case-sensitive string equality on full names.
                if (sExistDirectory == fullName)
                {
                    return false;
                }
            }

            data.DirectoryList.Add(fullName);
            return true;
        }



        //移除
        public static bool RemoveNeedDelDirPath()
        {
            DataHelper data = DataHelper.GetInstance();
            foreach (string sExistDirectory in data.DirectoryList)
            {
                DirectoryInfo folder = new DirectoryInfo(sExistDirectory);
                if (folder.Exists)
                {
                    try
                    {
                        // Each folder is deleted recursively. An error is shown and the next
                        // folder is still tried, and the list itself is left unchanged.
                        folder.Delete(true);
                    }
                    catch (Exception e_info)
                    {
                        Utility.ShowError(e_info);
                    }
                }
            }

            return true;
        }

        //添加一个失败的记录
        public static void AddConvertFailedObject(long nId)
        {
            DataHelper data = DataHelper.GetInstance();
            // A failure also removes the id from both success lists, so a later failure overrides
            // an earlier success.
            if (!data.m_lsConvertFailId.Contains(nId))
            {
                data.m_lsConvertFailId.Add(nId);
            }
            if (data.m_lsConvertId.Exists(t => t.Item2 == nId))
            {
                data.m_lsConvertId.RemoveAll(t => t.Item2 == nId);
            }
            if (data.m_lsConvertGeoId.Exists(t => t.Item2 == nId))
            {
                data.m_lsConvertGeoId.RemoveAll(t => t.Item2 == nId);
            }
        }

        public static void AddConvertSucceededObject(ElementId id, long nId)
        {
            if (ElementId.InvalidElementId == id) return;
            DataHelper data = DataHelper.GetInstance();
            // Enumerating a copy lets matching entries be removed from the real list; each earlier
            // entry for the id is logged as a repeat.
            foreach (var item in data.m_lsConvertId.ToList())
            {
                if (item.Item2 == nId)
                {
                    data.m_lsConvertId.Remove(item);
                    
                    Utility.WriteToLog(String.Format("Convert id '{0}' repeatedly!!!", nId));
                }
            }
            data.ConvertId.Add(Tuple.Create(id, nId));
            // The id leaves the failure list, but any geometry-only entry for it stays.
            data.ConvertFailId.Remove(nId);
        }

        public static void AddConvertSucceededGeoObject(ElementId id, long nId)
        {
            if (ElementId.InvalidElementId == id) return;
            DataHelper data = DataHelper.GetInstance();
            //如果已经存在记录，先删除
            if (data.m_lsConvertId.Exists(t => t.Item2 == nId))
            {
                data.m_lsConvertId.RemoveAll(t => t.Item2 == nId);
                
                Utility.WriteToLog(String.Format("Convert id '{0}' repeatedly!!!", nId));
            }
            data.ConvertId.Add(Tuple.Create(id, nId));

            if (data.m_lsConvertGeoId.Exists(t => t.Item2 == nId))
            {
                data.m_lsConvertGeoId.RemoveAll(t => t.Item2 == nId);
                
                Utility.WriteToLog(String.Format("Convert id '{0}' repeatedly!!!", nId));
            }
            data.m_lsConvertGeoId.Add(Tuple.Create(id, nId));
            data.ConvertFailId.Remove(nId);
        }

        public static void ProcessFailedCommittedObject(ICollection<ElementId> ids)
        {

            DataHelper data = DataHelper.GetInstance();
            foreach (ElementId id in ids)
            {
                if (ElementId.InvalidElementId == id) continue;
                // A copy is enumerated because AddConvertFailedObject removes entries from
                // m_lsConvertId. Every source id mapped to one of the given elements is marked
                // failed.
                foreach (var item in data.m_lsConvertId.ToList())
                {
                    if (item.Item1 == id)
                    {
                        AddConvertFailedObject(item.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the maps, lists and statistics before a conversion, keeping only the directory
        /// list.
        /// </summary>
        public void Init()
        {
            m_dictLevelId.Clear();
            m_dictWallId.Clear();
            m_dictRaftFoundation.Clear();
            m_dictCushion.Clear();
            m_dictRoof.Clear();
            m_lsInsIdAndFName.Clear();
            m_dictFamilyTypeName.Clear();
            m_dictFamilyNameOriginalAndNew.Clear();
            m_lsConvertId.Clear();
            m_lsConvertGeoId.Clear();
            m_lsConvertFailId.Clear();
            m_lsUnsupportedExportId.Clear();

            m_statisticsUtil.ClearStatistics();
        }

        /// <summary>
        /// Each setter replaces the whole collection, and code holding the old instance keeps using
        /// the old one.
        /// </summary>
        public Dictionary<long, ElementId> LevelId
        {
            get { return m_dictLevelId; }
            set { m_dictLevelId = value; }
        }

        public Dictionary<long, ElementId> WallId
        {
            get { return m_dictWallId; }
            set { m_dictWallId = value; }
        }

        public Dictionary<long, ElementId> RaftFoundationId
        {
            get { return m_dictRaftFoundation; }
            set { m_dictRaftFoundation = value; }
        }

        public Dictionary<long, ElementId> CushionId
        {
            get { return m_dictCushion; }
            set { m_dictCushion = value; }
        }

        public Dictionary<long, ElementId> RoofId
        {
            get { return m_dictRoof; }
            set { m_dictRoof = value; }
        }

        public List<Tuple<string, string>> InsIdAndFName
        {
            get { return m_lsInsIdAndFName; }
            set { m_lsInsIdAndFName = value; }
        }
        public List<Tuple<ElementId, long>> ConvertId
        {
            get { return m_lsConvertId; }
            set { m_lsConvertId = value; }
        }

        public bool AddGeoExchangeElement(ElementId rvtId, ref ReportStatisticsInfomation info)
        {
            // The statistics item is always added. The geometry pair is added only if the source
            // id is not yet in ConvertId; otherwise false is returned.
            m_statisticsUtil.AddAbnormalExchangeItem(info);

            foreach (Tuple<ElementId, long> item in ConvertId)
            {
                if (item.Item2 == info.m_nId)
                {
                    return false;
                }
            }

            ConvertGeoId.Add(Tuple.Create(rvtId, info.m_nId));

            return true;
        }

        public List<Tuple<ElementId, long>> ConvertGeoId
        {
            get { return m_lsConvertGeoId; }
            set { m_lsConvertGeoId = value; }
        }

        public bool AddConvertFailedElement(ref ReportStatisticsInfomation info)
        {
            // Unlike AddConvertFailedObject, this leaves the success lists untouched.
            m_statisticsUtil.AddAbnormalExchangeItem(info);

            if (!ConvertFailId.Contains(info.m_nId))
            {
                ConvertFailId.Add(info.m_nId);
            }

            return true;
        }

        public bool AddUnsupportedExportElementItem(ref ReportStatisticsInfomation info)
        {
            m_statisticsUtil.AddAbnormalExchangeItem(info);

            // Each id is listed once, and these ids make up the unsupported section of
            // OutputIdMapToFile.
            if (!UnsupportedExportId.Contains(info.m_nId))
            {
                UnsupportedExportId.Add(info.m_nId);
            }

            return true;
        }

        public List<long> UnsupportedExportId
        {
            get { return m_lsUnsupportedExportId; }
            set { m_lsUnsupportedExportId = value; }
        }

        public List<long> ConvertFailId
        {
            get { return m_lsConvertFailId; }
            set { m_lsConvertFailId = value; }
        }

        public Dictionary<string, Dictionary<string, string>> FamilyTypeName
        {
            get { return m_dictFamilyTypeName; }
            set { m_dictFamilyTypeName = value; }
        }

        public Dictionary<string, string> FamilyNameOriginalAndNew
        {
            get { return m_dictFamilyNameOriginalAndNew; }
            set { m_dictFamilyNameOriginalAndNew = value; }
        }
    }
}
