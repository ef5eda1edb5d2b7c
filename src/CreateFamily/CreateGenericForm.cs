/*
 * Collects the start points of profile curves from two sources, parsed curve geometry and a Revit
 * CurveArrArray, and numbers each kept vertex in the order it is found. It then pairs the two
 * numbered lists by near-equal coordinates into a map from parsed index to Revit index.
 * GetVALMEVIOVertexIndexPair reads the vertex pairs given for one blend profile from XML into a
 * VertexIndexPairArray. Create does nothing and returns true, so the work is done by the protected
 * helpers. GetVertexIndexMap compares lists built by the two collectors, so each collector's
 * numbering decides which index lines up with which.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateGenericForm : CreateElement
    {
        public CreateGenericForm(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
            : base(rvtApp, rvtDoc, xmlDoc)
        {
        }

        public override bool Create(System.Xml.XmlNode xmlNode)
        {
            return true;
        }
        #region Protected Function

        /// <summary>
        /// Appends to lsIndexPoint without clearing it, and prefers startPt3D over the 2D startPt
        /// when it is set. The index only advances when a point is added, so skipped curves leave
        /// no gaps. For a line, a full circle and an arc in that order, the line gets 0 and the arc
        /// 1. Curves that are not lines, arcs or ellipses produce no tuple and are passed over the
        /// same way.
        /// </summary>
        protected void GetVALMEVIOVertexIndexPoint(List<CurveGeometry> lsCurveGeometry, ref List<System.Tuple<int, XYZ>> lsIndexPoint)
        {
            int iIndex = 0;
            foreach (CurveGeometry curveGeom in lsCurveGeometry)
            {
                LineGeometry lineGeometry = curveGeom as LineGeometry;
                ArcGeometry arcGeometry = curveGeom as ArcGeometry;
                EllipseGeometry ellipseGeometry = curveGeom as EllipseGeometry;
                System.Tuple<int, XYZ> tuple = null;
                if (lineGeometry != null)
                {
                    if (lineGeometry.startPt3D != null)
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, lineGeometry.startPt3D);
                    }
                    else
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, lineGeometry.startPt);
                    }
                }
                else if (arcGeometry != null)
                {
                    // A full circle has no distinct start vertex, so it adds no entry and takes no
                    // index.
                    if (arcGeometry.isCircle)
                    {
                        continue;
                    }
                    if (arcGeometry.startPt3D != null)
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, arcGeometry.startPt3D);
                    }
                    else
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, arcGeometry.startPt);
                    }
                }
                else if (ellipseGeometry != null)
                {
                    continue;
                }

                if (tuple != null)
                {
                    lsIndexPoint.Add(tuple);
                    iIndex++;
                }
            }
        }

        /// <summary>
        /// One running index is shared across all loops of the profile, so numbering continues
        /// rather than restarting at each loop. If the first loop has four lines, the second loop's
        /// first vertex is 4. Lines and arcs contribute GetEndPoint(0). Ellipses, other curve kinds
        /// and items that are not CurveArrays add nothing.
        /// </summary>
        protected void GetRevitVertexIndexPoint(CurveArrArray profile, ref List<System.Tuple<int, XYZ>> lsIndexPoint)
        {
            int iIndex = 0;
            foreach (var curveArray in profile)
            {
                CurveArray curveArr = curveArray as CurveArray;
                if (null == curveArr)
                {
                    continue;
                }
                foreach (var curve in curveArr)
                {
                    Curve currCurve = curve as Curve;
                    Line line = currCurve as Line;
                    Arc arc = currCurve as Arc;
                    Ellipse ellipse = currCurve as Ellipse;
                    System.Tuple<int, XYZ> tuple = null;
                    if (null != line)
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, line.GetEndPoint(0));
                    }
                    else if (null != arc)
                    {
                        tuple = System.Tuple.Create<int, XYZ>(iIndex, arc.GetEndPoint(0));
                    }
                    else if (null != ellipse)
                    {
                        continue;
                    }

                    if (tuple != null)
                    {
                        lsIndexPoint.Add(tuple);
                        iIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the iIndex-th VertexIndexPairs/VertexIndexPair node and returns an empty array
        /// when iIndex is past the end. Its "value" is split on ';' and then each piece on ','.
        /// Pieces that do not yield exactly two parts are skipped, including an empty piece left by
        /// a trailing ';'.
        /// </summary>
        protected VertexIndexPairArray GetVALMEVIOVertexIndexPair(XmlNode blendNode, int iIndex)
        {
            VertexIndexPairArray vertexIndexPairArray = new VertexIndexPairArray();
            XmlNodeList blendVertexList = blendNode.SelectNodes("VertexIndexPairs/VertexIndexPair");
            if (iIndex >= blendVertexList.Count)
            {
                return vertexIndexPairArray;
            }
            XmlNode blendVertexNode = blendVertexList[iIndex];
            string vertexIndex2 = blendVertexNode.Attributes["value"].Value;
            string[] vertexIndex2Description = vertexIndex2.Split(new char[] { ';' });
            if (vertexIndex2Description.Length == 0)
            {
                return vertexIndexPairArray;
            }
            for (int indexPairCount = 0; indexPairCount < vertexIndex2Description.Length; ++indexPairCount)
            {
                var pairValue = vertexIndex2Description[indexPairCount];
                var vertexPair = pairValue.Split(new char[] { ',' });
                if (vertexPair.Length != 2)
                {
                    continue;
                }
                // The two numbers are swapped: the piece "3,5" becomes VertexIndexPair(5, 3).
                // int.Parse throws on text that is not an integer.
                vertexIndexPairArray.Append(new VertexIndexPair(int.Parse(vertexPair[1]), int.Parse(vertexPair[0])));
            }
            return vertexIndexPairArray;

        }

        /// <summary>
        /// Returns an empty map when the lists differ in length. Otherwise each parsed point is
        /// matched to the first Revit point that IsAlmostEqualTo finds equal. Parsed points with no
        /// match are left out of the map. Keys are the parsed indices, which are unique because
        /// each collector numbers its points consecutively.
        /// </summary>
        protected Dictionary<int, int> GetVertexIndexMap(List<System.Tuple<int, XYZ>> lsVALMEVIOIndexPoint, List<System.Tuple<int, XYZ>> lsRevitIndexPoint)
        {
            Dictionary<int, int> dicVertexIndexMap = new Dictionary<int, int>();
            if (lsVALMEVIOIndexPoint.Count != lsRevitIndexPoint.Count)
            {
                return dicVertexIndexMap;
            }
            foreach (var itemVALMEVIO in lsVALMEVIOIndexPoint)
            {
                foreach (var itemRevit in lsRevitIndexPoint)
                {
                    if (itemVALMEVIO.Item2.IsAlmostEqualTo(itemRevit.Item2))
                    {
                        dicVertexIndexMap.Add(itemVALMEVIO.Item1, itemRevit.Item1);
                        break;
                    }
                }
            }
            return dicVertexIndexMap;
        }
        #endregion

    }
}
