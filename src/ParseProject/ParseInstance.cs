/*
 * Turns Revit family instances into XML elements under the InterOpToVALMEVIO root node of
 * m_xmlDoc. Parse sends the whole list to ConvertUnknownFamily, which writes one UnknownFamily
 * element per element with its id and GGP strings. It then hands the elements that have GGP
 * strings to ParseFamily.ParseInstance.ConvertParameter. The category converters take a different
 * path: they filter by built-in category, write common attributes through
 * ConvertOneFamilyInstance, then add category-specific offsets, slope data, beam geometry or
 * section size. Every converter needs the root node to exist in m_xmlDoc before it is called, and
 * lengths pass through Utility.FeetTomm before they are written.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows;
using System.Xml;
using System.Collections.Generic;

namespace InterOpVALMEVIO.ParseProject
{
    /// <summary>
    /// Writes family instances into the InterOpToVALMEVIO root of the shared XML document. Each
    /// converter appends its own section element, so calling one twice yields two sections.
    /// </summary>
    public class ParseInstance
    {
        //是否开启拉坡支持
        public const bool kBRICKING_SUPPORT = true;

        /// <summary>
        /// Receives every section element written here; its document element must be named
        /// InterOpToVALMEVIO, otherwise SelectSingleNode returns null and the following AppendChild
        /// throws.
        /// </summary>
        private XmlDocument m_xmlDoc = null;
        /// <summary>
        /// Source model, read for parameters and geometry, passed to the Utility helpers and used
        /// by ConvertBeamSize to open family documents.
        /// </summary>
        private Document m_rvtDoc = null;

        /// <summary>
        /// Stores both references without checking them; nothing is read until a converter runs.
        /// </summary>
        public ParseInstance(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns true on every path, including after an exception, so failures show only through
        /// Utility.ShowError. An exception part-way through leaves the UnknownFamilys elements
        /// written so far in the document.
        /// </summary>
        public bool Parse(IList<Element> listFamilyInstance)
        {
            try
            {
                // Every element in the list, whatever its category and even if it is not a
                // FamilyInstance, ends up in the UnknownFamilys section.
                ConvertUnknownFamily(listFamilyInstance);
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }

            return true;
        }

        private void ConvertDoor(IList<Element> listFamilyInstance)
        {
            // An XPath without a leading slash is evaluated from the document node, so this finds
            // only a document element with this name.
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            // The section is appended before the loop, so an empty or all-filtered list still
            // leaves an empty Doors element.
            XmlElement xeleDoors = m_xmlDoc.CreateElement("Doors");
            xnIOToVALMEVIO.AppendChild(xeleDoors);
            foreach (Element element in listFamilyInstance)
            {
                // Elements that are not family instances are skipped without any output.
                FamilyInstance fi = element as FamilyInstance;
                if (null == fi)
                {
                    continue;
                }

                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Doors != fi.Category.Id.IntegerValue)
                {
                    continue;
                }

                XmlElement xeleDoor = m_xmlDoc.CreateElement("Door");
                xeleDoors.AppendChild(xeleDoor);

                // The common attributes are written first; hostId then reads fi.Host, so each door
                // reaching this line must have a host.
                ConvertOneFamilyInstance(fi, xeleDoor);
                xeleDoor.SetAttribute("hostId", fi.Host.Id.ToString());

                double pft = 0;
                // startOffSet is written only when the host offset parameter can be read;
                // otherwise the Door keeps just its common attributes and hostId.
                if (Utility.GetParameter(fi.Parameters, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, ref pft))
                {
                    xeleDoor.SetAttribute("startOffSet", Utility.Double2String(Utility.FeetTomm(pft)));    //门起点距墙起点距离
                }
            }
        }

        /// <summary>
        /// Follows the same steps as ConvertDoor, but filters on the windows category and writes
        /// Window elements under a Windows section.
        /// </summary>
        private void ConvertWindow(IList<Element> listFamilyInstance)
        {
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            XmlElement xeleWindows = m_xmlDoc.CreateElement("Windows");
            xnIOToVALMEVIO.AppendChild(xeleWindows);
            foreach (Element element in listFamilyInstance)
            {
                FamilyInstance fi = element as FamilyInstance;
                if (null == fi)
                {
                    continue;
                }

                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Windows != fi.Category.Id.IntegerValue)
                {
                    continue;
                }

                XmlElement xeleWindow = m_xmlDoc.CreateElement("Window");
                xeleWindows.AppendChild(xeleWindow);

                ConvertOneFamilyInstance(fi, xeleWindow);
                xeleWindow.SetAttribute("hostId", fi.Host.Id.ToString());

                double pft = 0;
                if (Utility.GetParameter(fi.Parameters, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, ref pft))
                {
                    // The offset is converted with FeetTomm and formatted with Double2String, as
                    // in the door case.
                    xeleWindow.SetAttribute("startOffSet", Utility.Double2String(Utility.FeetTomm(pft)));    //窗起点距墙起点距离
                }
            }
        }

        private void ConvertColumn(IList<Element> listFamilyInstance)
        {
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            XmlElement xeleColumns = m_xmlDoc.CreateElement("Columns");
            xnIOToVALMEVIO.AppendChild(xeleColumns);
            foreach (Element element in listFamilyInstance)
            {
                FamilyInstance fi = element as FamilyInstance;
                if (null == fi)
                {
                    continue;
                }

                // The category id is cast to the enum so that both column categories can be tested
                // against one value.
                BuiltInCategory bicCategory = (BuiltInCategory)fi.Category.Id.IntegerValue;
                // Architectural and structural columns are both accepted and written to the same
                // Columns section.
                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_Columns != (int)bicCategory
                    && (int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns != (int)bicCategory)
                {
                    continue;
                }

                XmlElement xeleColumn = m_xmlDoc.CreateElement("Column");
                xeleColumns.AppendChild(xeleColumn);

                // The Column element is already attached with its common attributes, so each
                // continue below leaves a Column that has only those attributes and no offsets,
                // slope data or topLevelId.
                ConvertOneFamilyInstance(fi, xeleColumn);

                //柱子特殊处理
                double startOffSetDouble = 0;
                double endOffSetDouble = 0;
                // Both level offsets must be readable before either attribute is written; a column
                // without the top offset gets neither attribute.
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, ref startOffSetDouble))
                {
                    continue;
                }
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, ref endOffSetDouble))
                {
                    continue;
                }
                xeleColumn.SetAttribute("startOffSet", Utility.Double2String(Utility.FeetTomm(startOffSetDouble)));
                xeleColumn.SetAttribute("endOffSet", Utility.Double2String(Utility.FeetTomm(endOffSetDouble)));

                int slopeType = 0;
                // A column without this parameter is left at the common attributes and offsets,
                // and gets no isSlope or topLevelId.
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM, ref slopeType))
                {
                    continue;
                }

                // 0 writes isSlope false, 1 or 2 writes true with geometry, and any other value
                // writes no isSlope but still reaches topLevelId.
                if (slopeType == 0)
                {
                    xeleColumn.SetAttribute("isSlope", "false");
                }
                else if (slopeType == 1 || slopeType == 2)
                {
                        xeleColumn.SetAttribute("isSlope", "true");
                        // Slanted columns are read through their location curve; the code relies
                        // on that location being a LocationCurve, since lc is dereferenced without
                        // a check.
                        LocationCurve lc = fi.Location as LocationCurve;
                        Line line = lc.Curve as Line;
                        // Only straight location curves get start, end and rotation; a slanted
                        // column on another curve type gets only isSlope true.
                        if (null != line)
                        {
                            xeleColumn.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(0))));
                            xeleColumn.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(1))));  
                            double rotation = 0;

                            // This is a return, not a continue: a missing slope angle ends the
                            // whole method, so this column gets no topLevelId and no later
                            // instance in the list is written.
                            if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.SLOPE_ANGLE, ref rotation))
                            {
                                return;
                            }
                            // The angle is written raw with ToString, without the FeetTomm
                            // conversion or Double2String formatting used for the lengths.
                            xeleColumn.SetAttribute("rotation", rotation.ToString());
                        }
                }
                // Reached by vertical and slanted columns alike, but only after both offsets and
                // the slant type were read.
                ElementId topLevelId = Utility.GetParameterId(fi.Parameters, BuiltInParameter.SCHEDULE_TOP_LEVEL_PARAM);
                xeleColumn.SetAttribute("topLevelId", topLevelId.ToString());
            }
        }

        /// <summary>
        /// Generic model instances get only the attributes written by ConvertOneFamilyInstance.
        /// </summary>
        private void ConvertGenericFamily(IList<Element> listFamilyInstance)
        {
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            XmlElement xeleGenericFamilys = m_xmlDoc.CreateElement("GenericFamilys");
            xnIOToVALMEVIO.AppendChild(xeleGenericFamilys);
            foreach (Element element in listFamilyInstance)
            {
                FamilyInstance fi = element as FamilyInstance;
                if (null == fi)
                {
                    continue;
                }

                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel != fi.Category.Id.IntegerValue)
                {
                    continue;
                }

                XmlElement xeleGenericFamily = m_xmlDoc.CreateElement("GenericFamily");
                xeleGenericFamilys.AppendChild(xeleGenericFamily);

                ConvertOneFamilyInstance(fi, xeleGenericFamily);
            }
        }

        /// <summary>
        /// No cast and no category filter, so each element gets exactly one UnknownFamily child in
        /// list order, carrying only its id plus whatever the helpers add.
        /// </summary>
        private void ConvertUnknownFamily(IList<Element> listFamilyInstance)
        {
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            XmlElement xeleGenericFamilys = m_xmlDoc.CreateElement("UnknownFamilys");
            xnIOToVALMEVIO.AppendChild(xeleGenericFamilys);

            foreach (Element element in listFamilyInstance)
            {
                XmlElement xmlElem = m_xmlDoc.CreateElement("UnknownFamily");
                xeleGenericFamilys.AppendChild(xmlElem);

                xmlElem.SetAttribute("id", element.Id.ToString());
                bool bHasGGPs;
                // WriteGGPStrings reports through bHasGGPs whether it found GGP strings; only then
                // is ParseFamily.ParseInstance.ConvertParameter called to add the element's
                // parameters to the same XML element.
                Utility.WriteGGPStrings(m_rvtDoc,m_xmlDoc, element, xmlElem, out bHasGGPs);
                //GDL处理
                if (bHasGGPs)
                    InterOpVALMEVIO.ParseFamily.ParseInstance.ConvertParameter(m_rvtDoc, element, xmlElem);
            }
        }


        private void ConvertBeam(IList<Element> listFamilyInstance)
        {
            XmlNode xnIOToVALMEVIO = m_xmlDoc.SelectSingleNode("InterOpToVALMEVIO");

            XmlElement xeleBeams = m_xmlDoc.CreateElement("Beams");
            xnIOToVALMEVIO.AppendChild(xeleBeams);
            foreach (Element element in listFamilyInstance)
            {
                FamilyInstance fi = element as FamilyInstance;
                if (null == fi)
                {
                    continue;
                }

                // Only the structural framing category is converted here.
                if ((int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming != fi.Category.Id.IntegerValue)
                {
                    continue;
                }

                XmlElement xeleBeam = m_xmlDoc.CreateElement("Beam");
                xeleBeams.AppendChild(xeleBeam);

                ConvertOneFamilyInstance(fi, xeleBeam);

                double startOffSetDouble = 0;
                double endOffSetDouble = 0;
                // All four parameters must be readable; the first one missing skips the rest of
                // this beam, including geometry and ConvertBeamSize, leaving a header-only Beam
                // element.
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.STRUCTURAL_BEAM_END_LEVEL_OFFSET_PARAM, ref startOffSetDouble))
                {
                    continue;
                }
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.STRUCTURAL_BEAM_END1_PERPENDICULAR_OFFSET_PARAM, ref endOffSetDouble))
                {
                    continue;
                }

                int yType = 0;
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.Y_AXIS_JUSTIFICATION, ref yType))
                {
                    continue;
                }

                double yOffset = 0;
                if (!Utility.GetParameter(fi.Parameters, BuiltInParameter.Y_AXIS_OFFSET_VALUE, ref yOffset))
                {
                    continue;
                }
                xeleBeam.SetAttribute("startOffSet", Utility.Double2String(Utility.FeetTomm(startOffSetDouble)));
                xeleBeam.SetAttribute("endOffSet", Utility.Double2String(Utility.FeetTomm(endOffSetDouble)));
                // The justification is an integer code; it is widened to double and formatted, not
                // converted to millimetres.
                xeleBeam.SetAttribute("yAxisAlignmentType", Utility.Double2String(yType));
                // Unlike the justification code, the offset is a length and is converted from
                // feet.
                xeleBeam.SetAttribute("yAxisOffset", Utility.Double2String(Utility.FeetTomm(yOffset)));


                // The location is assumed to be a LocationCurve; at most one of the two casts
                // below succeeds. A curve that is neither a line nor an arc gets no geometry
                // attributes but still gets its size.
                LocationCurve lc = fi.Location as LocationCurve;
                Arc arc = lc.Curve as Arc;
                Line line = lc.Curve as Line;
                if (null != line)
                {
                    xeleBeam.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(0))));
                    xeleBeam.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(line.GetEndPoint(1))));
                }
                else if (null != arc)
                {
                    xeleBeam.SetAttribute("center", Utility.Point2String(Utility.FeetTomm(arc.Center)));
                    // The normal is a unit direction, so it is formatted without the FeetTomm
                    // conversion.
                    xeleBeam.SetAttribute("normal", Utility.Point2String(arc.Normal));

                    // A bound arc is described by its centre, normal and two end points.
                    if (arc.IsBound)
                    {
                        xeleBeam.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(0))));
                        xeleBeam.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(1))));
                    }
                    else
                    {
                        // An unbound arc (a full circle) has no end points, so the radius and the
                        // in-plane axes xDir and yDir are written instead; the axes are directions
                        // and are not converted.
                        xeleBeam.SetAttribute("radius", Utility.Double2String(Utility.FeetTomm(arc.Radius)));
                        xeleBeam.SetAttribute("xDir", Utility.Point2String(arc.XDirection));
                        xeleBeam.SetAttribute("yDir", Utility.Point2String(arc.YDirection));
                    }
                }

                // Runs last for each beam, and only for beams that had all four parameters.
                ConvertBeamSize(fi, xeleBeam);

            }
        }

        /// <summary>
        /// Opens the instance's family as a separate document, finds the family type whose name
        /// equals the symbol name, and copies the values of parameters named exactly b and h into
        /// width and height. AsValueString gives display-formatted text, not the millimetre numbers
        /// used for the other attributes. Exceptions are shown and swallowed, so ConvertBeam goes
        /// on to the next beam, and finally closes the family document without saving.
        /// </summary>
        private void ConvertBeamSize(FamilyInstance fInstance, XmlElement eleBeam)
        {
            Document rvtDoc = null;
            try
            {
                rvtDoc = m_rvtDoc.EditFamily(fInstance.Symbol.Family);
                FamilyManager familyMgr = rvtDoc.FamilyManager;
                foreach (FamilyType familyType in familyMgr.Types)
                {
                    if (familyType.Name != fInstance.Symbol.Name)
                    {
                        continue;
                    }

                    foreach (FamilyParameter p in familyMgr.Parameters)
                    {
                        // Parameters with no value in this type are skipped, so width or height
                        // stays absent when b or h has no value.
                        if (!familyType.HasValue(p))
                        {
                            continue;
                        }
                        else if (@"b" == p.Definition.Name)
                        {
                            eleBeam.SetAttribute("width", familyType.AsValueString(p));
                        }
                        else if (@"h" == p.Definition.Name)
                        {
                            eleBeam.SetAttribute("height", familyType.AsValueString(p));
                        }

                    }

                }
            }
            catch (Exception e)
            {
                Utility.ShowError(e);
            }
            finally
            {
                if (null != rvtDoc)
                {
                    // Close(false) discards the family document, so reading the sizes leaves the
                    // family as it was.
                    rvtDoc.Close(false);
                }
            }
        }

        private void ConvertFloor(IList<Element> listFamilyInstance)
        {
            
        }

        /// <summary>
        /// Writes the attributes shared by every category converter: id, family name, type name,
        /// level, origin and the instance's basis axes.
        /// </summary>
        private void ConvertOneFamilyInstance(FamilyInstance fInstance, XmlElement xeleInstance)
        {
            xeleInstance.SetAttribute("id", fInstance.Id.ToString());
            xeleInstance.SetAttribute("fname", fInstance.Symbol.Family.Name);
            xeleInstance.SetAttribute("type", fInstance.Symbol.Name);

            ElementId levelId = Utility.GetParameterId(fInstance.Parameters, BuiltInParameter.FAMILY_LEVEL_PARAM);
            // The level is chosen by priority: the instance's own LevelId, then a host that is
            // itself a Level, then FAMILY_LEVEL_PARAM. If a host exists but is not a Level, the
            // parameter fallback is never tried and no levelId is written.
            if (ElementId.InvalidElementId != fInstance.LevelId)
            {
                xeleInstance.SetAttribute("levelId", fInstance.LevelId.ToString());
            }
            else if (null != fInstance.Host)
            {
                Level level = fInstance.Host as Level;
                if (null != level)
                {
                    xeleInstance.SetAttribute("levelId", level.Id.ToString());
                }
            }
            else if (null != levelId && ElementId.InvalidElementId != levelId)
            {
                xeleInstance.SetAttribute("levelId", levelId.ToString());
            }

            // Only point-based instances get an origin; curve-based ones such as beams get their
            // geometry from the caller.
            LocationPoint lo = fInstance.Location as LocationPoint;
            if (null != lo)
            {
                xeleInstance.SetAttribute("origin", Utility.Point2String(Utility.FeetTomm(lo.Point)));
            }


            // The basis vectors are directions, so they are written without the FeetTomm
            // conversion applied to points.
            Transform transform = fInstance.GetTransform();
            xeleInstance.SetAttribute("xAxis", Utility.Point2String(transform.BasisX));
            xeleInstance.SetAttribute("yAxis", Utility.Point2String(transform.BasisY));
            xeleInstance.SetAttribute("zAxis", Utility.Point2String(transform.BasisZ));


            #region 特殊内置属性:比例因子
            // Both documents and the target element go to Utility.ConvertInstanceSpecialParameter,
            // which adds its attributes directly to xeleInstance.
            Utility.ConvertInstanceSpecialParameter(m_xmlDoc, m_rvtDoc, fInstance, xeleInstance);
            #endregion


            #region 族GGElement属性
            {
                bool bHasGGPs;
                // The GGP flag is discarded here; unlike ConvertUnknownFamily, no parameter
                // conversion follows.
                Utility.WriteGGPStrings(m_rvtDoc,m_xmlDoc, fInstance, xeleInstance, out bHasGGPs);
            }
            #endregion

        }

        /// <summary>
        /// Builds the set on the first call and returns that same instance on every later call; it
        /// holds one category name.
        /// </summary>
        private static SortedSet<String> ExcludeBuiltInCategoryList()
        {
            if (m_ExcludeBuiltInCategoryList == null)
            {
                m_ExcludeBuiltInCategoryList = new SortedSet<String>();
                m_ExcludeBuiltInCategoryList.Add("OST_StairsRailingBaluster");
            }

            return m_ExcludeBuiltInCategoryList;
        }
        /// <summary>
        /// Static, so the one set is shared by every ParseInstance object.
        /// </summary>
        private static SortedSet<String> m_ExcludeBuiltInCategoryList = null;
    }

}
