/*
 * Holds a Revit document and a target XmlDocument and writes parts of swept generic forms into the
 * XML. Profile loops become "Profile" elements filled by the ParseProfileCurve writers, and path
 * sketches go through ParsePathCurve. Profile families become "ProfileFamily" elements, and each
 * distinct profile id is also listed once in a shared "ProfileFamilyInstances" section under the
 * XML root node. Two flags, set through the setters before ConvertProfileFamily is called, decide
 * whether a profile's type name is read by opening the profile family for editing or is taken from
 * the symbol's own name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.ParseFamily
{
    /// <summary>
    /// All GeneralForm should inherit from this class. 
    /// Implementing Convert2XML function to convert revit GenericForm to xml element.
    /// </summary>
    public class ParseGeneralForm
    {
        /// <summary>
        /// The xml document.
        /// </summary>
        protected XmlDocument m_xmlDoc = null;

        /// <summary>
        /// The current revit document.
        /// </summary>
        protected Document m_rvtDoc = null;

        /// <summary>
        /// Together with m_bIsHoldDimension, this picks the branch in both ConvertProfileFamily
        /// overloads. Only true here with false there opens the profile family document. With both
        /// defaults true, the symbol-name branch is used.
        /// </summary>
        private bool m_bIsFromFamily = true;

        /// <summary>
        /// Read only in the same combined test as m_bIsFromFamily. A true value always sends
        /// ConvertProfileFamily to the symbol-name branch.
        /// </summary>
        private bool m_bIsHoldDimension = true;

        /// <summary>
        /// Stores the two documents as given, with no null check. Every later method reads them, so
        /// a null document fails at its first use. The constructor is protected, so only derived
        /// classes can create instances.
        /// </summary>
        protected ParseGeneralForm(Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Affects only ConvertProfileFamily calls made after it. Elements already written are not
        /// revisited.
        /// </summary>
        public void SetIsFromFamily(bool bIsFromFamily)
        {
            m_bIsFromFamily = bIsFromFamily;
        }

        /// <summary>
        /// Like SetIsFromFamily, this is read only at the branch inside ConvertProfileFamily.
        /// </summary>
        public void SetIsHoldDimension(bool bIsHoldDimension)
        {
            m_bIsHoldDimension = bIsHoldDimension;
        }

        /// <summary>
        /// Convert profile to XML element
        /// </summary>
        /// <param name="profileArrArray"></param>
        /// <param name="eleForm"></param>
        protected void ConvertProfile(CurveArrArray profileArrArray, XmlElement eleForm)
        {
            List<ElementId> curveElementIdList = new List<ElementId>();

            // The outer array holds one entry per loop. Each entry is expected to be a CurveArray.
            IEnumerator iter = profileArrArray.GetEnumerator();

            while (iter.MoveNext())
            {
                CurveArray profileArray = iter.Current as CurveArray;
                // Entries that do not cast to CurveArray are skipped without output.
                if (null == profileArray)
                {
                    continue;
                }
                // Loops with zero or one curve produce no Profile element at all. For example, a
                // loop of one closed circle is dropped, while a rectangle of four lines is kept.
                if (profileArray.Size < 2)
                    continue; // add temporarily for the case of GenericArch.rfa.
                // One Profile element is created per kept loop, in enumeration order. It is
                // appended before its curves are written into it.
                XmlElement profileArrayElement = m_xmlDoc.CreateElement("Profile");
                eleForm.AppendChild(profileArrayElement);

                IEnumerator iter_curve = profileArray.GetEnumerator();

                while (iter_curve.MoveNext())
                {
                    Curve profile = iter_curve.Current as Curve;

                    // The curve must carry a Reference that resolves to an element of m_rvtDoc. If
                    // GetElement finds nothing, the Id access throws and the rest of the
                    // conversion stops.
                    ElementId curveElementId = m_rvtDoc.GetElement(profile.Reference).Id;
                    curveElementIdList.Add(curveElementId);

                    // Every curve is handed to all five ParseProfileCurve writers in this fixed
                    // order. Whatever each one adds lands in the Profile element in that same
                    // order.
                    ParseProfileCurve.ProfileLine2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileArc2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileEllipse2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileNurbSpline2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileHermiteSpline2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);
                }
            }
        }

        /// <summary>
        /// Parse the path curves
        /// </summary>
        /// <param name="eleForm"></param>
        /// <param name="genericForm"></param>
        protected void ConvertPath(XmlElement eleForm, GenericForm genericForm)
        {
            //
            // For sweep/sweptblend
            //
            // 1. Parse the 2D path
            // 2. Parse the 3D path

            Sweep sweep = genericForm as Sweep;
            // Both casts use 'as', so a form that is neither a Sweep nor a SweptBlend writes
            // nothing.
            SweptBlend sweptBlend = genericForm as SweptBlend;

            // Sweep is tested first, so its branch wins whenever the form casts to Sweep.
            if (null != sweep)
            {
                // The 2D path sketch is written before the 3D path, which fixes the order of their
                // output inside eleForm.
                ParsePathCurve.Convert2DPath(m_rvtDoc, m_xmlDoc, eleForm, sweep.PathSketch);
                ParsePathCurve.Convert3DPath(m_rvtDoc, m_xmlDoc, eleForm, sweep.Path3d);
            }
            else if (null != sweptBlend)
            {
                ParsePathCurve.Convert2DPath(m_rvtDoc, m_xmlDoc, eleForm, sweptBlend.PathSketch);
                // For a swept blend the 3D path comes from SelectedPath, whereas a sweep uses
                // Path3d.
                ParsePathCurve.Convert3DPath(m_rvtDoc, m_xmlDoc, eleForm, sweptBlend.SelectedPath);
            }

        }

        /// <summary>
        ///  Convert profile curve to xml element
        /// </summary>
        /// <param name="profileArrArray">The profile curve arrays.</param>
        /// <param name="sketchName">The profile sketch name, eg: topProfileId, bottomProfileId, profileSketchId</param>
        /// <param name="sketchValue">The profile sketch value.</param>
        /// <param name="eleForm">The element which is going to accept the xml nodes generated by profile curve.</param>
        protected void ConvertProfile(CurveArrArray profileArrArray, string sketchName, string sketchValue, XmlElement eleForm)
        {
            List<ElementId> curveElementIdList = new List<ElementId>();

            IEnumerator iter = profileArrArray.GetEnumerator();

            while (iter.MoveNext())
            {
                CurveArray profileArray = iter.Current as CurveArray;
                if (null == profileArray)
                {
                    continue;
                }
                // This uses the same rules as the other ConvertProfile overload: non-CurveArray
                // entries and loops with fewer than two curves are skipped.
                if (profileArray.Size < 2)
                    continue; // add temporarily for the case of GenericArch.rfa.
                XmlElement profileArrayElement = m_xmlDoc.CreateElement("Profile");
                eleForm.AppendChild(profileArrayElement);
                // Every Profile element from this call gets the same attribute pair. For example,
                // sketchName "topProfileId" marks all loops as belonging to that sketch id.
                profileArrayElement.SetAttribute(sketchName, sketchValue);
                IEnumerator iter_curve = profileArray.GetEnumerator();

                while (iter_curve.MoveNext())
                {
                    Curve profile = iter_curve.Current as Curve;

                    // As in the other overload, an unresolvable curve reference makes this Id
                    // lookup fail.
                    ElementId curveElementId = m_rvtDoc.GetElement(profile.Reference).Id;
                    curveElementIdList.Add(curveElementId);

                    ParseProfileCurve.ProfileLine2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileArc2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileEllipse2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileNurbSpline2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);

                    ParseProfileCurve.ProfileHermiteSpline2Xml(m_rvtDoc, m_xmlDoc, profile, profileArrayElement);
                }
            }
        }


        /// <summary>
        /// Convert profile family in sweep
        /// </summary>
        /// <param name="eleSweep"></param>
        /// <param name="sweep"></param>
        protected void ConvertProfileFamily(XmlElement eleSweep, Sweep sweep)
        {
            // The sweep records an invalid sketch id, written as ElementId's string form, because
            // its profile comes from a family symbol here.
            eleSweep.SetAttribute("profileSketchId", ElementId.InvalidElementId.ToString());

            // Create ProfileFamily element at first.
            XmlElement eleProfileFamily = m_xmlDoc.CreateElement("ProfileFamily");
            // A new ProfileFamily child is appended on each call, so calling this twice for the
            // same sweep leaves two.
            eleSweep.AppendChild(eleProfileFamily);
            // Values are written with default ToString. Booleans come out as "True"/"False", and
            // doubles follow the current culture's decimal separator.
            eleProfileFamily.SetAttribute("profileId", sweep.ProfileSymbol.Profile.Id.ToString());
            eleProfileFamily.SetAttribute("angle", sweep.ProfileSymbol.Angle.ToString());
            eleProfileFamily.SetAttribute("isFlipped", sweep.ProfileSymbol.IsFlipped.ToString());
            eleProfileFamily.SetAttribute("xOffset", sweep.ProfileSymbol.XOffset.ToString());
            eleProfileFamily.SetAttribute("yOffset", sweep.ProfileSymbol.YOffset.ToString());

            // In the first branch the profile family is opened to read its current type name. In
            // the second, the symbol's Name is used as the type name. Both branches add to the
            // root-level ProfileFamilyInstances list, deduplicated by profile id.
            if (m_bIsFromFamily && !m_bIsHoldDimension)
            {
                Write2ProfileInstance(sweep);
            }
            else
            {
                // The profile family should be parsed.
                Write2ProfileInstance(sweep.ProfileSymbol.Profile.Name,
                                    sweep.ProfileSymbol.Profile.Id.ToString(),
                                    sweep.ProfileSymbol.Profile.Family.Name);
            }
        }

        /// <summary>
        /// Convert profile family in sweptblend
        /// </summary>
        /// <param name="eleSweptBlend"></param>
        /// <param name="profileSymbol"></param>
        /// <param name="nodeName"></param>
        protected void ConvertProfileFamily(XmlElement eleSweptBlend, FamilySymbolProfile profileSymbol, string nodeName)
        {
            FamilySymbol profile = profileSymbol.Profile;

            // The ProfileFamilys container is created on the first call for a swept blend and
            // reused afterwards. A top and a bottom profile therefore end up as siblings under one
            // container.
            XmlNodeList nodeList_ProfileFamilys = eleSweptBlend.SelectNodes("ProfileFamilys");
            XmlElement eleProfileFamilys = null;
            if (nodeList_ProfileFamilys.Count == 0)
            {
                eleProfileFamilys = m_xmlDoc.CreateElement("ProfileFamilys");
                eleSweptBlend.AppendChild(eleProfileFamilys);
            }
            else
            {
                // Only the first matching container is used if several exist.
                eleProfileFamilys = nodeList_ProfileFamilys.Item(0) as XmlElement;
            }

            XmlElement eleProfileFamily = m_xmlDoc.CreateElement("ProfileFamily");
            eleProfileFamilys.AppendChild(eleProfileFamily);
            // nodeName chooses the id attribute name. Any value other than "TopProfile" or
            // "BottomProfile" writes no id attribute, only angle, flip and offsets.
            if ("TopProfile" == nodeName)
                eleProfileFamily.SetAttribute("topProfileId", profileSymbol.Profile.Id.ToString());
            else if ("BottomProfile" == nodeName)
                eleProfileFamily.SetAttribute("bottomProfileId", profileSymbol.Profile.Id.ToString());

            eleProfileFamily.SetAttribute("angle", profileSymbol.Angle.ToString());
            eleProfileFamily.SetAttribute("isFlipped", profileSymbol.IsFlipped.ToString());
            eleProfileFamily.SetAttribute("xOffset", profileSymbol.XOffset.ToString());
            eleProfileFamily.SetAttribute("yOffset", profileSymbol.YOffset.ToString());

            // This is the same branch rule as the Sweep overload: opening the family only when
            // from-family is true and hold-dimension is false.
            if (m_bIsFromFamily && !m_bIsHoldDimension)
            {
                Write2ProfileInstance(profileSymbol);
            }
            else
            {
                // The profile family should be parsed.
                Write2ProfileInstance(profileSymbol.Profile.Name,
                                    profileSymbol.Profile.Id.ToString(),
                                    profileSymbol.Profile.Family.Name);
            }
        }

        /// <summary>
        /// Get associated parameters bound to given built-in-parameter
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="biPara"></param>
        /// <param name="associatedParaDefName"></param>
        /// <param name="familyParaDefName"></param>
        /// <returns></returns>
        protected bool GetAssociatedParameters(Element ele, BuiltInParameter biPara, 
                                        ref string associatedParaDefName, ref string familyParaDefName)
        {
            // This is a thin wrapper that supplies m_rvtDoc. Results come back through the two ref
            // strings, and the return value is Utility's.
            return Utility.GetAssociatedParameters(m_rvtDoc, ele, biPara,
                                                ref associatedParaDefName, ref familyParaDefName);
        }
        
        /// <summary>
        /// Generate ProfileFamilyInstances section from ProfileFamilyInstance
        /// </summary>
        /// <param name="profileTypeName"></param>
        /// <param name="profileId"></param>
        /// <param name="profileName"></param>
        private void Write2ProfileInstance(string profileTypeName, string profileId, string profileName)
        {
            // The container is looked up as a direct child of the root node and created only when
            // absent, so all writers share one list.
            XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
            XmlNodeList nodeList = rootNode.SelectNodes("ProfileFamilyInstances");
            XmlElement eleProfileFamilyInstances = null;
            if (nodeList.Count == 0)
            {
                eleProfileFamilyInstances = m_xmlDoc.CreateElement("ProfileFamilyInstances");
                rootNode.AppendChild(eleProfileFamilyInstances);
            }
            else
            {
                eleProfileFamilyInstances = nodeList.Item(0) as XmlElement;
            }

            // 如果族实例中已经存在的话，即退出
            XmlNodeList nodeListProfileFamilyInstance = eleProfileFamilyInstances.SelectNodes("ProfileFamilyInstance");
            // Entries are deduplicated by profileId. If the id is already listed, nothing is
            // written, so a profile used by several forms appears once with the names from the
            // first call. This relies on every existing entry having a profileId attribute, which
            // all three writers set.
            foreach (XmlNode node in nodeListProfileFamilyInstance)
            {
                if (node.Attributes["profileId"].Value == profileId)
                    return;
            }

            // Callers pass (Profile.Name, Id, Family.Name). That means "profileName" receives the
            // family name and "profileTypeName" receives the symbol name.
            XmlElement eleProfileFamilyInstance = m_xmlDoc.CreateElement("ProfileFamilyInstance");
            eleProfileFamilyInstances.AppendChild(eleProfileFamilyInstance);
            eleProfileFamilyInstance.SetAttribute("profileId", profileId);
            eleProfileFamilyInstance.SetAttribute("profileName", profileName);

            eleProfileFamilyInstance.SetAttribute("profileTypeName", profileTypeName);
        }

        /// <summary>
        /// Uses the same container lookup and deduplication as the string overload, but reads the
        /// type name by opening the sweep's profile family.
        /// </summary>
        private void Write2ProfileInstance(Sweep sweep)
        {
            XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
            XmlNodeList nodeList = rootNode.SelectNodes("ProfileFamilyInstances");
            XmlElement eleProfileFamilyInstances = null;
            if (nodeList.Count == 0)
            {
                eleProfileFamilyInstances = m_xmlDoc.CreateElement("ProfileFamilyInstances");
                rootNode.AppendChild(eleProfileFamilyInstances);
            }
            else
            {
                eleProfileFamilyInstances = nodeList.Item(0) as XmlElement;
            }

            // 如果族实例中已经存在的话，即退出
            XmlNodeList nodeListProfileFamilyInstance = eleProfileFamilyInstances.SelectNodes("ProfileFamilyInstance");
            foreach (XmlNode node in nodeListProfileFamilyInstance)
            {
                if (node.Attributes["profileId"].Value == sweep.ProfileSymbol.Profile.Id.ToString())
                    return;
            }

            // The entry is appended before the family document is opened. If EditFamily returns
            // null, the document is not a family, or it has no types, the entry stays without a
            // profileTypeName attribute.
            XmlElement eleProfileFamilyInstance = m_xmlDoc.CreateElement("ProfileFamilyInstance");
            eleProfileFamilyInstances.AppendChild(eleProfileFamilyInstance);
            eleProfileFamilyInstance.SetAttribute("profileId", sweep.ProfileSymbol.Profile.Id.ToString());
            eleProfileFamilyInstance.SetAttribute("profileName", sweep.ProfileSymbol.Profile.Family.Name);

            // EditFamily opens a separate family document. Once it is non-null, the finally block
            // closes it without saving on every path, including the early returns.
            Document familyDoc = m_rvtDoc.EditFamily(sweep.ProfileSymbol.Profile.Family);
            if (null == familyDoc)
                return;
            try
            {
                if (!familyDoc.IsFamilyDocument)
                    return;
                FamilyManager familyManager = familyDoc.FamilyManager;
                if (familyManager.Types.IsEmpty)
                    return;
                // Only the family's current type is recorded, not all of its types.
                FamilyType ft = familyManager.CurrentType;
                string profileTypeName = ft.Name;


                eleProfileFamilyInstance.SetAttribute("profileTypeName", profileTypeName);
            }
            finally
            {
                familyDoc.Close(false);
            }
        }

        /// <summary>
        /// Does the same as the Sweep overload but takes the symbol profile directly, as swept
        /// blends supply one per top or bottom profile.
        /// </summary>
        private void Write2ProfileInstance(FamilySymbolProfile profileSymbol)
        {
            XmlNode rootNode = Utility.GetRootNode(m_xmlDoc);
            XmlNodeList nodeList = rootNode.SelectNodes("ProfileFamilyInstances");
            XmlElement eleProfileFamilyInstances = null;
            if (nodeList.Count == 0)
            {
                eleProfileFamilyInstances = m_xmlDoc.CreateElement("ProfileFamilyInstances");
                rootNode.AppendChild(eleProfileFamilyInstances);
            }
            else
            {
                eleProfileFamilyInstances = nodeList.Item(0) as XmlElement;
            }

            // 如果族实例中已经存在的话，即退出
            XmlNodeList nodeListProfileFamilyInstance = eleProfileFamilyInstances.SelectNodes("ProfileFamilyInstance");
            foreach (XmlNode node in nodeListProfileFamilyInstance)
            {
                if (node.Attributes["profileId"].Value == profileSymbol.Profile.Id.ToString())
                    return;
            }

            XmlElement eleProfileFamilyInstance = m_xmlDoc.CreateElement("ProfileFamilyInstance");
            eleProfileFamilyInstances.AppendChild(eleProfileFamilyInstance);
            eleProfileFamilyInstance.SetAttribute("profileId", profileSymbol.Profile.Id.ToString());
            eleProfileFamilyInstance.SetAttribute("profileName", profileSymbol.Profile.Family.Name);

            // Opened and closed under the same rules as the Sweep overload: always closed without
            // saving once opened.
            Document familyDoc = m_rvtDoc.EditFamily(profileSymbol.Profile.Family);
            if (null == familyDoc)
                return;
            try
            {
                if (!familyDoc.IsFamilyDocument)
                    return;
                FamilyManager familyManager = familyDoc.FamilyManager;
                if (familyManager.Types.IsEmpty)
                    return;
                FamilyType ft = familyManager.CurrentType;
                string profileTypeName = ft.Name;


                eleProfileFamilyInstance.SetAttribute("profileTypeName", profileTypeName);
            }
            finally
            {
                familyDoc.Close(false);
            }
        }
    }
}
