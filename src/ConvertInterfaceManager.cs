/*
 * Keeps one process-wide registry of conversion handlers, each identified by the Guid its GetGuid
 * returns. Register refuses a Guid that is already present, lookups scan the list in order, and
 * SortPriority reorders it by GetPriority. Until SortPriority is called, the list keeps insertion
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 系统转换类管理工具
    /// </summary>
    public class ConvertInterfaceManager
    {
        private List<IConvertInterface> m_lsConvertInterface = new List<IConvertInterface>(); //保存所有构件转换类的实例对象

        private static  ConvertInterfaceManager m_convertInterfaceManager = null;
        /// <summary>
        /// 静态方法，获得当前程序中转换类管理的唯一实例
        /// </summary>
        /// <returns></returns>
        public static ConvertInterfaceManager GetInstance()
        {
            if (m_convertInterfaceManager == null)
            {
                m_convertInterfaceManager = new ConvertInterfaceManager();
            }
            return m_convertInterfaceManager;
        }

        /// <summary>
        /// 注册各构件的转换类：官方转换类 与 新增加的转换类  都保存进List
        /// </summary>
        /// <param name="convertInterface"></param>
        /// <returns> true：表示注册成功；false：表示已注册（uuid出现重复） </returns>
        public bool Register(IConvertInterface convertInterface)// lsConvertInterface 是存放所有转换接口对象的列表
        {
            // A duplicate shows a message box and leaves the list unchanged. Detection is a linear
            // scan, so registering n handlers takes O(n²) comparisons overall.
            if (GetConvertInterface(convertInterface.GetGuid()) != null)// 已注册，通过uuid判断
            {
                MessageBox.Show(VALMEVIO_TR("此接口已经存在!"));
                return false;
            }

            m_lsConvertInterface.Add(convertInterface);// 增加新构件的转换类 至List
            return true;
        }

        /// <summary>
        /// 通过（传入guid）在list中查找对应的转换类
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public IConvertInterface GetConvertInterface(Guid guid)// 传入构件的guid
        {
            // Returns the first match in list order; Guid.Equals compares by value.
            int nCount= m_lsConvertInterface.Count();
            for(int i = 0; i < nCount; i++)
            {
                if (m_lsConvertInterface[i].GetGuid().Equals(guid)) // 两个比较
                    return m_lsConvertInterface[i];
            }
            return null;
        }

        /// <summary>
        /// 返回转换类列表中指定索引的接口对象
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IConvertInterface GetConvertInterface(int index)
        {
            // An out-of-range index, e.g. 3 in a list of 3, shows a message and returns null
            // instead of throwing.
            if (index >= m_lsConvertInterface.Count() ||
                 index < 0)
            {
                MessageBox.Show(VALMEVIO_TR("超出索引范围!"));
                return null;
            }
            return m_lsConvertInterface[index];
        }

        public int GetCount()
        {
            return m_lsConvertInterface.Count();
        }

        /// <summary>
        /// 对接口列表按优先级进行排序，并在构件转换时先回调优先级较高的转换接口类
        /// 向转换类列表中增加转换类时，需要进行调用此函数
        /// </summary>
        public void SortPriority()
        {
            // Ascending order puts the smallest GetPriority value at index 0; List.Sort is not
            // stable, so handlers with equal priority may change their relative order.
            m_lsConvertInterface.Sort((x, y) => x.GetPriority().CompareTo(y.GetPriority()));
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    };
}
