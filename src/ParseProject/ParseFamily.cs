/*
 * Exports editable families used by a list of family instances. Each distinct family is renamed in
 * the project if Utility.CheckFamilyName alters its name, then opened as a family document. It is
 * filtered by a category whitelist and by whether it has any types, then converted by
 * InterOpToVALMEVIOFamily into an XML file inside its own GUID-named folder. Parse first builds a
 * fresh temporary directory tree through CreateFamilyXmlDir and hands its path back through the
 * ref parameter. It then runs the export against the document's InterOpToVALMEVIO root node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;
using System.IO;

namespace InterOpVALMEVIO.ParseProject
{
    public class ParseFamily
    {
        private XmlDocument m_xmlDoc = null;
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public int fileNamePostfix = 0;

        public ParseFamily(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 应当将列表中的重复项移除，进入编辑族文档有点耗时。
        /// </summary>
        /// <param name="listFamilyInstance"> 族实例列表项 </param>
        /// <param name="sTempDir"> 临时目录 </param>
        /// <returns> 解析成功，返回 true; 否则 false </returns>
        public bool Parse(IList<Element> listFamilyInstance, ref string sTempDir)
        {           
            try
            {
                // Whatever the caller passed in sTempDir is replaced by the newly created GUID
                // directory, so the caller learns where the family XML folders were written.
                string sFamilyXmlPath = CreateFamilyXmlDir(ref sTempDir);

                XmlNode rootNode = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");
                ExportingParametricFamily(listFamilyInstance, rootNode, sFamilyXmlPath);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;
        }

        /// <summary>
        /// 导出包含参数化构件的族.
        /// </summary>
        /// <param name="listFamilyInstance"></param>
        /// <param name="rootNode"></param>
        /// <param name="sFamilyXmlPath"></param>
        private void ExportingParametricFamily(IList<Element> listFamilyInstance, XmlNode rootNode, string sFamilyXmlPath)
        {
            // Instances without a symbol or family are skipped, and the set keeps one id per
            // family so the loop below opens each family only once.
            HashSet<ElementId> setFamilyIds = new HashSet<ElementId>();
            foreach (Element ele in listFamilyInstance)
	        {
                FamilyInstance fi = ele as FamilyInstance;
                if (fi == null || fi.Symbol == null ||
                    fi.Symbol.Family == null)
                    continue;

                Family fm = fi.Symbol.Family;
                if (!setFamilyIds.Contains(fm.Id))
                    setFamilyIds.Add(fm.Id);
	        }

            foreach (ElementId id in setFamilyIds)
            {
                Family fmy = m_rvtDoc.GetElement(id) as Family;
                // 族名称可能有问题, 进行修改
                string sFamilyName = Utility.CheckFamilyName("", fmy.Name);
                // The comparison ignores case, so a name that CheckFamilyName changes only in
                // letter case is left as it is and no transaction is opened.
                if (String.Compare(sFamilyName, fmy.Name, true) != 0)
                {
                    using (Transaction tx = new Transaction(m_rvtDoc, "Modify family name"))
                    {
                        tx.Start();

                        fmy.Name = sFamilyName;

                        tx.Commit();
                    }
                }
                // Only editable families are opened; a rename made above has already been
                // committed even when the family is skipped here.
                if (!fmy.IsEditable) continue;

                Document fDoc = m_rvtDoc.EditFamily(fmy);

                BuiltInCategory bic = (BuiltInCategory)fDoc.OwnerFamily.FamilyCategory.Id.IntegerValue;
                string sCategory = bic.ToString();
                // The family category id is cast to BuiltInCategory and its enum name is matched
                // against the whitelist strings; each early exit closes the family document
                // without saving.
                if (!FamilyInterOpToVALMEVIO.GetWhitelist().Contains(sCategory))
                {
                    fDoc.Close(false);
                    continue;
                }

                FamilyManager famManger = fDoc.FamilyManager;
                if (famManger.Types.IsEmpty)
                {
                    fDoc.Close(false);
                    continue;
                }

                // The "B" format gives a braced GUID, so each family gets its own folder and two
                // families with the same name cannot overwrite one another's XML.
                string sFamilyPath = Path.Combine(sFamilyXmlPath, Guid.NewGuid().ToString("B"));
                if (!System.IO.Directory.Exists(sFamilyPath))
                {
                    System.IO.Directory.CreateDirectory(sFamilyPath);
                }
                string sFamilyFileName = Path.Combine(sFamilyPath, fmy.Name + ".xml");

                InterOpToVALMEVIOFamily pfamily = new InterOpToVALMEVIOFamily();

                // 族的核心信息存放于 Source 族元素, 先创建临时解析目录
                pfamily.CreateSrcXmlTempDir();

                pfamily.SetIsFromFamily(false);
                pfamily.SetIsHoldDimension(true);
                pfamily.ConvertToVALMEVIO(fDoc, sFamilyFileName, "");

                // Closing without saving discards the family document once its XML has been
                // written.
                fDoc.Close(false);
            }
        }


        /// <summary>
        /// Builds LocalAppData\AppValmevio\{guid}\Family, creating each level if absent, and returns
        /// the Family path.
        /// </summary>
        public string CreateFamilyXmlDir(ref string sTempDir)
        {
            // 创建保存 Folder XML 的路径
            sTempDir = Path.Combine(Environment.GetEnvironmentVariable("LocalAppData"), "AppValmevio");
            sTempDir = Path.Combine(sTempDir, Guid.NewGuid().ToString("B"));
            if (!System.IO.Directory.Exists(sTempDir))
            {
                System.IO.Directory.CreateDirectory(sTempDir);
            }

            string sFamilyDir = Path.Combine(sTempDir, "Family");
            if (!System.IO.Directory.Exists(sFamilyDir))
            {
                System.IO.Directory.CreateDirectory(sFamilyDir);
            }

            return sFamilyDir;
        }
    }
}
