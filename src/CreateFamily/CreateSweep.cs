/*
 * Builds a Revit family sweep from one XML node. The profile becomes either a family-symbol
 * profile or curve loops, and the node's pathSketchPlaneId picks the path: planar curves on a
 * sketch plane, or a 3D chain of references. Profile conversion and path conversion append to one
 * shared CurveGeometry list, profile entries first. The profile-mirroring step reads that list
 * from index zero, and the created sketches are later matched against it. The sweep may be rebuilt
 * once with mirrored profile curves; the final element then gets material, id registration and
 * parameter association.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.CreateFamily
{
    ///<summary> 放样体 </summary>
    public class CreateSweep : CreateGenericForm
    {
        ///<summary> 构造函数</summary>
        /// <param name="rvtApp"> </param>
        /// <param name="rvtDoc"> </param>
        /// <param name="xmlDoc"> </param>
        public CreateSweep(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }
       //<summary>构造放样体</summary>
        /// <param name="sweepNode"> </param>
        /// <returns> </returns>
        public override bool Create(XmlNode sweepNode)
        {
            // Returns false only from the explicit early exits: a profile that fails to convert or
            // a missing path sketch plane. An exception caught below is reported, and control
            // still reaches return true.
            try
            {
                // Shared by profile and path conversion. ConvertSweepProfile runs first, so
                // profile entries start at index 0, which ModifySweepProfile depends on.
                List<CurveGeometry> lsGeometry = new List<CurveGeometry>();
                // Defaults to solid when isSolid is absent; a value that bool.Parse rejects throws
                // into the catch below.
                bool isSolid = true;
                Autodesk.Revit.DB.Sweep sweep = null;
                XmlNode isSolidNode = sweepNode.Attributes["isSolid"];
                if (isSolidNode != null)
                {
                    isSolid = bool.Parse(isSolidNode.Value);
                }
                SweepProfile sweepProfile = null;
                // Filled only when the profile is built from curve loops; with a family-symbol
                // profile it stays empty.
                CurveArrArray arrProfile = m_rvtApp.Create.NewCurveArrArray();
                XmlNodeList nodeListProfile = sweepNode.SelectNodes("Profile");
                if (!ConvertSweepProfile(nodeListProfile, ref arrProfile, ref lsGeometry, ref sweepProfile))
                    return false;

                bool isPath3D = false;

                // 创建路径
                CurveArray pathCurve = m_rvtApp.Create.NewCurveArray();
                ReferenceArray pathRefArray = new ReferenceArray();

                // Sets isPath3D and fills only the matching container: pathCurve for a positive
                // pathSketchPlaneId, pathRefArray otherwise.
                ConvertSweepPath(sweepNode, ref pathCurve, ref pathRefArray, ref isPath3D, ref lsGeometry);

                if (isPath3D)
                {
                    sweep = m_rvtDoc.FamilyCreate.NewSweep(isSolid, pathRefArray,
                        sweepProfile, 0, ProfilePlaneLocation.Start);
                    CheckSweepSketchPlane(sweepNode, isSolid, pathRefArray, arrProfile,
                        lsGeometry, ref sweep);
                }
                else
                {
                    string sPathSketchPlaneId = sweepNode.Attributes["pathSketchPlaneId"].Value;
                    long lPathSketchPlaneId = long.Parse(sPathSketchPlaneId);
                    SketchPlane pathSketchPlane = null;
                    // Makes sure the path sketch plane exists and is recorded in DataHelper's
                    // SketchPlaneId map under its XML id. The map lookup below then yields the
                    // Revit element.
                    CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc,
                                            lPathSketchPlaneId, long.Parse(sweepNode.Attributes["id"].Value));
                    // If the plane was not registered, or the element is not a SketchPlane, false
                    // is returned before any sweep is created.
                    if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(lPathSketchPlaneId))
                    {
                        ElementId eid = DataHelper.GetInstance().SketchPlaneId[lPathSketchPlaneId];
                        pathSketchPlane = m_rvtDoc.GetElement(eid) as SketchPlane;
                    }

                    if (pathSketchPlane == null)
                    {
                        return false;
                    }
                    sweep = m_rvtDoc.FamilyCreate.NewSweep(isSolid, pathCurve,
                        pathSketchPlane, sweepProfile, 0, ProfilePlaneLocation.Start);

                    CheckSweepSketchPlane(sweepNode, isSolid, pathCurve, pathSketchPlane, arrProfile,
                        lsGeometry, ref sweep);
                }// end if-else
                // Uses the sweep that CheckSweepSketchPlane may have replaced, so material, id and
                // sketch mapping go to the element that remains.
                CreateMaterial.SetMaterialId(sweepNode, sweep);

                DataHelper.GetInstance().GenericFormId.Add(long.Parse(
                        sweepNode.Attributes["id"].Value), sweep.Id);

                // ModifySweepProfile edits the CurveGeometry objects in place, so the profile
                // sketch is matched against the mirrored coordinates.
                if (sweep.ProfileSketch != null)
                {
                    CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                        sweep.ProfileSketch.Profile.GetEnumerator(), lsGeometry);
                }

                // A sweep has either a path sketch or a 3D path, so at most one of these branches
                // maps path curves.
                if (sweep.PathSketch != null)
                {
                    CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                        sweep.PathSketch.Profile.GetEnumerator(), lsGeometry);
                }
                else if (sweep.Path3d != null)
                {
                    CreateProfileCurve.GetSketchCurveMap(m_rvtDoc,
                        sweep.Path3d.AllCurveLoops.GetEnumerator(), lsGeometry);
                }

                SetSweepAssociateParameter(sweepNode, sweep);
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }

            return true;
        }
       //<summary> 转换放样轮廓</summary>
        /// <param name="nodeListProfile"> </param>
        /// <param name="arrProfile"> </param>
        /// <param name="lsCurveGeometry"> </param>
        /// <param name="sweepProfile"> </param>
        /// <returns> </returns>
        private bool ConvertSweepProfile(XmlNodeList nodeListProfile, ref CurveArrArray arrProfile,
            ref List<CurveGeometry> lsCurveGeometry, ref SweepProfile sweepProfile)
        {
            // An id on the first Profile node means the profile is a family instance from the XML
            // Instances list. Otherwise each Profile node's first child becomes one loop. Returns
            // false when the instance node or its family symbol is missing, or when any loop
            // fails; sweepProfile is then left unassigned.
            if (nodeListProfile.Count > 0 && nodeListProfile[0].Attributes["id"] != null)
            {
                string sFormId = nodeListProfile[0].Attributes["id"].Value;
                // The id is inserted unquoted, so XPath compares @id numerically.
                XmlNode formNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Instances/Instance[@id=" + sFormId + "]");

                if (formNode == null)
                    return false;

                FamilySymbol familySymbol = Utility.GetFamilySymbol(m_rvtDoc, formNode, false);
                if (familySymbol == null)
                {
                    string msg = string.Format(VALMEVIO_TR("Error: 找不到族'{0}', 其类型为'{1}'."),
                                formNode.Attributes["fname"].Value, formNode.Attributes["type"].Value);
                    Utility.WriteToLog(msg);
                    return false;
                }
                sweepProfile = m_rvtApp.Create.NewFamilySymbolProfile(familySymbol);
            }// end if
            else
            {
                foreach (XmlNode profileNode in nodeListProfile)
                {
                    CurveArray curveArray = m_rvtApp.Create.NewCurveArray();
                    // Appends one geometry entry per curve in loop order, which is the order
                    // ModifySweepProfile counts through.
                    if (!CreateProfileCurve.ConvertProfileCurve(profileNode.FirstChild,
                            CurveType.SweepProfileCurve, ref curveArray, ref lsCurveGeometry))
                        return false;
                    arrProfile.Append(curveArray);
                }
                sweepProfile = m_rvtApp.Create.NewCurveLoopsProfile(arrProfile);
            }

            return true;
        }
       //<summary> 转换放样路径</summary>
        /// <param name="sweepNode"> </param>
        /// <param name="pathCurve"> </param>
        /// <param name="pathRefArray"> </param>
        /// <param name="b3DPath"> </param>
        /// <param name="lsCurveGeometry"> </param>
        private void ConvertSweepPath(XmlNode sweepNode, ref CurveArray pathCurve, 
            ref ReferenceArray pathRefArray, ref bool b3DPath, ref List<CurveGeometry> lsCurveGeometry)
        {
            // The path kind depends on pathSketchPlaneId alone: "7" gives planar curves, while "0"
            // or "-1" gives a 3D reference path. Only the first child of Path is converted, and
            // its geometry lands after the profile entries.
            XmlNode pathNode = sweepNode.SelectSingleNode("Path");
            string sPathSketchPlaneId = sweepNode.Attributes["pathSketchPlaneId"].Value;
            long lPathSketchPlaneId = long.Parse(sPathSketchPlaneId);

            if (lPathSketchPlaneId > 0)
            {
                b3DPath = false;
                CreatePathCurve.Convert2DPathCurve(pathNode.FirstChild, ref pathCurve, ref lsCurveGeometry);
            }// end if
            else
            {
                b3DPath = true;
                CreatePathCurve.Convert3DPathCurve(m_rvtApp, m_rvtDoc, pathNode.FirstChild,
                    ref pathRefArray, ref lsCurveGeometry);
            }// end if-else
        }
       //<summary> 检查放样轮廓和路径的工作平面</summary>
        /// <param name="sweepNode"> </param>
        /// <param name="isSolid"> </param>
        /// <param name="pathCurve"> </param>
        /// <param name="pathSketchPlane"> </param>
        /// <param name="arrProfile"> </param>
        /// <param name="lsCurveGeometry"> </param>
        /// <param name="sweep"> </param>
        private void CheckSweepSketchPlane(XmlNode sweepNode, bool isSolid,
            CurveArray pathCurve, SketchPlane pathSketchPlane, CurveArrArray arrProfile,
            List<CurveGeometry> lsCurveGeometry, ref Sweep sweep)
        {
            // When ModifySweepProfile rebuilt the loops, a new sweep is made on the same path and
            // plane from the updated arrProfile, and the first sweep is deleted.
            bool bReCreate = false;
            ModifySweepProfile(sweepNode, arrProfile, lsCurveGeometry, sweep, ref bReCreate);
            if (!bReCreate)
                return;

            // The id is captured before sweep is reassigned, so the delete removes the first
            // sweep, not the new one.
            ElementId eId = sweep.Id;
            SweepProfile sweepProfile = m_rvtApp.Create.NewCurveLoopsProfile(arrProfile);
            sweep = m_rvtDoc.FamilyCreate.NewSweep(isSolid, pathCurve, pathSketchPlane, sweepProfile,
                                                            0, ProfilePlaneLocation.Start);
            m_rvtDoc.Delete(eId);
        }
       //<summary> 检查放样轮廓和路径的工作平面</summary>
        /// <param name="sweepNode"> </param>
        /// <param name="isSolid"> </param>
        /// <param name="pathRefArray"> </param>
        /// <param name="arrProfile"> </param>
        /// <param name="lsCurveGeometry"> </param>
        /// <param name="sweep"> </param>
        private void CheckSweepSketchPlane(XmlNode sweepNode, bool isSolid,
           ReferenceArray pathRefArray, CurveArrArray arrProfile,
           List<CurveGeometry> lsCurveGeometry, ref Sweep sweep)
        {
            bool bReCreate = false;
            ModifySweepProfile(sweepNode, arrProfile, lsCurveGeometry, sweep, ref bReCreate);
            if (!bReCreate)
                return;

            ElementId eId = sweep.Id;
            SweepProfile sweepProfile = m_rvtApp.Create.NewCurveLoopsProfile(arrProfile);
            sweep = m_rvtDoc.FamilyCreate.NewSweep(isSolid, pathRefArray,  sweepProfile,
                                                            0, ProfilePlaneLocation.Start);
            m_rvtDoc.Delete(eId);
        }
        ///<summary>修改放样轮廓</summary>
        /// <param name="sweepNode"></param>
        /// <param name="arrProfile"></param>
        /// <param name="lsCurveGeometry"></param>
        /// <param name="sweep"></param>
        /// <param name="bReCreate"></param>
        private void ModifySweepProfile(XmlNode sweepNode, CurveArrArray arrProfile, 
            List<CurveGeometry> lsCurveGeometry, Sweep sweep, ref bool bReCreate)
        {
            // Compares the axes of the XML profile sketch plane with the plane Revit gave the
            // profile sketch. If there is no profile sketch, or both axes match, bReCreate becomes
            // false. Otherwise every curve is regenerated from its CurveGeometry entry, negating
            // local X where the XML x axis is exactly opposite Revit's (and Y likewise), and
            // arrProfile is refilled.
            bReCreate = true;

            if (sweep.ProfileSketch == null)
            {
                bReCreate = false;
                return;
            }

            string sProfileSketchPlaneId = sweepNode.Attributes["profileSketchPlaneId"].Value;
            XmlNode profileSketchPlaneNode = sweepNode.OwnerDocument.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + sProfileSketchPlaneId + "]");
            XYZ XYZxVec = Utility.String2Point(profileSketchPlaneNode.Attributes["xvec"].Value);
            XYZ XYZyVec = Utility.String2Point(profileSketchPlaneNode.Attributes["yvec"].Value);

            XYZ XYZProfilexVec = sweep.ProfileSketch.SketchPlane.GetPlane().XVec;
            XYZ XYZProfileyVec = sweep.ProfileSketch.SketchPlane.GetPlane().YVec;

            // If the axes differ but neither is an exact negation, nothing is flipped below, yet
            // the loops are still rebuilt and the sweep recreated.
            if (XYZxVec.IsAlmostEqualTo(XYZProfilexVec) && XYZyVec.IsAlmostEqualTo(XYZProfileyVec))
            {
                bReCreate = false;
                return;
            }

            // Counts across all loops, so the n-th curve overall reads the n-th list entry.
            int iIndex = 0;
            CurveArrArray newCurveArrArr = m_rvtApp.Create.NewCurveArrArray();
            foreach (CurveArray curveArr in arrProfile)
            {
                CurveArray newProfileCurve = m_rvtApp.Create.NewCurveArray();

                foreach (Curve curve in curveArr)
                {
                    // An entry that is none of these three types adds no curve to the loop.
                    LineGeometry line = lsCurveGeometry[iIndex] as LineGeometry;
                    ArcGeometry arc = lsCurveGeometry[iIndex] as ArcGeometry;
                    EllipseGeometry ellipse = lsCurveGeometry[iIndex] as EllipseGeometry;

                    if (line != null)
                    {
                        // Example: XML xvec (1,0,0) against Revit xvec (-1,0,0) turns the line
                        // (2,1,0)-(5,1,0) into (-2,1,0)-(-5,1,0). The stored object itself is
                        // updated.
                        if (XYZxVec.Negate().IsAlmostEqualTo(XYZProfilexVec) == true)
                        {
                            line.startPt = new XYZ(line.startPt.X * -1, line.startPt.Y, line.startPt.Z);
                            line.endPt = new XYZ(line.endPt.X * -1, line.endPt.Y, line.endPt.Z);
                        }
                        if (XYZyVec.Negate().IsAlmostEqualTo(XYZProfileyVec) == true)
                        {
                            line.startPt = new XYZ(line.startPt.X, line.startPt.Y * -1, line.startPt.Z);
                            line.endPt = new XYZ(line.endPt.X, line.endPt.Y * -1, line.endPt.Z);
                        }
                        Line newlinee = Line.CreateBound(line.startPt, line.endPt);
                        newProfileCurve.Append(newlinee);
                    }// end if
                    else if (arc != null)
                    {
                        Arc newArc = null;
                        // Treated as a full circle when the span is within 1e-6 of 2π, e.g. start
                        // 0 and end 6.2831853. Three points cannot define a full circle, so it is
                        // rebuilt from center, radius and one turn from the start angle.
                        if (Math.Abs(Math.Abs(arc.dEndAngle - arc.dStartAngle) - 2 * Math.PI) < 0.000001) // 整圆
                        {
                            if (XYZxVec.Negate().IsAlmostEqualTo(XYZProfilexVec) == true)
                            {
                                arc.centerPt = new XYZ(arc.centerPt.X * -1, arc.centerPt.Y, arc.centerPt.Z);
                            }
                            if (XYZyVec.Negate().IsAlmostEqualTo(XYZProfileyVec) == true)
                            {
                                arc.centerPt = new XYZ(arc.centerPt.X, arc.centerPt.Y * -1, arc.centerPt.Z);
                            }
                            // Only the center is mirrored; the angles and the xvec/yvec axes are
                            // reused unchanged.
                            newArc = Arc.Create(arc.centerPt, arc.dRadius, arc.dStartAngle, 
                                 arc.dStartAngle + 2 * Math.PI,  arc.xvec,  arc.yvec);
                        }// end if
                        else
                        {
                            if (XYZxVec.Negate().IsAlmostEqualTo(XYZProfilexVec) == true)
                            {
                                arc.startPt = new XYZ(arc.startPt.X * -1, arc.startPt.Y, arc.startPt.Z);
                                arc.endPt = new XYZ(arc.endPt.X * -1, arc.endPt.Y, arc.endPt.Z);
                                arc.midPt = new XYZ(arc.midPt.X * -1, arc.midPt.Y, arc.midPt.Z);
                            }
                            if (XYZyVec.Negate().IsAlmostEqualTo(XYZProfileyVec) == true)
                            {
                                arc.startPt = new XYZ(arc.startPt.X, arc.startPt.Y * -1, arc.startPt.Z);
                                arc.endPt = new XYZ(arc.endPt.X, arc.endPt.Y * -1, arc.endPt.Z);
                                arc.midPt = new XYZ(arc.midPt.X, arc.midPt.Y * -1, arc.midPt.Z);
                            }

                            // Start, end and mid points are all mirrored the same way, so the arc
                            // keeps its shape.
                            newArc = Arc.Create( arc.startPt, arc.endPt, arc.midPt);
                        }

                        if (null != newArc)
                        {
                            newProfileCurve.Append(newArc);
                        }
                    }// end if
                    else if (ellipse != null)
                    {
                        if (XYZxVec.Negate().IsAlmostEqualTo(XYZProfilexVec) == true)
                        {
                            ellipse.centerPt = new XYZ(ellipse.centerPt.X * -1, ellipse.centerPt.Y, ellipse.centerPt.Z);
                            ellipse.xDirection = new XYZ(ellipse.xDirection.X * -1, ellipse.xDirection.Y, ellipse.xDirection.Z);
                            ellipse.yDirection = new XYZ(ellipse.yDirection.X * -1, ellipse.yDirection.Y, ellipse.yDirection.Z);
                        }
                        if (XYZyVec.Negate().IsAlmostEqualTo(XYZProfileyVec) == true)
                        {
                            ellipse.centerPt = new XYZ(ellipse.centerPt.X, ellipse.centerPt.Y * -1, ellipse.centerPt.Z);
                            ellipse.xDirection = new XYZ(ellipse.xDirection.X, ellipse.xDirection.Y * -1, ellipse.xDirection.Z);
                            ellipse.yDirection = new XYZ(ellipse.yDirection.X, ellipse.yDirection.Y * -1, ellipse.yDirection.Z);
                        }
                        // The ellipse center and axes are mirrored. The angle range is reused
                        // unchanged.
                        Curve newEllipse = Utility.CreateEllipse(ellipse.centerPt, ellipse.dRadiusX, ellipse.dRadiusY, ellipse.xDirection,
                            ellipse.yDirection, ellipse.dStartAngle, ellipse.dEndAngle);
                        
                        newProfileCurve.Append(newEllipse);
                    }// end if

                    iIndex++;
                }// end foreach
                newCurveArrArr.Append(newProfileCurve);
            }// end foreach

            // arrProfile is the caller's object, so refilling it hands the rebuilt loops to
            // CheckSweepSketchPlane.
            arrProfile.Clear();
            foreach (CurveArray curveArray in newCurveArrArr)
                arrProfile.Append(curveArray);
        }
      //<summary> 设置放样数据关联参数</summary>
        /// <param name="xmlNode"> </param>
        /// <param name="ele"> </param>
        private void SetSweepAssociateParameter(XmlNode xmlNode, Element ele)
        {
            // Links the parameter named by materialParam to the sweep's material-id parameter
            // through the base class.
            SetAssociateParameter(ele, xmlNode.Attributes["materialParam"],
                BuiltInParameter.MATERIAL_ID_PARAM);
        }

        private string VALMEVIO_TR(string sSourceText)
        {
            return Utility.VALMEVIO_TR(sSourceText);
        }
    }
}
