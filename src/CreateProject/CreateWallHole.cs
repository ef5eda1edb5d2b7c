/*
 * Cuts openings into walls already built by CreateWall, one for each StructureWallHole node of the
 * XML, inside one transaction. Create walks the nodes and advances the optional progress form set
 * through setConvertProgressForm. It hands each hole of the right category to CreateOneOpening.
 * That method finds the host with CreateWall.GetWall and builds a rectangular opening from two
 * profile points. Results go to the shared DataHelper and to the log document, the same way walls
 * are handled.
 */
using System;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using System.Xml;
using InterOpVALMEVIO.Dlg;
using System.Windows.Forms;

namespace InterOpVALMEVIO.CreateProject
{
    public class CreateWallHole
    {
        private ProgressForm m_ProgressForm;

        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;

        private Document m_rvtDoc = null;


        // 构造函数
        public CreateWallHole(Autodesk.Revit.ApplicationServices.Application rvtApp,
                        Document rvtDoc,
                        XmlDocument xmlDoc)
        {
            this.m_rvtApp = rvtApp;
            this.m_rvtDoc = rvtDoc;
            this.m_xmlDoc = xmlDoc;
        }

        public void setConvertProgressForm(ProgressForm progressForm)
        {
            this.m_ProgressForm = progressForm;
        }

        // 创建
        public bool Create()
        {
            // A missing document, XML or section returns false.
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;

            // 获得节点
            XmlNode wallHolesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/StructureWallHoles");
            if (null == wallHolesNode)
                return false;

            XmlNodeList listWallHoleNode = wallHolesNode.SelectNodes("StructureWallHole");
            if (0 == listWallHoleNode.Count)
            {
                // Unlike the wall conversion, an empty hole list also returns false.
                return false;
            }

            Transaction trans = null;

            string id = null;
            try
            {
                Utility.IncreaseIndent();

                if (null != m_ProgressForm)
                {
                    // The category total counts all hole nodes, including those skipped by the
                    // category check below.
                    m_ProgressForm.SetUIInfo4Category("转换墙洞", listWallHoleNode.Count);
                }

                trans = new Transaction(m_rvtDoc, "Convert_Create_StructureWallHole");
                trans.Start();

                //传递转换日志的记录内容
                XmlDocument xmlDoc = LogHelper.GetInstance().XmlLogDoc;
                foreach (XmlNode wallHoleNode in listWallHoleNode)
                {
                    if (null != m_ProgressForm)
                    {

                        m_ProgressForm.IncrementCategory();
                        m_ProgressForm.IncrementTotal();
                    }

                    // Nodes of another category are skipped without any success or failure record.
                    if (BuiltInCategories.BICU_STRUCTURE_WALL_HOLE != new Guid(wallHoleNode.Attributes["guid"].Value))
                        continue;

                    id = wallHoleNode.Attributes["id"].Value;

                    ElementId wallHoleId;
                    if (!CreateOneOpening(wallHoleNode, out wallHoleId))
                    {
                        DataHelper.AddConvertFailedObject(long.Parse(id));
                        continue;
                    }
                    //记录转换日志信息
                    XmlOperationUtils.AddXmlNodeRecord(ref xmlDoc, wallHolesNode.Name, wallHoleNode, false);

                    DataHelper.AddConvertSucceededObject(wallHoleId, long.Parse(id));
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop for all remaining holes, and the error is shown with
                // the source id in Source.
                e.Source = id;
                if (null != id)
                    DataHelper.AddConvertFailedObject(long.Parse(id));
                
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                if (null != trans)
                {
                    if (!trans.HasEnded())
                    { 
                        // Commit runs even after a caught exception, so holes cut earlier are
                        // kept.
                        trans.Commit();
                    }
                }
            }

            // true is returned after the loop even if holes failed or an exception was caught.
            return true;
        }


        // 创建洞
        private bool CreateOneOpening(XmlNode wallHoleNode, out ElementId wallHoleId)
        {
            wallHoleId = ElementId.InvalidElementId;

            // A host that CreateWall did not record, such as a wall imported as geometry, makes
            // the hole fail.
            Wall wall = CreateWall.GetWall(m_rvtDoc, wallHoleNode);
            if (null == wall)
            {
                return false;
            }
            XmlNode profileNode = wallHoleNode.SelectSingleNode("Profile");
            if (profileNode == null) return false;

            int nLine = 0;
            XYZ beginPoint = null;
            XYZ endPoint = null;
            XmlNode childNode = profileNode.FirstChild;
            // Only Line children are counted, and the starts of the first and third lines are
            // taken as the corners. For a rectangle drawn A→B, B→C, C→D, D→A, that gives the
            // opposite corners A and C.
            for (; childNode != null; childNode = childNode.NextSibling)
            {
                string name = childNode.Name;
                if ("Line" == name)
                {
                    if (0 == nLine)
                    {
                        beginPoint = Utility.mmToFeet(Utility.String2Point(childNode.Attributes["start"].Value));
                    }
                    else if (2 == nLine)
                    { 
                        endPoint = Utility.mmToFeet(Utility.String2Point(childNode.Attributes["start"].Value));
                    }
                    ++nLine;
                }
            }
            // NewOpening cuts a rectangle between the two corners. With fewer than three Line
            // children, endPoint is still null at this point.
            Opening wallHole = m_rvtDoc.Create.NewOpening(wall, beginPoint, endPoint);
            wallHoleId = wallHole.Id;
            
            return true;
        }
    }
}
