/*
 * Builds a Floors section of the XML as downward extrusions. For each Floor it makes sure the
 * sketch plane exists, extrudes the profile loops from the plane origin's X down by the thickness,
 * records the node in the log document, sets the offsets and stores the id mapping and
 * sketch-curve map. The caller must have a transaction open, since this code creates elements
 * without starting one.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateFloor
    {
        Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        System.Xml.XmlDocument m_xmlDoc = null;
        Document m_rvtDoc = null;

        public CreateFloor(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        { 
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false when the Floors container is missing or a profile fails to convert; in the
        /// second case the remaining floors are not built. A missing sketch plane, an empty profile
        /// or a null extrusion only skips that floor.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
                return false;
            try
            {
                Utility.IncreaseIndent();

                XmlNode nodeFloors = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Floors");
                if (null == nodeFloors)
                    return false;

                XmlDocument fullDocumentNode = LogHelper.GetInstance().XmlLogDoc;
                foreach (XmlNode floor in nodeFloors.SelectNodes("Floor"))
                {
                    string extrusionId = floor.Attributes["id"].Value;
                    string sketchPlaneId = floor.Attributes["sketchPlaneId"].Value;
                    string thickness = floor.Attributes["thickness"].Value;

                    SketchPlane refPlane = null;

                    long sketchPlaneKey = System.Int64.Parse(sketchPlaneId);
                    // Passes -1 as the owner id because the plane is requested for a floor, not
                    // for an extrusion in the element list.
                    CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, sketchPlaneKey, -1);

                    if ( DataHelper.GetInstance().SketchPlaneId.ContainsKey(sketchPlaneKey) )
                    {
                        ElementId planeId = DataHelper.GetInstance().SketchPlaneId[sketchPlaneKey];
                        refPlane = m_rvtDoc.GetElement(planeId) as SketchPlane;
                    }
                    if (null == refPlane)
                    {
                        continue;
                    }

                    double start = refPlane.GetPlane().Origin.X;
                    // end - start is therefore -thickness: the floor hangs below its sketch plane.
                    double end = start - System.Double.Parse(thickness, CultureInfo.InvariantCulture);

                    List<CurveGeometry> curveGeometryList = new List<CurveGeometry>();
                    CurveArrArray arrProfile = m_rvtApp.Create.NewCurveArrArray();
                    // Unlike the extrusion builder, only direct Profile children are read, and
                    // each one gives one loop.
                    foreach (XmlNode profile in floor.SelectNodes("Profile"))
                    {
                        CurveArray curveArray = m_rvtApp.Create.NewCurveArray();
                        if (!CreateProfileCurve.ConvertProfileCurve(profile.FirstChild, CurveType.ExtrusionProfileCurve, ref curveArray, ref curveGeometryList))
                        {
                            return false;
                        }
                        arrProfile.Append(curveArray);
                    }

                    // The log message gives the floor's id in an extrusion message.
                    if (arrProfile.Size == 0)
                    {
                        string sErr = string.Format(VALMEVIO_TR("拉伸体{0}轮廓中曲线个数为0"), extrusionId);
                        Utility.WriteToLog(sErr);
                        continue;
                    }

                    bool isSolid = true;
                    XmlNode nodeIsSolide = floor.Attributes["isSolid"];
                    if (null != nodeIsSolide)
                    {
                        isSolid = bool.Parse(nodeIsSolide.Value);
                    }
                    // A thickness of 2 or less is deepened by one, downward.
                    if (start - end <= 2)
                    {
                        end -= 1;
                    }
                    //创建拉伸体
                    Extrusion extrusion = m_rvtDoc.FamilyCreate.NewExtrusion(isSolid, arrProfile, refPlane, Utility.mmToFeet(end - start));
                    if (null == extrusion)
                    {
                        continue;
                    }

                    // The node is recorded in the log document only after the extrusion exists, so
                    // skipped floors leave no record there.
                    XmlOperationUtils.AddXmlNodeRecord(ref fullDocumentNode, nodeFloors.Name, floor, false);
                    extrusion.StartOffset = Utility.mmToFeet(start);
                    extrusion.EndOffset = Utility.mmToFeet(end);
                    // Same id mapping as the extrusion builder, keyed by the floor's XML id.
                    DataHelper.GetInstance().GenericFormId.Add(System.Int64.Parse(extrusionId), extrusion.Id);

                    CreateProfileCurve.GetSketchCurveMap(m_rvtDoc, extrusion.Sketch.Profile.GetEnumerator(), curveGeometryList);
                }
            }
            catch (System.Exception ex)
            {
                Utility.ShowError(ex);
            }
            finally
            {
                Utility.DecreaseIndent();
            }
            return true;
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
