/*
 * Creates Revit sketch planes and records each one in DataHelper.SketchPlaneId under its XML id,
 * where the form creators look them up. The id-based overload picks a source from the form's
 * recorded work plane: the first level, a previously created reference plane, or a planar face of
 * a previously created form. A face qualifies when its normal matches in either direction and it
 * passes through a given origin. For other cases, curve hosts, or negative form ids, the overload
 * falls back to the explicit plane in the XML SketchPlane node. IsSketchPlaneNormalNegate compares
 * a created plane's normal with the XML normal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateSketchPlane
    {
        public CreateSketchPlane()
        {
        }


        /// <summary>
        /// A null node returns without adding a map entry, so the caller's lookup later finds no
        /// sketch plane.
        /// </summary>
        public static void ConvertOneSketchPlane(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc, XmlNode sketchPlaneNode)
        {
            if (sketchPlaneNode == null)
                return;

            string id = sketchPlaneNode.Attributes["id"].Value;
            string name = sketchPlaneNode.Attributes["name"].Value;
            string orgin = sketchPlaneNode.Attributes["origin"].Value;
            string normal = sketchPlaneNode.Attributes["normal"].Value;
            string xVector = sketchPlaneNode.Attributes["xvec"].Value;
            string yVector = sketchPlaneNode.Attributes["yvec"].Value;

            // Only the origin goes through mmToFeet below. xvec and yvec are passed unconverted,
            // as directions.
            XYZ orgPt = Utility.String2Point(orgin);
            XYZ xvecPt = Utility.String2Point(xVector);
            XYZ yvecPt = Utility.String2Point(yVector);

            Preconditions.Assert(!DataHelper.IsNormalizedValue(xvecPt), "sketchplane 中的平面的参考方向向量不都为零");

            Preconditions.Assert(!DataHelper.IsNormalizedValue(yvecPt), "sketchplane 中的平面的参考方向向量不都为零");

            Plane plane = Utility.NewPlane(rvtApp, xvecPt, yvecPt, Utility.mmToFeet(orgPt));

            SketchPlane sketchPlane = SketchPlane.Create(rvtDoc, plane);
            // Dictionary.Add throws if this id is already mapped. The id-based overload checks for
            // that before reaching here.
            DataHelper.GetInstance().SketchPlaneId.Add(long.Parse(id), sketchPlane.Id);

            // Names containing '<' or '>' are not assigned, so the plane keeps the name Revit gave
            // it.
            if (name.IndexOf('<') < 0
                && name.IndexOf('>') < 0)
            {
                sketchPlane.Name = name;
            }
        }

        public static void ConvertOneSketchPlane(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc, long iSketchPlaneId, long iFormId)
        {
            // Makes repeated calls for the same plane id a no-op, so forms sharing a plane id
            // reuse one SketchPlane.
            if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(iSketchPlaneId))
                return;

            // A negative form id goes straight to the explicit XML plane and skips the work-plane
            // lookup.
            if (iFormId < 0)
            {
                // The XPath is built from the numeric id; for example, id 12 gives
                // SketchPlane[@id=12]. A node that is not found is handled by the null check in
                // the other overload.
                XmlNode sketchPlaneNode = xmlDoc.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + iSketchPlaneId.ToString() + "]");

                ConvertOneSketchPlane(rvtApp, rvtDoc, xmlDoc, sketchPlaneNode);
                return;
            }

            long iWrkPlaneId = -1;
            WorkPlaneType wpType = WorkPlaneType.None;
            string guid = string.Empty;
            // GetWorkPlane fills the three ref values. If wpType stays None, control reaches the
            // final else branch.
            DataHelper.GetInstance().ElementsOnWorkPlane.GetWorkPlane(iFormId, ref iWrkPlaneId, ref wpType, ref guid);

            if (WorkPlaneType.Level == wpType)
            {
                // Uses the first Level that Utility.FindElement returns. No particular level is
                // chosen.
                Level level = GetLevel(rvtDoc);
                if (level == null)
                    return;

                SketchPlane sketchPlane = SketchPlane.Create(rvtDoc, Utility.GetPlaneReference(level));
                DataHelper.GetInstance().SketchPlaneId.Add(iSketchPlaneId, sketchPlane.Id);
            }
            else if (WorkPlaneType.RefPlane == wpType)
            {
                // If the reference plane has not been created yet, no entry is added, and the
                // caller's sketch plane stays null.
                if (DataHelper.GetInstance().RefPlaneId.ContainsKey(iWrkPlaneId))
                {
                    ReferencePlane refPlane = rvtDoc.GetElement(DataHelper.GetInstance().RefPlaneId[iWrkPlaneId]) as ReferencePlane;

                    SketchPlane sketchPlane = SketchPlane.Create(rvtDoc, Utility.GetReference(refPlane));
                    DataHelper.GetInstance().SketchPlaneId.Add(iSketchPlaneId, sketchPlane.Id);
                }
            }
            else if (WorkPlaneType.GeneralElement == wpType)
            {
                if (DataHelper.GetInstance().GenericFormId.ContainsKey(iWrkPlaneId))
                {
                    // Field 1 of the colon-separated guid holds the origin in millimetres and
                    // field 2 holds the normal. A guid with fewer than three fields throws
                    // IndexOutOfRangeException.
                    string[] arrStr = guid.Split(':');
                    XYZ ptOrigin = Utility.String2Point(arrStr[1]);
                    XYZ ptNormal = Utility.String2Point(arrStr[2]);

                    Element ele = rvtDoc.GetElement(DataHelper.GetInstance().GenericFormId[iWrkPlaneId]);
                    Options geoOptions = new Options();
                    // Without ComputeReferences, planeFace.Reference would be null and could not
                    // host a SketchPlane.
                    geoOptions.ComputeReferences = true;
                    GeometryElement geoElement = ele.get_Geometry(geoOptions);
                    IEnumerator<GeometryObject> iter = geoElement.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        GeometryObject geoObj = iter.Current;
                        Solid solid = geoObj as Solid;
                        if (null == solid)
                            continue;

                        Boolean bFindSketchFace = false;
                        FaceArray arrFaces = solid.Faces;
                        foreach (Face face in arrFaces)
                        {
                            PlanarFace planeFace = face as PlanarFace;
                            if (null == planeFace)
                                continue;

                            XYZ faceNormal = Utility.GetNormal(planeFace);
                            double distToOrigin = Math.Abs(Utility.Distance(planeFace, Utility.mmToFeet(ptOrigin)));
                            // The face's normal may point either way. Its distance to the origin,
                            // converted to feet, must be under DataHelper.GetTolerance(). The
                            // first matching face on the first solid that has one wins.
                            if ((faceNormal.IsAlmostEqualTo(ptNormal) || faceNormal.Negate().IsAlmostEqualTo(ptNormal))
                                && distToOrigin < DataHelper.GetTolerance())
                            {
                                SketchPlane sketchPlane = SketchPlane.Create(rvtDoc, planeFace.Reference);
                                DataHelper.GetInstance().SketchPlaneId.Add(iSketchPlaneId, sketchPlane.Id);

                                bFindSketchFace = true;
                                break;
                            }
                        }

                        // Ends the outer loop over geometry objects once a face is used. If no
                        // face matches, no entry is added.
                        if (bFindSketchFace)
                        {
                            break;
                        }
                    }
                }
                else if (DataHelper.GetInstance().CurveId.ContainsKey(iWrkPlaneId))
                {
                    // A form hosted on a curve has no face to use, so it falls back to the
                    // explicit XML plane.
                    XmlNode sketchPlaneNode = xmlDoc.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + iSketchPlaneId.ToString() + "]");
                    ConvertOneSketchPlane(rvtApp, rvtDoc, xmlDoc, sketchPlaneNode);
                }
            }
            else
            {
                XmlNode sketchPlaneNode = xmlDoc.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + iSketchPlaneId.ToString() + "]");
                ConvertOneSketchPlane(rvtApp, rvtDoc, xmlDoc, sketchPlaneNode);
            }
        }

        /// <summary>
        /// Returns true only when the XML normal is the reverse of the plane's normal within
        /// Revit's tolerance. If no node has this id, reading its attributes throws.
        /// </summary>
        public static Boolean IsSketchPlaneNormalNegate(XmlDocument xmlDoc, SketchPlane sketchPlane, long iSketchPlaneId)
        {
            XmlNode sketchPlaneNode = xmlDoc.SelectSingleNode("//InterOpToRevit/SketchPlanes/SketchPlane[@id=" + iSketchPlaneId.ToString() + "]");

            string normal = sketchPlaneNode.Attributes["normal"].Value;

            XYZ normalPt = Utility.String2Point(normal);

            if (normalPt.Negate().IsAlmostEqualTo(sketchPlane.GetPlane().Normal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first element that casts to Level, or null when the document has none.
        /// </summary>
        private static Level GetLevel(Document rvtDoc)
        {
            Level level = null;
            if (level != null)
                return level;

            IList<Element> lsLevels = Utility.FindElement(rvtDoc, typeof(Level));
            foreach (Element ele in lsLevels)
            {
                level = ele as Level;
                if (level == null)
                    continue;

                break;
            }

            return level;
        }
    }
}
