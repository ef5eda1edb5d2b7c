/*
 * Static helpers that write sweep path curves into a form element of the XML tree. Convert2DPath
 * reads the loops of a sketch's profile, and Convert3DPath reads the loops of a Path3d. Both
 * resolve each curve's reference to an element id, skip ids already seen, and pass each remaining
 * curve to all five ParseProfileCurve writers in turn. The Curve overload of Convert3DPath instead
 * writes one given curve under the id of the document's first Path3d.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using InterOpVALMEVIO.ParseFamily;

namespace InterOpVALMEVIO.ParseFamily
{
    public class ParsePathCurve
    {

        /// <summary>
        /// 将2D路径转换为XML节点
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        /// <param name="eleForm"></param>
        /// <param name="pathSketch"></param>
        public static void Convert2DPath(Document rvtDoc, XmlDocument xmlDoc, XmlElement eleForm, Sketch pathSketch)
        {
            if (null == pathSketch)
                return;

            // The sketch id is recorded on the form before the Path child is added, so it is
            // present even when the profile holds no curves.
            eleForm.SetAttribute("pathSketchId", pathSketch.Id.ToString());



            XmlElement elePath = xmlDoc.CreateElement("Path");
            eleForm.AppendChild(elePath);

            // Holds the ids of curves already written, so a curve whose element appears in several
            // loops is written once. For loops [A, B] and [B, C], B is skipped the second time and
            // A, B, C are written.
            List<ElementId> lstCurveIds = new List<ElementId>();
            CurveArrArray curveArrArray = pathSketch.Profile;

            // Entries of the profile that are not a CurveArray are skipped.
            foreach (object obj1 in curveArrArray)
            {
                CurveArray curveArray = obj1 as CurveArray;
                if (null == curveArray)
                {
                    continue;
                }
                foreach (object obj2 in curveArray)
                {
                    Curve curveObj = obj2 as Curve;
                    ElementId curveId = rvtDoc.GetElement(curveObj.Reference).Id;
                    if (lstCurveIds.Contains(curveId))
                    {
                        continue;
                    }
                    lstCurveIds.Add(curveId);

                    // Every curve goes to all five writers in this order, each given the same Path
                    // element as its parent.
                    ParseProfileCurve.ProfileLine2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileArc2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileEllipse2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileNurbSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileHermiteSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                }

            }
        }


        /// <summary>
        /// 将3D路径转换为XML节点
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        /// <param name="eleForm"></param>
        /// <param name="path3d"></param>
        public static void Convert3DPath(Document rvtDoc, XmlDocument xmlDoc, XmlElement eleForm, Path3d path3d)
        {
            if (null == path3d)
                return;
            // Unlike the 2D case, the id goes in a path3DId attribute and the child is named
            // Path3D.
            eleForm.SetAttribute("path3DId", path3d.Id.ToString());
            XmlElement elePath = xmlDoc.CreateElement("Path3D");
            eleForm.AppendChild(elePath);

            List<ElementId> lstCurveIds = new List<ElementId>();
            List<Curve> successCurves = new List<Curve>();

            CurveArrArray curveArrArray = path3d.AllCurveLoops;


            // Loops are read by index from 0 to Size - 1, and a null loop is skipped.
            int nSize = curveArrArray.Size;
            for (int i = 0; i < nSize; i++)
            {


                CurveArray curveArray = curveArrArray[i];
                if (null == curveArray)
                {
                    continue;
                }
                foreach (object obj2 in curveArray)
                {
                    Curve curveObj = obj2 as Curve;
                    ElementId curveId = rvtDoc.GetElement(curveObj.Reference).Id;
                    if (lstCurveIds.Contains(curveId))
                    {
                        continue;
                    }
                    // This is the same dedupe by element id as in Convert2DPath, applied across
                    // all loops of the path.
                    lstCurveIds.Add(curveId);
                    successCurves.Add(curveObj);
                    ParseProfileCurve.ProfileLine2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileArc2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileEllipse2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileNurbSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileHermiteSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                }

            }
        }

        /// <summary>
        /// 将3D路径转换为XML节点
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlDoc"></param>
        /// <param name="eleForm"></param>
        /// <param name="selectedPath">指定的路径</param>
        public static void Convert3DPath(Document rvtDoc, XmlDocument xmlDoc, XmlElement eleForm, Curve selectedPath)
        {
            if (null == selectedPath)
                return;
            // The document must contain at least one Path3d; otherwise nothing is written, not
            // even the path3DId attribute.
            IList<Element> path3DLst = Utility.FindElement(rvtDoc, typeof(Path3d));
            if (path3DLst.Count == 0)
                return;
            // The first Path3d in the list returned by FindElement supplies the path3DId value.
            Element commonPath3d = path3DLst.ElementAt(0);
            Path3d path3d = commonPath3d as Path3d;
            if (null == path3d)
                return;
            eleForm.SetAttribute("path3DId", path3d.Id.ToString());
            XmlElement elePath = xmlDoc.CreateElement("Path3D");
            eleForm.AppendChild(elePath); 
   
            // Only the given curve is written, with no duplicate check.
            Curve curveObj = selectedPath;        
            
                    ParseProfileCurve.ProfileLine2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileArc2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileEllipse2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileNurbSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
                    ParseProfileCurve.ProfileHermiteSpline2Xml(rvtDoc, xmlDoc, curveObj, elePath);
            
        }



    }
}
