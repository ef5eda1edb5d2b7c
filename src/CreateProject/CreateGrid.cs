/*
 * Reads the Grid entries under the InterOpToRevit Grids element of the source XML and creates one
 * Revit grid for each entry, all inside a single transaction. Each entry's start and end points
 * are converted from millimetres to feet. They are joined by a straight line, or by an arc through
 * a third point when a mid attribute is present. The grid is then renamed, three parameters on its
 * grid type are set to 1, and the entry is appended to the shared log document. The transaction is
 * committed in the finally block, so grids built before a caught exception stay in the model.
 */
using System;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.ApplicationServices;
using InterOpVALMEVIO.Dlg;
using Autodesk.Revit.Exceptions;
using InterOpVALMEVIO.CreateProject;

namespace InterOpVALMEVIO.CreateProject {
	/// <summary>
	/// 创建轴网
	/// </summary>
	public class CreateGrid
	{
		private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
		private XmlDocument m_xmlDoc = null;
		private Document m_rvtDoc = null;
		/// <summary>
		/// Holds the application, target document and source XML for a later call to Create;
		/// nothing is read here.
		/// </summary>
		public CreateGrid(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
		{
			m_rvtApp = rvtApp;
			m_rvtDoc = rvtDoc;
			m_xmlDoc = xmlDoc;
		}
		/// <summary>
		/// Returns false only when the document, the XML, the Grids element or its Grid children
		/// are missing; once the transaction has started it returns true even if an exception was
		/// caught and shown.
		/// </summary>
		public bool Create()
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return false;
			Transaction tr = null;
			try
			{
				Utility.IncreaseIndent();

				// 获取Grids节点
				XmlNode gridsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Grids");
                if (gridsNode == null)
                {
                    return false;
                }
				XmlNodeList gridsNodes = gridsNode.SelectNodes("Grid");
				if (gridsNodes.Count == 0)
				{
					return false;
				}

				tr = new Transaction(m_rvtDoc, "Convert Grid");
				tr.Start();
				XmlDocument logXmlDoc = LogHelper.GetInstance().XmlLogDoc;

				foreach (XmlNode curNode in gridsNodes)
				{
					string strId = curNode.Attributes["id"].Value;
					string strName = curNode.Attributes["name"].Value;
					string strStart = curNode.Attributes["start"].Value;
					string strEnd = curNode.Attributes["end"].Value;
					XmlAttribute attrMid = curNode.Attributes["mid"];

					//将各端点坐标从公制毫米转换为英制
					XYZ startPoint = Utility.mmToFeet(Utility.String2Point(strStart));
					XYZ endPoint = Utility.mmToFeet(Utility.String2Point(strEnd));
					Grid grid = null;
					if (attrMid == null)
					{
						Line line = Line.CreateBound(startPoint, endPoint);
						grid = Utility.NewGrid(m_rvtDoc, line);
					}
					else
					{
						XYZ midPoint = Utility.mmToFeet(Utility.String2Point(attrMid.Value));
						Arc arc = Arc.Create(startPoint, endPoint, midPoint);
						grid = Utility.NewGrid(m_rvtDoc, arc);
					}
					
					//如果成功创建，则设置名称和类型参数
					if (grid != null)
					{
					    
						if (!string.IsNullOrEmpty(strName))
						{
							try
							{
								grid.Name = strName;
							}
							catch (Autodesk.Revit.Exceptions.ArgumentException)
							{
                                // When Revit rejects the name with an ArgumentException, the
                                // element id is appended and the set is retried: name A on grid
                                // 5123 becomes A5123.
                                strName = strName  + grid.Id.ToString();
								grid.Name = strName;
							}
						}
						GridType gridType = Utility.GetGridType(m_rvtDoc, grid);
						if (gridType != null)
						{
                            Utility.SetParameter(gridType.Parameters, (BuiltInParameter)(-1008003), 1);
                            Utility.SetParameter(gridType.Parameters, (BuiltInParameter)(-1008004), 1);
                            Utility.SetParameter(gridType.Parameters, (BuiltInParameter)(-1008005), 1);
						}
						XmlOperationUtils.AddXmlNodeRecord(ref logXmlDoc, gridsNode.Name, curNode, false);
					}
				}
			}
			catch (Exception ex)
			{
				Utility.ShowError(ex);
			}
			finally
			{
				Utility.DecreaseIndent();
				if (tr != null && !tr.HasEnded())
				{
					tr.Commit();
				}
				System.GC.Collect();
			}
			return true;
		}
	}
}
