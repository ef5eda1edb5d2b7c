/*
 * Exports every dimension, weak dimension and constraint in the Revit document into a Dimensions
 * element under the XML root. Each element becomes one Dimension child with its shape, value,
 * label and curve geometry, plus one Ref child per reference. Parse collects the elements and
 * precomputes which constraints need reversing, then hands each Dimension to ParseOneDimension.
 * That method writes attributes and delegates curve data to ParseDimCurve and references to
 * ParseReferenceObjects. Wall faces are also gathered, once each across all dimensions, into a
 * shared WallPlanarFaces element that Ref entries match through assistId. Lengths are written in
 * millimetres and directions unscaled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    /// <summary>
    /// Export the parameter which is bonded to the dimension
    /// </summary>
    public class ParseDimension
    {
        /// <summary>
        /// Target XML document; Parse returns false without doing anything when it is null.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Source Revit document, used to collect elements, resolve references to elements and
        /// build stable representation strings.
        /// </summary>
        private Autodesk.Revit.DB.Document m_rvtDoc = null;

        public ParseDimension(Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false only when there is no XML document. Any exception during export is
        /// reported through Utility.ShowError and true is still returned, so a partly filled
        /// Dimensions element may remain in the XML.
        /// </summary>
        public Boolean Parse()
        {
            if (null == m_xmlDoc)
                return false;
            //
            try
            {
                IList<Autodesk.Revit.DB.Element> listDims = GetDimensions();
                // The reverse lookup is built over the full list before any Dimension element is
                // written, because a constraint's flag depends on other dimensions that may come
                // later in the list.
                Dictionary<Autodesk.Revit.DB.Dimension, bool> dimNeedReverseDict = DimNeedReverseDict(listDims);
                //
                XmlNode node = Utility.GetRootNode(m_xmlDoc);

                XmlElement eleDimensions = m_xmlDoc.CreateElement("Dimensions");
                // The container is appended even when nothing is found, which leaves an empty
                // Dimensions element.
                node.AppendChild(eleDimensions);

                foreach (Autodesk.Revit.DB.Element e in listDims)
                {
                    Autodesk.Revit.DB.Dimension dim = e as Autodesk.Revit.DB.Dimension;
                    // The category filter can return elements that are not Dimension instances,
                    // and those are skipped here.
                    if (null == dim)
                        continue;
                    //
                    XmlElement eleDimension = m_xmlDoc.CreateElement("Dimension");
                    eleDimensions.AppendChild(eleDimension);

                    ParseOneDimension(dim, eleDimension, dimNeedReverseDict);
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
            return true;
        }

        /// <summary>
        /// Maps each constraint (OST_Constraints) that has exactly two references to a reverse
        /// flag. The flag becomes true when some ordinary dimension (OST_Dimensions) also has two
        /// references, both on the same element as the constraint's first reference. Example: a
        /// constraint on elements A and B and a dimension whose two refs both lie on A gives true.
        /// A dimension with both refs on B, or with one on A and one on B, leaves the flag false.
        /// Every constraint is compared with every dimension.
        /// </summary>
        private Dictionary<Autodesk.Revit.DB.Dimension, bool> DimNeedReverseDict(IList<Autodesk.Revit.DB.Element> listDimension)
        {
            Dictionary<Autodesk.Revit.DB.Dimension, bool> dimDic = new Dictionary<Autodesk.Revit.DB.Dimension, bool>();
            foreach (Autodesk.Revit.DB.Element e in listDimension)
            {
                Autodesk.Revit.DB.Dimension dim = e as Autodesk.Revit.DB.Dimension;
                if (null == dim)
                    continue;
                //
                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Constraints == dim.Category.Id.IntegerValue)
                {
                    Autodesk.Revit.DB.ReferenceArray refArray = dim.References;
                    if (null != refArray && 2 == refArray.Size) // if the dimension has two references
                    {
                        // The entry starts as false, so a constraint with no matching dimension
                        // still has a definite false in the map.
                        dimDic.Add(dim, false);
                        //
                        foreach (Autodesk.Revit.DB.Element em in listDimension)
                        {
                            Autodesk.Revit.DB.Dimension tmpDim = em as Autodesk.Revit.DB.Dimension;
                            if (null == tmpDim)
                                continue;
                            //
                            if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Dimensions == tmpDim.Category.Id.IntegerValue)
                            {
                                Autodesk.Revit.DB.ReferenceArray tmpRefArray = tmpDim.References;
                                if (null != tmpRefArray && 2 == tmpRefArray.Size)
                                {
                                    // Only dimensions measured between two references on one
                                    // single element are considered.
                                    if (tmpRefArray[0].ElementId != tmpRefArray[1].ElementId)
                                        continue;
                                    // Only the constraint's first reference is compared; a match
                                    // on its second reference does not set the flag.
                                    if (tmpRefArray[0].ElementId == refArray[0].ElementId)
                                        dimDic[dim] = true;
                                }
                                    
                            }
                        }
                    }
                }
            }
            return dimDic;
        }

        /// <summary>
        /// Returns the precomputed flag, or false for dimensions absent from the map, such as
        /// constraints without exactly two references.
        /// </summary>
        private bool CheckIfNeedReverse(Autodesk.Revit.DB.Dimension dim, Dictionary<Autodesk.Revit.DB.Dimension, bool> dimDic)
        {
            if (dimDic.ContainsKey(dim))
                return dimDic[dim];
            return false;
        }
    
        /// <summary>
        /// Returns the name of the family parameter labelling the dimension, or an empty string
        /// when there is none or the dimension is a weak dimension. When the label's definition is
        /// an InternalDefinition, its BuiltInParameter enum name is written to strBuiltInParameter.
        /// Otherwise that argument is left untouched, so callers pass it in already set to empty.
        /// </summary>
        private string GetParameterName(Autodesk.Revit.DB.Dimension dim, ref string strBuiltInParameter)
        {
            // Weak dimensions are answered before FamilyLabel is read at all.
            if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_WeakDims == dim.Category.Id.IntegerValue)
                return string.Empty;
            //
            Autodesk.Revit.DB.FamilyParameter fp = null;
            // Reading FamilyLabel can throw when no family parameter is associated; any exception
            // is swallowed and treated as no label.
            try
            {
                 fp = dim.FamilyLabel;
            }
            catch (Exception)
            { 
            }

            if (null != fp)
            {
                Autodesk.Revit.DB.InternalDefinition definition = fp.Definition as Autodesk.Revit.DB.InternalDefinition;
                if (null != definition)
                {
                    strBuiltInParameter = definition.BuiltInParameter.ToString();
                }
                return fp.Definition.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Keys of wall faces already written to WallPlanarFaces, formed as element id, colon and
        /// face token. The list lives as long as this instance, so a face shared by several
        /// dimensions is exported once.
        /// </summary>
        private IList<string> m_listWallPlanarFace = new List<string>();
        /// <summary>
        /// Writes one face element for a wall reference into the shared WallPlanarFaces node,
        /// creating that node under the root on first use. The face token is the second-to-last
        /// colon-separated part of the reference's stable representation. With parts t0:t1:t2:t3
        /// the token is t2, and fewer than three parts means nothing is written. Its only caller,
        /// GetReferenceOnWall, invokes it after the element is known to be a Wall with a
        /// PlanarFace.
        /// </summary>
        private void ConvertWallPlanarFace(Autodesk.Revit.DB.Reference reference)
        {
            string strStableRep = reference.ConvertToStableRepresentation(m_rvtDoc);
            char[] separator = { ':' };
            string[] splitArr = strStableRep.Split(separator);
            //
            if (null == splitArr || !(splitArr.Length > 2))
                return;
            //
            string strFaceID = (reference.ElementId).ToString() 
                            + ":"
                            + splitArr[splitArr.Length - 2];
            //
            if (m_listWallPlanarFace.Contains(strFaceID))
                return;
            //
            m_listWallPlanarFace.Add(strFaceID);
            //
            XmlNode eleRoot = Utility.GetRootNode(m_xmlDoc);
            // Looks for an existing WallPlanarFaces child of the root, so that all dimensions
            // share one container.
            XmlNode eleWallPlanarFaces = eleRoot.SelectSingleNode("WallPlanarFaces");
            if (null == eleWallPlanarFaces)
            {
                XmlNode nRoot = Utility.GetRootNode(m_xmlDoc);
                eleWallPlanarFaces = m_xmlDoc.CreateElement("WallPlanarFaces");
                nRoot.AppendChild(eleWallPlanarFaces);
            }
            //
            XmlElement eleFace = m_xmlDoc.CreateElement("face");
            eleFace.SetAttribute("id", (reference.ElementId).ToString());
            eleFace.SetAttribute("rep", splitArr[splitArr.Length - 2]);
            // assistId joins element id and token with no separator, unlike the dedup key. It
            // equals the assistId that GetReferenceOnWall writes on the Ref, which links the two.
            eleFace.SetAttribute("assistId", (reference.ElementId).ToString() + splitArr[splitArr.Length - 2]);
            eleWallPlanarFaces.AppendChild(eleFace);
            //
            Autodesk.Revit.DB.Wall refWall = m_rvtDoc.GetElement(reference) as Autodesk.Revit.DB.Wall;
            // The face element is already in the tree at this point, so when the geometry is not a
            // PlanarFace the face keeps only id, rep and assistId.
            Autodesk.Revit.DB.GeometryObject geo = refWall.GetGeometryObjectFromReference(reference);
            if (null != geo)
            {
                Autodesk.Revit.DB.PlanarFace wallPlanarFace = geo as Autodesk.Revit.DB.PlanarFace;
                if (null != wallPlanarFace)
                {
                    Autodesk.Revit.DB.XYZ origin = wallPlanarFace.Origin;
                    Autodesk.Revit.DB.XYZ normal = Utility.GetNormal(wallPlanarFace);
                    // The origin is scaled from feet to millimetres; the normal is a direction and
                    // is written unscaled.
                    eleFace.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(origin)));
                    eleFace.SetAttribute("normal", Utility.Point2String(normal));
                }
            }
        }

        /// <summary>
        /// Collects every element in the document whose category is dimensions, weak dimensions or
        /// constraints, joined with a logical OR filter. The result is not restricted to the
        /// Dimension class.
        /// </summary>
        private IList<Autodesk.Revit.DB.Element> GetDimensions()
        { 
            Autodesk.Revit.DB.ElementCategoryFilter dimFilter = new Autodesk.Revit.DB.ElementCategoryFilter(Autodesk.Revit.DB.BuiltInCategory.OST_Dimensions);
            Autodesk.Revit.DB.ElementCategoryFilter weakdimFilter = new Autodesk.Revit.DB.ElementCategoryFilter(Autodesk.Revit.DB.BuiltInCategory.OST_WeakDims);
            Autodesk.Revit.DB.ElementCategoryFilter constraintFilter = new Autodesk.Revit.DB.ElementCategoryFilter(Autodesk.Revit.DB.BuiltInCategory.OST_Constraints);
            //
            IList<Autodesk.Revit.DB.ElementFilter> listFilter = new List<Autodesk.Revit.DB.ElementFilter>();
            listFilter.Add(dimFilter);
            listFilter.Add(weakdimFilter);
            listFilter.Add(constraintFilter);
            //
            Autodesk.Revit.DB.LogicalOrFilter orFilter = new Autodesk.Revit.DB.LogicalOrFilter(listFilter);
            Autodesk.Revit.DB.FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(m_rvtDoc);
            IList<Autodesk.Revit.DB.Element> listDimensions = collector.WherePasses(orFilter).ToElements();

            return listDimensions;
        }

        /// <summary>
        /// Fills one Dimension element, and the order of steps matters. ParseDimCurve must run
        /// before ParseReferenceObjects, because GetReferenceOnDimCurve may overwrite the start and
        /// end written for arc curves. The category attribute must be set before the final check
        /// that may rename it.
        /// </summary>
        private void ParseOneDimension(Autodesk.Revit.DB.Dimension dim, XmlElement eleDimension, Dictionary<Autodesk.Revit.DB.Dimension, bool> dimDict)
        {
            eleDimension.SetAttribute("name", dim.Name);
            eleDimension.SetAttribute("id", dim.Id.ToString());
            eleDimension.SetAttribute("type", dim.GetType().Name);
            eleDimension.SetAttribute("categoryId", dim.Category.Id.ToString());
            // The category's integer id is cast to BuiltInCategory and its enum name stored, e.g.
            // OST_WeakDims. The end of this method compares against that text.
            eleDimension.SetAttribute("category", ((Autodesk.Revit.DB.BuiltInCategory)dim.Category.Id.IntegerValue).ToString());
            eleDimension.SetAttribute("dimShape", dim.DimensionShape.ToString());
            //
            try
            {
                // FamilyLabel is read twice here. Only Revit's InvalidOperationException is
                // caught, whereas GetParameterName swallows any exception.
                if (null != dim.FamilyLabel)
                    eleDimension.SetAttribute("isReporting", dim.FamilyLabel.IsReporting.ToString());
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                //does nothing as no associated family parameter.
            }
            //
            if (Autodesk.Revit.DB.DimensionShape.Linear != dim.DimensionShape || dim.Segments.Size < 2)
            {
                //the locked feature only works on dimension segment, so do not export anything for the main dimension
                eleDimension.SetAttribute("locked", dim.IsLocked.ToString());
            }
            //
            if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Constraints == dim.Category.Id.IntegerValue)
            {// need reverse if user selected the reference in a reverse direction
                // Constraints absent from the map, i.e. those without exactly two references,
                // report False.
                eleDimension.SetAttribute("needReverse", CheckIfNeedReverse(dim, dimDict).ToString());
            }
            //
            ParseDimCurve(dim, eleDimension);
            //
            eleDimension.SetAttribute("segments", dim.NumberOfSegments.ToString());
            eleDimension.SetAttribute("segsEqual", dim.AreSegmentsEqual.ToString());
            // Value
            if (dim.Value.HasValue)
            {
                // A value exists only when HasValue is true. Linear, diameter and radial values
                // are lengths in feet converted to millimetres, and every other shape is written
                // as the raw number without conversion. The label and built-in parameter below sit
                // inside this branch, so a dimension without a value never gets paramLabel or
                // builtInParameter.
                if (Autodesk.Revit.DB.DimensionShape.Linear == dim.DimensionShape)
                    eleDimension.SetAttribute("paramValue", Utility.Double2String(Utility.FeetTomm(dim.Value.Value))); // Length in Feet
                else if (Autodesk.Revit.DB.DimensionShape.Diameter == dim.DimensionShape
                    || Autodesk.Revit.DB.DimensionShape.Radial == dim.DimensionShape)
                    eleDimension.SetAttribute("paramValue", Utility.Double2String(Utility.FeetTomm(dim.Value.Value))); // Length in Feet                    
                else
                    eleDimension.SetAttribute("paramValue", Utility.Double2String(dim.Value.Value)); // Angular
                //
                string strBuiltInParameter = string.Empty;
                // strBuiltInParameter starts empty and is replaced only when the label's
                // definition is an InternalDefinition. The empty check below therefore decides
                // whether builtInParameter is written.
                string strParameterLabel = GetParameterName(dim, ref strBuiltInParameter);
                if (string.Empty != strParameterLabel)
                {
                    eleDimension.SetAttribute("paramLabel", strParameterLabel);
                }
                //
                if (string.Empty != strBuiltInParameter)
                {
                    eleDimension.SetAttribute("builtInParameter", strBuiltInParameter);
                }
            }
            //
            if (null != dim.View)
            {
                // View axes are directions and are written unscaled; sketchPlaneId is added only
                // when the view has a sketch plane.
                eleDimension.SetAttribute("rightDirection", Utility.Point2String(dim.View.RightDirection));
                eleDimension.SetAttribute("upDirection", Utility.Point2String(dim.View.UpDirection));
                //
                if (null != dim.View.SketchPlane)
                    eleDimension.SetAttribute("sketchPlaneId", dim.View.SketchPlane.Id.ToString());
            }
            //
            Boolean isAllRefModelLine = true;
            // With a null reference array nothing more is written and the category rename below is
            // skipped.
            if (!ParseReferenceObjects(dim, eleDimension, ref isAllRefModelLine))
                return;
            //
            if (isAllRefModelLine)
            {
                // A weak dimension whose referenced elements are all ModelLine is relabelled as an
                // ordinary dimension in the export. With an empty reference array the flag stays
                // true, so the rename applies as well.
                if ("OST_WeakDims" == eleDimension.GetAttribute("category"))
                {
                    eleDimension.SetAttribute("category", "OST_Dimensions");
                }
            }
        }
        
        /// <summary>
        /// Writes the dimension line. A bound curve gives start and end points in millimetres. An
        /// unbound Line gives origin and direction, and an unbound Arc gives center, normal, X and
        /// Y directions and radius, with positions and radius in millimetres. A null curve, or an
        /// unbound curve of any other type, writes nothing.
        /// </summary>
        private void ParseDimCurve(Autodesk.Revit.DB.Dimension dim, XmlElement eleDimension)
        {
            Autodesk.Revit.DB.Curve curve = dim.Curve;
            if (null != curve && curve.IsBound)
            {
                Autodesk.Revit.DB.XYZ startPt = curve.GetEndPoint(0); // Length in Feet
                Autodesk.Revit.DB.XYZ endPt = curve.GetEndPoint(1);

                //
                eleDimension.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(startPt)));
                eleDimension.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(endPt)));
            }
            else if (null != curve)
            {
                // curveUnbound is the same curve as above, read again from the dimension.
                Autodesk.Revit.DB.Curve curveUnbound = dim.Curve;
                Autodesk.Revit.DB.Line ln = curveUnbound as Autodesk.Revit.DB.Line;
                Autodesk.Revit.DB.Arc arc = curveUnbound as Autodesk.Revit.DB.Arc;

                if (null != ln)
                {
                    Autodesk.Revit.DB.XYZ direction = ln.Direction; // Length in Feet

                    // 
                    eleDimension.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm((ln.Origin))));
                    eleDimension.SetAttribute("dir", Utility.Point2String(direction));
                }
                else if (null != arc)
                {
                    Autodesk.Revit.DB.XYZ arc_Normal = arc.Normal;
                    Autodesk.Revit.DB.XYZ arc_Xdir = arc.XDirection;
                    Autodesk.Revit.DB.XYZ arc_Ydir = arc.YDirection;

                    //
                    eleDimension.SetAttribute("center", Utility.Point2String(Utility.FeetTomm(arc.Center)));
                    eleDimension.SetAttribute("normal", Utility.Point2String(arc_Normal));
                    eleDimension.SetAttribute("dirX", Utility.Point2String(arc_Xdir));
                    eleDimension.SetAttribute("dirY", Utility.Point2String(arc_Ydir));
                    eleDimension.SetAttribute("radius", Utility.Double2String(Utility.FeetTomm(arc.Radius))); // Length in Feet
                }
            }
        }

        /// <summary>
        /// Appends one Ref child per reference with its element id and runtime class name, then
        /// passes the reference to the four reference helpers. Each helper checks the element kind
        /// itself and does nothing for other kinds. Returns false only when the dimension has no
        /// reference array. isAllRefModelLine ends true only if every referenced element's class
        /// name is exactly ModelLine.
        /// </summary>
        private Boolean ParseReferenceObjects(Autodesk.Revit.DB.Dimension dim, XmlElement eleDimension, ref Boolean isAllRefModelLine)
        {
            Autodesk.Revit.DB.ReferenceArray referenceArray = dim.References;
            if (null == referenceArray)
                return false;
            // 
            int index = 0;
            isAllRefModelLine = true;
            //
            foreach (Autodesk.Revit.DB.Reference r in referenceArray)
            {
                XmlElement eleRef = m_xmlDoc.CreateElement("Ref");
                eleRef.SetAttribute("id", r.ElementId.ToString());
                eleDimension.AppendChild(eleRef);

                Autodesk.Revit.DB.Element refEle = m_rvtDoc.GetElement(r);
                // The type attribute holds the runtime class name, which is the same text used for
                // the ModelLine test below.
                eleRef.SetAttribute("type", refEle.GetType().Name);
                if ("ModelLine" != refEle.GetType().Name)
                {
                    isAllRefModelLine = false;
                }

                // GetReferenceOnModelCurve, GetReferenceOnForm and GetReferenceOnWall write on the
                // Ref, while GetReferenceOnDimCurve writes on the Dimension element.
                GetReferenceOnModelCurve(r, eleRef);
                // index is shared across this dimension's references and counts arc points already
                // produced, so the first becomes start and the second end.
                GetReferenceOnDimCurve(dim, eleDimension, refEle, ref index);
                GetReferenceOnForm(r, eleRef);
                GetReferenceOnWall(r, eleRef);
            }
            //
            return true;
        }

        /// <summary>
        /// Sets refPoint to the model-curve point that the reference picks out. A match is accepted
        /// by object identity or by identical stable representation strings, since two Reference
        /// objects for one point can be distinct objects. A ModelLine is tested against endpoint 0,
        /// then endpoint 1. A ModelArc is tested against its endpoints only when bound, then
        /// against its center point reference, which also covers full circles. No match leaves
        /// refPoint unset.
        /// </summary>
        private void GetReferenceOnModelCurve(Autodesk.Revit.DB.Reference reference, XmlElement eleRef)
        {
            Autodesk.Revit.DB.Element e = m_rvtDoc.GetElement(reference);
            Autodesk.Revit.DB.ModelLine ml = e as Autodesk.Revit.DB.ModelLine;
            Autodesk.Revit.DB.ModelArc ma = e as Autodesk.Revit.DB.ModelArc;
            //
            if (null != ml)
            {
                if (ml.GeometryCurve.GetEndPointReference(0) == reference
                    || ml.GeometryCurve.GetEndPointReference(0).ConvertToStableRepresentation(m_rvtDoc) == reference.ConvertToStableRepresentation(m_rvtDoc))
                {
                    eleRef.SetAttribute("refPoint", Utility.Point2String(Utility.FeetTomm(ml.GeometryCurve.GetEndPoint(0))));
                }
                else if (ml.GeometryCurve.GetEndPointReference(1) == reference
                    || ml.GeometryCurve.GetEndPointReference(1).ConvertToStableRepresentation(m_rvtDoc) == reference.ConvertToStableRepresentation(m_rvtDoc))
                {
                    eleRef.SetAttribute("refPoint", Utility.Point2String(Utility.FeetTomm(ml.GeometryCurve.GetEndPoint(1))));
                }
            }
            else if (null != ma)
            {
                if (ma.GeometryCurve.IsBound && (ma.GeometryCurve.GetEndPointReference(0) == reference
                    || ma.GeometryCurve.GetEndPointReference(0).ConvertToStableRepresentation(m_rvtDoc) == reference.ConvertToStableRepresentation(m_rvtDoc)))
                {
                    eleRef.SetAttribute("refPoint", Utility.Point2String(Utility.FeetTomm(ma.GeometryCurve.GetEndPoint(0))));
                }
                else if (ma.GeometryCurve.IsBound && (ma.GeometryCurve.GetEndPointReference(1) == reference
                    || ma.GeometryCurve.GetEndPointReference(1).ConvertToStableRepresentation(m_rvtDoc) == reference.ConvertToStableRepresentation(m_rvtDoc)))
                {
                    eleRef.SetAttribute("refPoint", Utility.Point2String(Utility.FeetTomm(ma.GeometryCurve.GetEndPoint(1))));
                }
                // this condition is for circle arc
                else if (ma.CenterPointReference == reference
                    || ma.CenterPointReference.ConvertToStableRepresentation(m_rvtDoc) == reference.ConvertToStableRepresentation(m_rvtDoc))
                {
                    Autodesk.Revit.DB.Arc arc = ma.GeometryCurve as Autodesk.Revit.DB.Arc;
                    eleRef.SetAttribute("refPoint", Utility.Point2String(Utility.FeetTomm(arc.Center)));
                }
            }
        }

        /// <summary>
        /// For an arc dimension whose reference is a ModelLine with a Line curve, computes a point
        /// on the arc. It moves the radius (mm) from the centre along the line direction when the
        /// line's origin coincides with the centre, and against it otherwise. Example: centre
        /// (0,0,0), radius 500 mm and direction (1,0,0) give (500,0,0) with the origin at the
        /// centre, else (-500,0,0). The first such point becomes start and the second end.
        /// </summary>
        private void GetReferenceOnDimCurve(Autodesk.Revit.DB.Dimension dim, XmlElement eleDimension, Autodesk.Revit.DB.Element refEle, ref int index)
        {
            Autodesk.Revit.DB.ModelLine ml = refEle as Autodesk.Revit.DB.ModelLine;
            // this is trick, for the dimension which is driven by two ModelLines, when the two ModelLines is parallel,
            // the dimension will not have start or end attribute, however, in gbxml, we need export the start and end, we
            // can get the start and end from ModelLine.
            Autodesk.Revit.DB.Curve crvv = dim.Curve;
            if (null != crvv)
            {
                Autodesk.Revit.DB.Arc arc = crvv as Autodesk.Revit.DB.Arc;
                if (null != arc)
                {
                    if (null != ml)
                    {
                        Autodesk.Revit.DB.Line line = ml.GeometryCurve as Autodesk.Revit.DB.Line;
                        if (null != line)
                        {
                            Autodesk.Revit.DB.XYZ probableP = Utility.FeetTomm(line.Origin);
                            Autodesk.Revit.DB.XYZ arcCenter = Utility.FeetTomm(arc.Center);
                            Autodesk.Revit.DB.XYZ lineDir = line.Direction;

                            Autodesk.Revit.DB.XYZ refP;
                            if (arcCenter.IsAlmostEqualTo(probableP))
                                refP = arcCenter + lineDir * Utility.FeetTomm(arc.Radius);
                            else
                                refP = arcCenter - lineDir * Utility.FeetTomm(arc.Radius);
                            //
                            if (0 == index)
                            {
                                eleDimension.SetAttribute("start", Utility.Point2String(refP));
                            }
                            else if (1 == index)
                            {
                                eleDimension.SetAttribute("end", Utility.Point2String(refP));
                            }
                            // index advances only for references that produced a point, so
                            // references that do not qualify do not shift start and end. A third
                            // point is counted but written nowhere.
                            ++index;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes face data on the Ref for a GenericForm, or otherwise for any CombinableElement.
        /// It writes the rep token, the second-to-last colon-separated part of the stable
        /// representation, only when there are more than two parts. When the referenced geometry is
        /// a PlanarFace it adds origin in millimetres, normal and X vector. Both branches run the
        /// same steps on their own element.
        /// </summary>
        private void GetReferenceOnForm(Autodesk.Revit.DB.Reference reference, XmlElement eleRef)
        {
            Autodesk.Revit.DB.Element e = m_rvtDoc.GetElement(reference);
            Autodesk.Revit.DB.GenericForm form = e as Autodesk.Revit.DB.GenericForm;
            if (null != form)
            {
                String strStableRep = reference.ConvertToStableRepresentation(m_rvtDoc);
                char[] separator = { ':' };
                string[] splitArr = strStableRep.Split(separator);
                if (null != splitArr && splitArr.Length > 2)
                {
                    eleRef.SetAttribute("rep", splitArr[splitArr.Length - 2]);
                }
                //
                Autodesk.Revit.DB.GeometryObject geo = form.GetGeometryObjectFromReference(reference);
                if (null != geo)
                {
                    Autodesk.Revit.DB.PlanarFace formPlanarFace = geo as Autodesk.Revit.DB.PlanarFace;
                    if (null != formPlanarFace)
                    {
                        Autodesk.Revit.DB.XYZ origin = formPlanarFace.Origin;
                        Autodesk.Revit.DB.XYZ normal = Utility.GetNormal(formPlanarFace);
                        Autodesk.Revit.DB.XYZ vector = Utility.GetPlanarFaceXVector(formPlanarFace);

                        //
                        eleRef.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(origin)));
                        eleRef.SetAttribute("normal", Utility.Point2String(normal));
                        eleRef.SetAttribute("vector", Utility.Point2String(vector));
                    }
                }
            }
            else
            {
                // Reached only when the element is not a GenericForm, so a form never gets its
                // data written twice.
                Autodesk.Revit.DB.CombinableElement combElement = e as Autodesk.Revit.DB.CombinableElement;
                if (null != combElement)
                {
                    String strStableRep = reference.ConvertToStableRepresentation(m_rvtDoc);
                    char[] separator = { ':' };
                    string[] splitArr = strStableRep.Split(separator);
                    if (null != splitArr && splitArr.Length > 2)
                    {
                        eleRef.SetAttribute("rep", splitArr[splitArr.Length - 2]);
                    }
                    //
                    Autodesk.Revit.DB.GeometryObject geo = combElement.GetGeometryObjectFromReference(reference);
                    if (null != geo)
                    {
                        Autodesk.Revit.DB.PlanarFace combElementPlanarFace = geo as Autodesk.Revit.DB.PlanarFace;
                        if (null != combElementPlanarFace)
                        {
                            Autodesk.Revit.DB.XYZ origin = combElementPlanarFace.Origin;
                            Autodesk.Revit.DB.XYZ normal = Utility.GetNormal(combElementPlanarFace);
                            Autodesk.Revit.DB.XYZ vector = Utility.GetPlanarFaceXVector(combElementPlanarFace);

                            //
                            eleRef.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(origin)));
                            eleRef.SetAttribute("normal", Utility.Point2String(normal));
                            eleRef.SetAttribute("vector", Utility.Point2String(vector));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a Wall, writes rep on the Ref. For a planar face it also writes origin in
        /// millimetres, normal and assistId, then registers the face in WallPlanarFaces through
        /// ConvertWallPlanarFace.
        /// </summary>
        private void GetReferenceOnWall(Autodesk.Revit.DB.Reference reference, XmlElement eleRef)
        {
            Autodesk.Revit.DB.Element e = m_rvtDoc.GetElement(reference);
            Autodesk.Revit.DB.Wall wall = e as Autodesk.Revit.DB.Wall;
            if (null != wall)
            {
                String strStableRep = reference.ConvertToStableRepresentation(m_rvtDoc);
                char[] separator = { ':' };
                string[] splitArr = strStableRep.Split(separator);
                if (null != splitArr && splitArr.Length > 2)
                {
                    eleRef.SetAttribute("rep", splitArr[splitArr.Length - 2]);
                }
                //
                Autodesk.Revit.DB.GeometryObject geo = wall.GetGeometryObjectFromReference(reference);
                if (null != geo)
                {
                    Autodesk.Revit.DB.PlanarFace wallPlanarFace = geo as Autodesk.Revit.DB.PlanarFace;
                    if (null != wallPlanarFace)
                    {
                        Autodesk.Revit.DB.XYZ origin = wallPlanarFace.Origin;
                        Autodesk.Revit.DB.XYZ normal = Utility.GetNormal(wallPlanarFace);
                        eleRef.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(origin)));
                        eleRef.SetAttribute("normal", Utility.Point2String(normal));
                        // Same element id plus token text as the face entry's assistId, so the Ref
                        // can be joined to its WallPlanarFaces face.
                        eleRef.SetAttribute("assistId", (reference.ElementId).ToString() + splitArr[splitArr.Length - 2]);
                        //
                        ConvertWallPlanarFace(reference);
                    }
                }
            }
        }
    }
}
