/*
 * Turns the Dimension nodes of an InterOp XML document into Revit family dimensions, alignments
 * and parameter labels. Create regenerates the document and runs a finder chosen by DataHelper's
 * ConvertMethod. The finder fills a map from XML dimension id to a Revit dimension that already
 * exists, or to InvalidElementId for a node that must be skipped. A converter for the same
 * category then calls ConvertOneDimension on every node not in that map. That call resolves each
 * Ref into a Revit reference, picks a view, and lets NewDimension build the dimension by
 * constraint type, recording it in DataHelper.DimId. SetFamilyLabel later reads DimId to attach
 * labels, and fixed passes add level alignments and length dimensions for some VALMEVIO
 * categories.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
	/// <summary>
	/// Holds only the Revit application, the family document and the source XML for one run. All
	/// shared state is read from and written to the DataHelper singleton, so a reference resolves
	/// only when its XML id is present in one of that singleton's id maps.
	/// </summary>
	public class CreateDimension
	{
		/// <summary>
		/// The application object is used only to build a plane for single-arc angles and to
		/// convert sketch planes while a view is chosen.
		/// </summary>
		Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
		XmlDocument m_xmlDoc = null;
		Autodesk.Revit.DB.Document m_rvtDoc = null;

		/// <summary>
		/// Stores the three inputs without checking them; Create returns false when the document or
		/// the XML is null.
		/// </summary>
		public CreateDimension(Autodesk.Revit.ApplicationServices.Application rvtApp, Autodesk.Revit.DB.Document rvtDoc, XmlDocument xmlDoc)
		{
			m_rvtApp = rvtApp;
			m_rvtDoc = rvtDoc;
			m_xmlDoc = xmlDoc;
		}


		/// <summary>
		/// Returns false only when the document or XML is missing or the XML has no Dimensions
		/// node. An exception thrown by any later step is shown through Utility.ShowError, the
		/// remaining steps of the try are skipped, and the method still returns true.
		/// </summary>
		public bool Create()
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return false;
			try
			{
				// Regenerates first so that the geometry read below, such as faces and curve end
				// points, includes every element created before this step.
				m_rvtDoc.Regenerate();

				// Paired with DecreaseIndent in the finally block, which also runs on the early
				// return false below.
				Utility.IncreaseIndent();

				XmlNode dimensionsNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Dimensions");

				if (dimensionsNode == null)
					return false;


				// Maps an XML dimension id to the Revit dimension that already satisfies it, or to
				// InvalidElementId when the node must not be converted; every converter skips the
				// ids it holds.
				Dictionary<long, ElementId> dictExistDimension = new Dictionary<long, ElementId>();

				// Windows and doors share one finder, as do both column categories; a generic
				// model gets one only when it is a line category, and any other category leaves
				// the map empty.
				switch (DataHelper.GetInstance().ConvertMethod)
				{
					case BuiltInCategory.OST_Windows:
						{
							FindWindowOrDoorDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_Doors:
						{
							FindWindowOrDoorDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_Columns:
						{
							FindColumnDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_StructuralColumns:
						{
							FindColumnDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_StructuralFraming:
						{
							FindBeamDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_DuctFitting:
						{
							FindDuctFittingDimension(dimensionsNode, ref dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_GenericModel:
						{
							if (DataHelper.GetInstance().PointOrLineCategory == RevitCategory.LineCategory)
							{
								FindLineDimension(dimensionsNode, ref dictExistDimension);
							}
							break;
						}
				}

				// Columns, generic models and every category not listed fall to the default, which
				// converts each unskipped node with no sketch-first pass and no form moves.
				switch (DataHelper.GetInstance().ConvertMethod)
				{
					case BuiltInCategory.OST_Windows:
						{
							ConvertWindowDimension(dimensionsNode, dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_Doors:
						{
							ConvertDoorDimension(dimensionsNode, dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_StructuralFraming:
						{
							ConvertBeamDimension(dimensionsNode, dictExistDimension);
							break;
						}
					case BuiltInCategory.OST_DuctFitting:
						{
							ConvertDuctFittingDimension(dimensionsNode, dictExistDimension);
							break;
						}
					default:
						{

							ConvertGenericDimension(dimensionsNode, dictExistDimension);
							break;
						}
				}

				// Labels are set only after every creation pass, so any dimension recorded in
				// DimId, including those from the sketch pass, can be labelled.
				SetFamilyLabel(dimensionsNode);

				// Each of these three passes tests VALMEVIOCategory itself and returns at once
				// otherwise; the categories they accept do not overlap, so at most one of them
				// does any work.
				ConvertColumnDimension();

				ConvertPileFoundationDimension();

				ConvertLineFamilyDimension();
			}
			catch (Exception ex)
			{
				Utility.ShowError(ex);
			}
			finally
			{
				Utility.DecreaseIndent();
			}

			return true;
		}

		/// <summary>
		/// Converts one Dimension node and returns false when not every Ref resolved to a Revit
		/// reference or NewDimension rejected the node. Exceptions, such as a missing id attribute
		/// or a non-numeric id, reach the caller; some callers catch and log them, others let them
		/// through.
		/// </summary>
		public bool ConvertOneDimension(XmlNode dimensionNode)
		{
			string sIdVal = dimensionNode.Attributes["id"].Value;

			// Parsing here makes a non-numeric id fail before any reference is resolved or any
			// plane is created.
			long lDimId = Int64.Parse(sIdVal);

			XmlNodeList refNodeList = dimensionNode.SelectNodes("Ref");

			ReferenceArray refArray = GetConstraintReferences(dimensionNode);

			// A partial reference set is never dimensioned. GetConstraintReferences has already
			// fallen back to form faces when its first pass came up short, so a mismatch here
			// means that fallback did not match either, e.g. 3 Ref nodes but 2 references.
			if (refArray.Size != refNodeList.Count)
			{
				string strError = string.Format(VALMEVIO_TR("id = {0}, 约束引用的个数少于{1}"), dimensionNode.Attributes["id"].Value, refNodeList.Count);
				Utility.WriteToLog(strError);

				return false;
			}

			// GetView also converts the node's sketch plane as a side effect before it chooses a
			// view.
			View rvtView = GetView(dimensionNode);

			// NewDimension returns true for every supported constraint type even when its builder
			// produced no dimension, so only DimId shows whether one was created.
			bool bRes = NewDimension(dimensionNode, rvtView, refArray);

			return bRes;
		}

		/// <summary>
		/// Marks window and door nodes that must not be created: those already matched in the
		/// document, the one labelled with the wall-thickness built-in parameter, and at most one
		/// equal or ratio constraint that touches a front/back center plane. For doors the height
		/// dimension is then matched too. A duplicate id throws, and the catch reports it and skips
		/// the door step.
		/// </summary>
		private void FindWindowOrDoorDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return;

			if (BuiltInCategory.OST_Windows != DataHelper.GetInstance().ConvertMethod &&
				BuiltInCategory.OST_Doors != DataHelper.GetInstance().ConvertMethod)
				return;

			try
			{
				FindMatchingDimension(dimensionsNode, ref dictExistDimension);

				// The dimension that drives this built-in parameter is marked as existing with an
				// invalid id, so it is never created. An id that FindMatchingDimension already
				// added keeps its entry.
				long figure1214Id = GetDimensionByParamName(dimensionsNode, "WallThicknessBuiltInParameter");
				// The ContainsKey test keeps a Revit id that matching already found instead of
				// replacing it, since Add would throw on a duplicate key.
				if (figure1214Id > 0 && !dictExistDimension.ContainsKey(figure1214Id))
				{
					dictExistDimension.Add(figure1214Id, ElementId.InvalidElementId);
				}
				// Counting before the scan lets the loop stop after the first node it adds, so at
				// most one equal or ratio dimension is skipped here.
				int exist = dictExistDimension.Count;
				foreach (XmlNode child in dimensionsNode.ChildNodes)
				{
					// Nodes lacking either attribute cannot be equal or ratio candidates.
					XmlNode segsEqualNode = child.Attributes["segsEqual"];
					XmlNode constraintType = child.Attributes["constraintType"];
					if (segsEqualNode == null || constraintType == null)
						continue;

					// Boolean.Parse accepts "true" or "false" in any letter case; any other text
					// throws and is reported by the catch below.
					bool segsEqual = Boolean.Parse(segsEqualNode.Value);
					string ctName = constraintType.Value;

					if (segsEqual && (ctName == "CT_EQUAL" || ctName == "CT_DISTANCE_RATIO"))
					{
						XmlNodeList refs = child.SelectNodes("Ref");
						if (refs == null)
							continue;

						foreach (XmlNode refNode in refs)
						{
							string refId = refNode.Attributes["id"].Value;
							// Looks up the reference plane by its quoted id; a Ref that is not a
							// reference plane gives null and is passed over.
							XmlNode refPlane = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes/RefPlane[@id='" + refId + "']");
							if (refPlane == null)
								continue;
							// Only the first Ref whose plane has the front/back center projection
							// matters; the inner break stops at it.
							string sRefPlaneProjectType = refPlane.Attributes["refPlaneProjectType"].Value;
							if ("RPRT_FRONT_BACK_CENTER" == sRefPlaneProjectType)
							{
								string sDimId = child.Attributes["id"].Value;
								dictExistDimension.Add(Int64.Parse(sDimId), ElementId.InvalidElementId);
								break;
							}
						}
						if (dictExistDimension.Count > exist)
						{
							break;
						}
					}
				}

				if (BuiltInCategory.OST_Doors == DataHelper.GetInstance().ConvertMethod)
				{
					FindDoorDimension(dimensionsNode, ref dictExistDimension);
				}
			}
			catch (Exception ex)
			{
				Utility.ShowError(ex);
			}
		}

		/// <summary>
		/// For doors, finds the first Dimension node whose paramLabel names a family parameter with
		/// bpName DoorOrWindowHeightBuiltInParameter. It pairs that node with an existing
		/// single-segment Revit dimension labelled by the GENERIC_HEIGHT built-in parameter. Only
		/// that first node is tried, and the outer break ends the search whether or not a Revit
		/// match was found.
		/// </summary>
		private void FindDoorDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return;

			if (BuiltInCategory.OST_Doors != DataHelper.GetInstance().ConvertMethod)
				return;
			try
			{
				ElementFilter cFilers = new ElementCategoryFilter(BuiltInCategory.OST_Dimensions);

				ElementFilter wFilters = new ElementCategoryFilter(BuiltInCategory.OST_Constraints);

				IList<ElementFilter> filters = new List<ElementFilter>();

				filters.Add(cFilers);
				filters.Add(wFilters);

				// The two category filters are ORed, so a dimension in either category is a
				// candidate; the collection is built once, outside the node loop.
				LogicalOrFilter eFilter = new LogicalOrFilter(filters);

				FilteredElementCollector eCollector = new FilteredElementCollector(m_rvtDoc);

				IList<Element> eList = eCollector.WherePasses(eFilter).ToElements();

				foreach (XmlNode child in dimensionsNode.ChildNodes)
				{
					XmlNode nameAtr = child.Attributes["paramLabel"];
					if (nameAtr == null)
						continue;
					XmlNode paramNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes/FamilyType/familyParameter[@name='" + nameAtr.Value + "']");
					// The XPath searches every family type and takes the first familyParameter
					// with that name.
					if (paramNode == null || paramNode.Attributes["bpName"] == null)
						continue;

					string sBpName = String.Empty;
					if (paramNode.Attributes["bpName"] != null)
						sBpName = paramNode.Attributes["bpName"].Value;

					if ("DoorOrWindowHeightBuiltInParameter" == sBpName)
					{
						string idVal = child.Attributes["id"].Value;

						foreach (Element e in eList)
						{
							Dimension dim = e as Dimension;
							if (dim == null)
								continue;
							// The collector also returned constraint-category elements, so only
							// dimensions in the dimensions category go on.
							BuiltInCategory bic = (BuiltInCategory)dim.Category.Id.IntegerValue;
							if (BuiltInCategory.OST_Dimensions != bic)
								continue;
							// A single-segment dimension reports zero segments, so multi-segment
							// dimensions are passed over here.
							if (dim.NumberOfSegments > 0)
								continue;

							FamilyParameter dimParam = null;
							try
							{
								// Reading FamilyLabel can throw for some dimensions; the error is
								// logged and that dimension is skipped.
								dimParam = dim.FamilyLabel;
							}
							catch(Exception ex)
							{
								Utility.WriteToLog(ex.ToString());
							}

							if (dimParam == null)
								continue;

							InternalDefinition internalDef = dimParam.Definition as InternalDefinition;
							if (internalDef == null)
								continue;

							BuiltInParameter bp = internalDef.BuiltInParameter;
							if (BuiltInParameter.GENERIC_HEIGHT == bp)
							{
								// Add throws if matching already stored this XML id; the catch
								// below then reports it.
								dictExistDimension.Add(Int64.Parse(idVal), dim.Id);
								break;
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Utility.ShowError(ex);
			}
		}

		/// <summary>
		/// For columns, matches existing dimensions and then marks the column-height dimension as
		/// skipped.
		/// </summary>
		private void FindColumnDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_Columns != DataHelper.GetInstance().ConvertMethod &&
				BuiltInCategory.OST_StructuralColumns != DataHelper.GetInstance().ConvertMethod)
				return;

			FindMatchingDimension(dimensionsNode, ref dictExistDimension);

			// ColumnHeight
			long figure1214Id = GetDimensionByParamName(dimensionsNode, "ColumnHeightBuiltInParameter");

			// Keeps an id that matching already stored; Add would throw on a duplicate key.
			if (figure1214Id > 0 && !dictExistDimension.ContainsKey(figure1214Id))
			{
				dictExistDimension.Add(figure1214Id, ElementId.InvalidElementId);
			}
		}

		/// <summary>
		/// Beams do no document matching; only the dimension labelled with the line-family length
		/// built-in parameter is skipped.
		/// </summary>
		private void FindBeamDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return;

			if (BuiltInCategory.OST_StructuralFraming != DataHelper.GetInstance().ConvertMethod)
				return;

			long figure1214Id = GetDimensionByParamName(dimensionsNode, "LineFamilyLengthBuiltInParameter");

			if (figure1214Id > 0)
			{
				dictExistDimension.Add(figure1214Id, ElementId.InvalidElementId);
			}
		}

		/// <summary>
		/// Duct fittings get matching, then the elbow rule, and for transition parts a paired
		/// search on the XML side and the Revit side.
		/// </summary>
		private void FindDuctFittingDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_DuctFitting != DataHelper.GetInstance().ConvertMethod)
				return;
			FindMatchingDimension(dimensionsNode, ref dictExistDimension);

			FindElbowDimension(dimensionsNode, ref dictExistDimension);

			if (MEPTemplateType.MEPTransitionComponent == DataHelper.GetInstance().FamilyContentPartType)
			{
				long iDimId = FindVALMEVIOTransitionDimension(dimensionsNode);

				FindRevitTransitionDimension(iDimId, ref dictExistDimension);
			}
		}

		/// <summary>
		/// For elbow parts, skips every alignment or angle constraint whose Refs are all among the
		/// listed named reference lines and the converted reference planes. A node with no Ref
		/// children passes the All test trivially and is skipped as well.
		/// </summary>
		private void FindElbowDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (MEPTemplateType.MEPElbowComponent == DataHelper.GetInstance().FamilyContentPartType)
			{
				// Get CurveId
				List<long> lsCurveId = new List<long>();

				XmlNode refLinesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefLines");
				if (refLinesNode != null)
				{
					foreach (XmlNode child in refLinesNode.ChildNodes)
					{
						if (child.Attributes["name"] == null)
							continue;
						// The listed names end the switch with break and reach the Add below; any
						// other name takes the default continue and is not collected.
						switch (child.Attributes["name"].Value)
						{
							case "01":
								break;
							case "02":
								break;
							case "03":
								break;
							case "04":
								break;
							case "05":
								break;
							default:
								continue;
						}
						// A collected reference line must carry a numeric id, or Int64.Parse
						// throws.
						lsCurveId.Add(Int64.Parse(child.Attributes["id"].Value));
					}
				}
				// Every XML reference plane id with a Revit counterpart is added as well, so
				// constraints between two planes are skipped too.
				foreach (KeyValuePair<long, ElementId> pair in DataHelper.GetInstance().RefPlaneId)
				{
					lsCurveId.Add(pair.Key);
				}

				foreach (XmlNode child in dimensionsNode.ChildNodes)
				{
					XmlNode ctName = child.Attributes["constraintType"];
					if (ctName == null)
						continue;

					string sCtName = ctName.Value;

					if ("CT_ALIGN_GEOMETRY" != sCtName && "CT_ANGLE" != sCtName)
						continue;

					XmlNodeList refNodeList = child.SelectNodes("Ref");
					if (refNodeList == null)
						continue;
					List<long> lsRefId = new List<long>();
					foreach (XmlNode refNode in refNodeList)
					{
						string sRefId = refNode.Attributes["id"].Value;
						lsRefId.Add(Int64.Parse(sRefId));
					}

					// Example: Refs {5, 12} with both 5 and 12 in lsCurveId are skipped, while
					// Refs {5, 40} with 40 absent are kept.
					bool bInList = lsRefId.All(t => lsCurveId.Any(b => b == t));
					if (bInList)
					{
						string sDimId = child.Attributes["id"].Value;
						long lDimId = Int64.Parse(sDimId);
						if (!dictExistDimension.ContainsKey(lDimId))
							dictExistDimension.Add(lDimId, ElementId.InvalidElementId);
					}
				}
			}
		}

		/// <summary>
		/// Returns the XML id of the first distance constraint whose Refs are exactly a set of
		/// built-in reference planes, or -1. A plane joins the set when its projection type is
		/// top/bottom center, or when its normal is (0,0,-1) and its origin Z is below -301. Order
		/// does not matter: for planes {7, 9}, Refs {9, 7} match but Refs {7, 9, 11} fail the count
		/// test.
		/// </summary>
		private long FindVALMEVIOTransitionDimension(XmlNode dimensionsNode)
		{
			// All Top/Bottom Plane
			List<long> lsRefId = new List<long>();
			XmlNode refPlanesNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/RefPlanes");
			// Expects a RefPlanes node, and every built-in plane needs id, refPlaneProjectType,
			// normal and origin attributes because normal and origin are parsed before the type
			// test; a missing one throws.
			foreach (XmlNode child in refPlanesNode.ChildNodes)
			{
				if ("RPT_BUILDIN" != child.Attributes["refPlaneType"].Value)
					continue;
				string sId = child.Attributes["id"].Value;
				string sProjectType = child.Attributes["refPlaneProjectType"].Value;
				XYZ normal = Utility.String2Point(child.Attributes["normal"].Value);
				XYZ origin = Utility.String2Point(child.Attributes["origin"].Value);
				if ("RPRT_TOP_BOTTOM_CENTER" == sProjectType)
				{
					lsRefId.Add(Int64.Parse(sId));
				}
				else if (normal.IsAlmostEqualTo(new XYZ(0, 0, -1)) && origin.Z < -301)
				{
					lsRefId.Add(Int64.Parse(sId));
				}
			}
			//Find Transition dimension
			long iDimId = -1;
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				XmlNode ctName = child.Attributes["constraintType"];
				if (ctName == null)
					continue;

				string sCtName = ctName.Value;

				if ("CT_DISTANCE" != sCtName)
					continue;

				XmlNodeList refNodeList = child.SelectNodes("Ref");
				if (refNodeList == null)
					continue;
				List<long> lsRefId2 = new List<long>();
				foreach (XmlNode refNode in refNodeList)
				{
					string sRefId = refNode.Attributes["id"].Value;
					lsRefId2.Add(Int64.Parse(sRefId));
				}
				if (lsRefId2.Count == lsRefId.Count && lsRefId.All(t => lsRefId2.Contains(t)))
				{
					iDimId = Int64.Parse(child.Attributes["id"].Value);
					break;
				}
			}

			return iDimId;
		}

		/// <summary>
		/// Finds the Revit dimension whose references are exactly the first visible reference plane
		/// with normal (0,0,1) lying below -305 after FeetTomm, plus every level at zero elevation.
		/// That dimension is mapped to the XML transition id, and nothing happens for a negative
		/// id.
		/// </summary>
		private void FindRevitTransitionDimension(long iDimId, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (iDimId < 0)
				return;

			List<ElementId> lsPlaneId = new List<ElementId>();
			IList<Element> rpList = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
			foreach (Element e in rpList)
			{
				ReferencePlane rp = e as ReferencePlane;
				if (rp == null)
					continue;
				Plane p = Utility.GetPlane(rp);
				ReferencePlaneType planeType = ReferencePlaneType.NoReference;
				bool bReferencePlaneHidden = false;
				// Fills the plane type and hidden flag through ref parameters; only the hidden
				// flag is used.
				CreateReferencePlane.GetReferencePlaneParameter(rp, ref planeType, ref bReferencePlaneHidden);
				if (!bReferencePlaneHidden && rp.Normal.IsAlmostEqualTo(new XYZ(0, 0, 1)) && Utility.FeetTomm(p.Origin.Z) < -305)
				{
					lsPlaneId.Add(e.Id);
					break;
				}
			}
			//First Point Level
			IList<Element> levelList = Utility.FindElement(m_rvtDoc, typeof(Level));
			foreach (Element e in levelList)
			{
				Level level = e as Level;
				if (level == null)
					continue;
				// Every level within 1e-6 of zero elevation is added, so two such levels both must
				// appear among the dimension's references.
				if (Math.Abs(level.Elevation) < 1.0E-06)
				{
					lsPlaneId.Add(level.Id);
				}
			}

			//Find Transition dimension
			IList<ElementFilter> filters = new List<ElementFilter>();
			filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Dimensions));
			filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_Constraints));
			LogicalOrFilter cFilter = new LogicalOrFilter(filters);
			FilteredElementCollector cCollector = new FilteredElementCollector(m_rvtDoc);
			IList<Element> cList = cCollector.WherePasses(cFilter).ToElements();
			foreach (Element c in cList)
			{
				Dimension dim = c as Dimension;
				if (dim == null)
					continue;
				if (dim.References == null)
					continue;
				List<ElementId> ids = new List<ElementId>();
				foreach (Reference reference in dim.References)
				{
					ids.Add(reference.ElementId);
				}
				// Same set test as on the XML side: equal counts and every wanted id present, so
				// reference order does not matter.
				if (ids.Count == lsPlaneId.Count && lsPlaneId.All(t => ids.Contains(t)))
				{
					dictExistDimension.Add(iDimId, dim.Id);
					break;
				}
			}
		}

		/// <summary>
		/// A generic model of line category reuses plain matching only.
		/// </summary>
		private void FindLineDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return;

			if (BuiltInCategory.OST_GenericModel != DataHelper.GetInstance().ConvertMethod)
				return;

			FindMatchingDimension(dimensionsNode, ref dictExistDimension);
		}

		/// <summary>
		/// Pairs XML dimensions with Revit dimensions already in the document that reference
		/// exactly the same elements. Each XML Ref id is translated through RefPlaneId, and ids
		/// with no counterpart are dropped before comparing. Example: Refs {3, 8} where only 3 maps
		/// to plane P match a Revit dimension whose only reference is P. The first Revit dimension
		/// with an equal set wins; a repeated XML id makes Add throw, and the catch ends the
		/// matching.
		/// </summary>
		private void FindMatchingDimension(XmlNode dimensionsNode, ref Dictionary<long, ElementId> dictExistDimension)
		{
			if (m_rvtDoc == null || m_xmlDoc == null)
				return;
			try
			{
				ElementFilter cFilers = new ElementCategoryFilter(BuiltInCategory.OST_Dimensions);

				ElementFilter gaFilters = new ElementCategoryFilter(BuiltInCategory.OST_Constraints);

				IList<ElementFilter> filters = new List<ElementFilter>();

				filters.Add(cFilers);
				filters.Add(gaFilters);

				Dictionary<ElementId, List<ElementId>> revitDims = new Dictionary<ElementId, List<ElementId>>();

				LogicalOrFilter eFilter = new LogicalOrFilter(filters);

				FilteredElementCollector eCollector = new FilteredElementCollector(m_rvtDoc);

				IList<Element> eList = eCollector.WherePasses(eFilter).ToElements();

				foreach (Element e in eList)
				{
					Dimension dim = e as Dimension;
					if (dim == null)
						continue;
					if (dim.References == null)
						continue;
					List<ElementId> ids = new List<ElementId>();
					foreach (Reference reference in dim.References)
					{
						ids.Add(reference.ElementId);
					}
					// Keyed by element id, so each Revit dimension appears once with the element
					// ids of all its references.
					revitDims.Add(dim.Id, ids);
				}

				Dictionary<long, List<long>> valmevioDims = new Dictionary<long, List<long>>();

				foreach (XmlNode child in dimensionsNode.ChildNodes)
				{
					// Every child of Dimensions must be an element with a numeric id, or parsing
					// throws into the catch.
					string sId = child.Attributes["id"].Value;

					XmlNodeList refNodeList = child.SelectNodes("Ref");
					if (refNodeList == null)
						continue;
					List<long> lsRefId = new List<long>();
					foreach (XmlNode refNode in refNodeList)
					{
						string sRefId = refNode.Attributes["id"].Value;
						lsRefId.Add(Int64.Parse(sRefId));
					}
					valmevioDims.Add(Int64.Parse(sId), lsRefId);
				}

				foreach (KeyValuePair<long, List<long>> pair2 in valmevioDims)
				{
					//Find Dimension
					List<ElementId> lsRefId = new List<ElementId>();
					foreach (Int64 refId in pair2.Value)
					{
						if (!DataHelper.GetInstance().RefPlaneId.ContainsKey(refId))
							continue;
						lsRefId.Add(DataHelper.GetInstance().RefPlaneId[refId]);
					}
					foreach (KeyValuePair<ElementId, List<ElementId>> pair in revitDims)
					{
						// Containment plus equal count means the same set of elements regardless
						// of order.
						if (lsRefId.All(pair.Value.Contains) && pair.Value.Count == lsRefId.Count)
						{
							dictExistDimension.Add(pair2.Key, pair.Key);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utility.ShowError(ex);
			}
		}

		/// <summary>
		/// Moves the window forms up by the sill height, converts sketch-only dimensions first,
		/// then converts every remaining unskipped node. Each failure is logged and the loop goes
		/// on to the next node.
		/// </summary>
		private void ConvertWindowDimension(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_Windows != DataHelper.GetInstance().ConvertMethod)
				return;

			// Move open in window
			MoveFormInWindow();

			ConvertDimensionInSketch(dimensionsNode, dictExistDimension);

			// Geometry constraint
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				// Skips nodes the finder marked, nodes the sketch pass converted, and any node
				// already recorded in DimId.
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;

				try
				{
					ConvertOneDimension(child);
				}
				catch (Exception ex)
				{
					string strError = string.Format(VALMEVIO_TR("Error: 标注'{0}'转换出错，出错信息为{1}。"), sIdVal, ex.Message);
					Utility.WriteToLog(strError);
				}
			}
		}

		/// <summary>
		/// Same order as the window path without moving forms. A throw from ConvertOneDimension is
		/// not caught here; it leaves the loop and reaches Create's catch, so the labels and later
		/// passes of that run are not applied.
		/// </summary>
		private void ConvertDoorDimension(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_Doors != DataHelper.GetInstance().ConvertMethod)
				return;

			ConvertDimensionInSketch(dimensionsNode, dictExistDimension);

			// Geometry constraint
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;

				ConvertOneDimension(child);
			}
		}

		/// <summary>
		/// MoveFormInBeam shifts the extrusions and rewrites the matching XML points before any
		/// reference is resolved; then the sketch pass and the general pass run, with throws
		/// reaching Create's catch.
		/// </summary>
		private void ConvertBeamDimension(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_StructuralFraming != DataHelper.GetInstance().ConvertMethod)
				return;

			// Move open in Beam
			MoveFormInBeam();

			ConvertDimensionInSketch(dimensionsNode, dictExistDimension);

			// Geometry constraint
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;

				ConvertOneDimension(child);
			}
		}

		/// <summary>
		/// Same two passes as the door path, without moving forms.
		/// </summary>
		private void ConvertDuctFittingDimension(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			if (BuiltInCategory.OST_DuctFitting != DataHelper.GetInstance().ConvertMethod)
				return;

			ConvertDimensionInSketch(dimensionsNode, dictExistDimension);

			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;

				ConvertOneDimension(child);
			}
		}

		/// <summary>
		/// Converts every unskipped node and logs each failure, carrying on with the next. A
		/// missing or non-numeric id throws outside the try and ends the loop.
		/// </summary>
		private void ConvertGenericDimension(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;
				
				try
				{
					ConvertOneDimension(child);
				}
				catch (Exception ex)	// with out contiune
				{
					string strError = string.Format(VALMEVIO_TR("Error: 标注'{0}'转换出错，出错信息为{1}。"), sIdVal, ex.Message);
					Utility.WriteToLog(strError);
				}

			}
		}

		/// <summary>
		/// Converts first the dimensions whose Refs are all 2D sketch lines or arcs, and marks each
		/// one that returned true so the caller's general loop does not try it again. A node that
		/// returned false or threw is not marked and is tried once more there. A node with no Ref
		/// children keeps the flag true, is attempted here, and is rejected by CanNewDimension.
		/// </summary>
		private void ConvertDimensionInSketch(XmlNode dimensionsNode, Dictionary<long, ElementId> dictExistDimension)
		{
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (dictExistDimension.ContainsKey(lDimId) || DataHelper.GetInstance().DimId.ContainsKey(lDimId))
					continue;

				XmlNodeList refNodeList = child.SelectNodes("Ref");
				if (refNodeList == null)
					continue;

				bool bConvertInSketch = true;
				foreach (XmlNode refNode in refNodeList)
				{
					// Every Ref must have a type attribute, or this throws outside the try and
					// ends the pass.
					string sType = refNode.Attributes["type"].Value;
					if ("Fam2DSketchLine" != sType && "Fam2DSketchArc" != sType)
					{
						bConvertInSketch = false;
						break;
					}
				}

				if (!bConvertInSketch)
					continue;

				bool bConverted = false;
				try
				{
					bConverted = ConvertOneDimension(child);
				}
				catch (Exception ex)
				{
					string strError = string.Format(VALMEVIO_TR("Error: 标注'{0}'转换出错，出错信息为{1}。"), sIdVal, ex.Message);
					Utility.WriteToLog(strError);
				}
				if(bConverted)
				{
					dictExistDimension.Add(lDimId, ElementId.InvalidElementId);
				}
			}
		}

		/// <summary>
		/// Checks the reference count and the error flag, then builds the dimension by constraint
		/// type. Align-geometry and point-on-plane become alignments, equal and distance-ratio
		/// become one linear dimension, and angle, radius, diameter and distance have their own
		/// builders. It returns false only for a rejected node or an unsupported type.
		/// </summary>
		private bool NewDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			string sIdVal = dimensionNode.Attributes["id"].Value;
			string sCTName = dimensionNode.Attributes["constraintType"].Value;

			if (!CanNewDimension(dimensionNode, refArray))
				return false;

			Dimension dim = null;

			if ("CT_ALIGN_GEOMETRY" == sCTName)
			{
				dim = NewAlignDimension(view, refArray);
			}
			else if ("CT_PT_ON_PLANE" == sCTName)
			{
				dim = NewAlignDimension(view, refArray);
			}
			else if ("CT_DISTANCE_RATIO" == sCTName || "CT_EQUAL" == sCTName)
			{
				dim = NewEqualDimension(dimensionNode, view, refArray);
			}
			else if ("CT_ANGLE" == sCTName)
			{
				dim = NewAngleDimension(dimensionNode, view, refArray);
			}
			else if ("CT_RADIUS" == sCTName)
			{
				dim = NewRadiusDimension(dimensionNode, view, refArray);
			}
			else if ("CT_DIAMETER" == sCTName)
			{
				dim = NewDiameterDimension(dimensionNode, view, refArray);
			}
			else if ("CT_DISTANCE" == sCTName)
			{
				dim = NewDistanceDimension(dimensionNode, view, refArray);
			}
			else
			{
				string strError = string.Format(VALMEVIO_TR("id = {0}, Revit不支持{1}"), sIdVal, sCTName);
				Utility.WriteToLog(strError);
				return false;
			}

			if (dim != null)
			{
				//XMLOperation
				XmlDocument logDoc = LogHelper.GetInstance().XmlLogDoc;
				// Records the source node under a Dimensions entry of the shared XML log before
				// the id is registered.
				XmlOperationUtils.AddXmlNodeRecord(ref logDoc, "Dimensions", dimensionNode, false);

				// Add throws on a duplicate key; the converters skip ids already in DimId, so each
				// id normally arrives here once.
				DataHelper.GetInstance().DimId.Add(Int64.Parse(sIdVal), dim.Id);
			}

			return true;
		}

		/// <summary>
		/// Runs before each alignment is made and may move or resize the element behind the second
		/// reference by the offset GetMovedVector measures. Windows and doors use their own rule,
		/// and generic models use the generic rule only when the VALMEVIO category is a sump pit.
		/// Every other category uses the generic rule.
		/// </summary>
		void CheckGeometryAlign(ReferenceArray refArray)
		{
			switch (DataHelper.GetInstance().ConvertMethod)
			{
				case BuiltInCategory.OST_Windows:
					{
						CheckWindowOrDoorGeometryAlign(refArray);
						break;
					}
				case BuiltInCategory.OST_Doors:
					{
						CheckWindowOrDoorGeometryAlign(refArray);
						break;
					}
				case BuiltInCategory.OST_GenericModel:
					{
						if(DataHelper.GetInstance().VALMEVIOCategory == "BIC_SUMP_PIT")
							CheckGenericGeometryAlign(refArray);
						break;
					}
				default:
					{
						CheckGenericGeometryAlign(refArray);
						break;
					}
			}
		}

		/// <summary>
		/// Acts only on two-reference arrays for windows and doors and always returns true. A moved
		/// extrusion reached through its top or bottom face is resized instead of moved: for a top
		/// face EndOffset drops by dMoveDis, and for a bottom face StartOffset rises by it, e.g.
		/// 0.5 ft turns EndOffset 10 into 9.5. Any other element is moved whole by the vector.
		/// </summary>
		bool CheckWindowOrDoorGeometryAlign(ReferenceArray refArray)
		{
			if (BuiltInCategory.OST_Windows != DataHelper.GetInstance().ConvertMethod &&
				BuiltInCategory.OST_Doors != DataHelper.GetInstance().ConvertMethod)
				return true;

			if (refArray.Size != 2)
				return true;

			double dMoveDis = 0;
			XYZ movedVector = null;
			string sRep = String.Empty;
			ElementId movedId = null;

			movedVector = GetMovedVector(refArray, ref movedId, ref sRep, ref dMoveDis);

			if (movedVector == null || movedVector.IsZeroLength() || null == movedId)
				return true;

			// Only the first vector per element is stored; later moves of the same element are
			// still applied but not stored.
			if (!DataHelper.GetInstance().MovedId.ContainsKey(movedId))
			{
				DataHelper.GetInstance().MovedId.Add(movedId, movedVector);
			}

			//Move Form
			if ((sRep == "top" || sRep == "bottom") && m_rvtDoc.GetElement(movedId) is Extrusion)
			{
				Extrusion extrusion = m_rvtDoc.GetElement(movedId) as Extrusion;

				// Only a moved extrusion has its offsets changed here. Any other moved element
				// is moved whole below.
				if (sRep == "top")
					extrusion.EndOffset -= dMoveDis;
				else
					extrusion.StartOffset += dMoveDis;
				m_rvtDoc.Regenerate();
			}
			else if (null != movedId)
			{
				ElementTransformUtils.MoveElement(m_rvtDoc, movedId, movedVector);
			}

			return true;
		}

		/// <summary>
		/// Resolves the moved element to a form. A model line maps to the extrusion whose sketch
		/// profile contains it, and an extrusion or blend is the form itself. A level is moved
		/// directly and ends the method, while any other type, or a line in no extrusion, leaves
		/// everything as it was.
		/// </summary>
		bool CheckGenericGeometryAlign(ReferenceArray refArray)
		{
			if (refArray.Size != 2)
				return true;

			double dMoveDis = 0;
			XYZ movedVector = null;
			string sRep = String.Empty;
			ElementId movedId = null;

			movedVector = GetMovedVector(refArray, ref movedId, ref sRep, ref dMoveDis);

			if (movedVector == null || movedVector.IsZeroLength() || null == movedId)
				return true;

			ElementId formId = null;

			Element eLine = m_rvtDoc.GetElement(movedId);
			Type tLine = eLine.GetType();
			if(tLine == typeof(ModelLine))
			{
				formId = GetGenericFormByCurve(movedId);
			}
			else if(tLine == typeof(Extrusion) || tLine == typeof(Blend))
			{
				formId = movedId;
			}else if(tLine == typeof(Level))
			{
				ElementTransformUtils.MoveElement(m_rvtDoc, movedId, movedVector);
				return true;
			}
			if (null == formId)
				return true;

			//Move Form
			if (sRep == "top" || sRep == "bottom")
			{
				if(tLine == typeof(Extrusion))
				{
					Extrusion extrusion = m_rvtDoc.GetElement(formId) as Extrusion;

					if (sRep == "top")
						extrusion.EndOffset -= dMoveDis;
					else
						extrusion.StartOffset += dMoveDis;
				}
				else if(tLine == typeof(Blend))
				{
					Blend blend = m_rvtDoc.GetElement(formId) as Blend;

					if (sRep == "top")
						blend.TopOffset += dMoveDis;
					else
						blend.BottomOffset -= dMoveDis;
				}
				m_rvtDoc.Regenerate();
			}
			else 
			{
				ElementTransformUtils.MoveElement(m_rvtDoc, formId, movedVector);
			}

			return true;
		}

		/// <summary>
		/// Searches only the extrusions in GenericFormId and returns the first whose sketch profile
		/// holds a curve whose reference belongs to curveId, or null; blends are never searched.
		/// </summary>
		ElementId GetGenericFormByCurve(ElementId curveId)
		{
			ElementId formId = null;

			foreach(ElementId id in DataHelper.GetInstance().GenericFormId.Values)
			{
				Extrusion extrusion = m_rvtDoc.GetElement(id) as Extrusion;
				
				if (extrusion == null)
					continue;
				
				var iter = extrusion.Sketch.Profile.GetEnumerator();
				
					while (iter.MoveNext())
					{
						CurveArray ca = iter.Current as CurveArray;
						if (ca == null)
							continue;
						var iterCa = ca.GetEnumerator();
						while (iterCa.MoveNext())
						{
							Curve curve = iterCa.Current as Curve;
							if (curve.Reference.ElementId == curveId)
							{
								formId = id;
								break;
							}
						}
						// Both breaks are needed to leave the profile loop and then the form loop
						// once a match is found.
						if (null != formId)
							break;
					}

				if (null != formId)
					break;
			}

			return formId;
		}

		#region New Dimension

		/// <summary>
		/// Two references get an angle drawn along the arc through the start, end and mid points,
		/// converted from mm to feet. One reference must be a model arc; the angle runs between its
		/// two end points along a full circle of the node's radius around the arc's center. With
		/// zero or more than two references, or a missing attribute checked here, null is returned.
		/// </summary>
		Dimension ConvertAngleConstraint(View rvtView, XmlNode dimensionNode, ReferenceArray refArray)
		{
			if (2 == refArray.Size)
			{
				XmlAttribute startAtr = dimensionNode.Attributes["start"];
				// Only start is checked; a node with start but no end or mid throws on the next
				// lines.
				if (startAtr == null)
					return null;
				string sStart = dimensionNode.Attributes["start"].Value;
				string sEnd = dimensionNode.Attributes["end"].Value;
				string sMid = dimensionNode.Attributes["mid"].Value;

				XYZ start = Utility.mmToFeet(Utility.String2Point(sStart));
				XYZ end = Utility.mmToFeet(Utility.String2Point(sEnd));
				XYZ mid = Utility.mmToFeet(Utility.String2Point(sMid));

				Arc arc3D = Arc.Create(start, end, mid);
				Dimension dimAngle = m_rvtDoc.FamilyCreate.NewAngularDimension(rvtView, arc3D, refArray.get_Item(0), refArray.get_Item(1));
				return dimAngle;
			}
			else if (1 == refArray.Size)
			{
				XmlAttribute radiusAtr = dimensionNode.Attributes["radius"];
				if (radiusAtr == null)
					return null;

				double dRadius = Utility.mmToFeet(Double.Parse(dimensionNode.Attributes["radius"].Value, CultureInfo.InvariantCulture));

				Element e = m_rvtDoc.GetElement(refArray.get_Item(0));

				ModelArc arc = e as ModelArc;

				if (arc == null)
					return null;

				Arc cArc = arc.GeometryCurve as Arc;

				Plane cPlane = Utility.NewPlane(m_rvtApp, cArc.Normal, cArc.Center);

				// The full circle from 0 to 2π in the arc's own plane supplies the curve the
				// angular dimension is drawn along.
				Arc arc2 = Arc.Create(cPlane, dRadius, 0, 2 * Math.PI);

				// NewAngularDimension
				Dimension dimAngle = m_rvtDoc.FamilyCreate.NewAngularDimension(rvtView, arc2, arc.GeometryCurve.GetEndPointReference(0), arc.GeometryCurve.GetEndPointReference(1));

				//Control 3.1415926
				XmlAttribute ParamLabelAtr = dimensionNode.Attributes["paramLabel"];
				if (ParamLabelAtr != null && m_rvtDoc.FamilyManager.CurrentType != null)
				{
					FamilyParameter curParam = m_rvtDoc.FamilyManager.get_Parameter(ParamLabelAtr.Value);
					if (curParam != null && StorageType.Double == curParam.StorageType)
					{
						double? dValue = m_rvtDoc.FamilyManager.CurrentType.AsDouble(curParam);
						// Revit stores angle parameters in radians, so this compares against half
						// a turn, e.g. a value of 200° is about 3.49 and qualifies.
						if (dValue != null && dValue >= Math.PI)
						{
							// Removing the attribute edits the shared source document, so
							// SetFamilyLabel later treats the node as unlabelled and may lock the
							// dimension instead.
							XmlElement xe = (XmlElement)dimensionNode;
							xe.RemoveAttribute("paramLabel");
						}
					}
				}
				return dimAngle;
			}
			else
				return null;
		}

		#endregion

		#region Get References

		/// <summary>
		/// Chooses the view that hosts the dimension. It tries a view looking along the sketch
		/// plane's normal, or along the coord Z axis when the sketch plane has no Revit
		/// counterpart, and then one looking the opposite way. Next it tries one aligned either way
		/// with the workPlaneNormal of a Ref reference plane, else the active view. The exact
		/// direction is always preferred over the reversed one.
		/// </summary>
		private View GetView(XmlNode dimensionNode)
		{
			string sSketchPlaneId = dimensionNode.Attributes["sketchPlaneId"].Value;
			long iSketchPlaneId = Int64.Parse(sSketchPlaneId);

			XYZ originDirction = new XYZ();
			View rvtView = m_rvtDoc.ActiveView;

			// Called before the SketchPlaneId test whatever the id's value.
			CreateSketchPlane.ConvertOneSketchPlane(m_rvtApp, m_rvtDoc, m_xmlDoc, iSketchPlaneId, -1);

			if (iSketchPlaneId > 0 && DataHelper.GetInstance().SketchPlaneId.ContainsKey(iSketchPlaneId))
			{
				ElementId sketchPlaneId = DataHelper.GetInstance().SketchPlaneId[iSketchPlaneId];
				SketchPlane sp = m_rvtDoc.GetElement(sketchPlaneId) as SketchPlane;
				originDirction = sp.GetPlane().Normal;
			}
			else
			{
				// The coord attribute is read only on this path, and its Z axis serves as the
				// direction.
				string sCoord = dimensionNode.Attributes["coord"].Value;
				Coordinate cdn = Utility.Coord2Point(sCoord);
				originDirction = cdn.Z;
			}

			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View));

			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;

				if (view == null)
					continue;

				if (originDirction.IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					return rvtView;
				}
			}

			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;

				if (view == null)
					continue;
				if (originDirction.Negate().IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					return rvtView;
				}
			}

			// Only Refs typed ReferencePlane take part in this last search.
			foreach (XmlNode refNode in dimensionNode.SelectNodes("Ref"))
			{
				string sType = refNode.Attributes["type"].Value;

				if (sType != "ReferencePlane")
					continue;
				string sIdValue = refNode.Attributes["id"].Value;

				XmlNode rpNode = dimensionNode.OwnerDocument.SelectSingleNode("//InterOpToRevit/RefPlanes/RefPlane[@id=" + sIdValue + "]");
				if (rpNode == null)
					continue;

				string sWorkPlaneNormal = rpNode.Attributes["workPlaneNormal"].Value;

				XYZ workPlaneNormal = Utility.String2Point(sWorkPlaneNormal);

				foreach (Element eView in rvtViewList)
				{
					View view = eView as View;

					if (view == null)
						continue;

					if (workPlaneNormal.IsAlmostEqualTo(view.ViewDirection) || workPlaneNormal.Negate().IsAlmostEqualTo(view.ViewDirection))
					{
						rvtView = view;
						return rvtView;
					}
				}
			}

			// rvtView starts as the active view, so the first element of the list is used only
			// when there is no active view.
			if (rvtView == null && rvtViewList != null && rvtViewList.Count > 0)
			{
				rvtView = rvtViewList[0] as View;
			}

			return rvtView;
		}

		/// <summary>
		/// Returns the first valid, non-template 3D view, or the active view if there is none; the
		/// distance builders retry with it after a failure.
		/// </summary>
		View Get3DView()
		{
			View view = m_rvtDoc.ActiveView;
			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View3D));
			foreach (Element eView in rvtViewList)
			{
				View3D view3D = eView as View3D;
				if (view3D == null)
					continue;
				if (view3D.IsValidObject && !view3D.IsTemplate)
				{
					view = view3D;
					break;
				}
			}
			return view;
		}

		/// <summary>
		/// Resolves each Ref through, in order, the sump pit bottom plane id, RefPlaneId,
		/// SketchPlaneId and CurveId; the first that matches decides, and an id in none of them
		/// adds nothing. If the count then differs from the number of Refs, the partial array is
		/// dropped and the references come from form faces instead.
		/// </summary>
		ReferenceArray GetConstraintReferences(XmlNode dimensionNode)
		{
			ReferenceArray refArray = new ReferenceArray();

			if (dimensionNode == null)
				return refArray;

			XmlNodeList refNodeList = dimensionNode.SelectNodes("Ref");

			if (refNodeList == null)
				return refArray;

			foreach (XmlNode refNode in refNodeList)
			{
				string idVal = refNode.Attributes["id"].Value;
				string type = refNode.Attributes["type"].Value;

				long id = Int64.Parse(idVal);

				// A sketch plane in an alignment is logged and adds nothing, which forces the
				// form-face fallback below.
				if ("FamSketchPlane" == type && dimensionNode.Attributes["constraintType"].Value == "CT_ALIGN_GEOMETRY")
				{
					string strError = string.Format(VALMEVIO_TR("id = {0}, Revit对齐约束不支持{1}"), dimensionNode.Attributes["id"].Value, type);
					Utility.WriteToLog(strError);
				}
				else if (DataHelper.GetInstance().SumpPitFoundationBottomPlaneId == id)
				{
					if (DataHelper.GetInstance().SumpPitRevitFloorBottomRef != null)
						refArray.Append(DataHelper.GetInstance().SumpPitRevitFloorBottomRef);
				}
				else if (DataHelper.GetInstance().RefPlaneId.ContainsKey(id))
				{
					//get ReferencePlane/level
					GetReferencePlaneConstraintReferences(refNode, refArray);
				}
				else if (DataHelper.GetInstance().SketchPlaneId.ContainsKey(id))
				{
					//get SketchPlane
					GetSketchPlaneConstraintReferences(refNode, refArray, dimensionNode);
				}
				else if (DataHelper.GetInstance().CurveId.ContainsKey(id))
				{
					//get FamilyCurve
					GetCurveConstraintReferences(refNode, refArray);
				}
			}

			// Example: two Refs, a curve that resolved and an extrusion id found in no map, give
			// size 1 against 2, so every reference is rebuilt from form geometry.
			if (refArray.Size != refNodeList.Count)
			{
				refArray.Clear();
				//SxtrudePlane/SxtrudeDimension/RevolvePlane/RevolveRotation
				refArray = GetGenericFormConstraintReferences(dimensionNode);
			}

			return refArray;
		}

		/// <summary>
		/// if refNode type is referenceplane and level, then get reference in refArray.
		/// </summary>
		/// <param name="refNode"></param>
		/// <param name="refArray"></param>
		private void GetReferencePlaneConstraintReferences(XmlNode refNode, ReferenceArray refArray)
		{
			// Only Refs typed ReferencePlane add a reference; the mapped element is either a
			// reference plane or a level standing in for one.
			string idVal = refNode.Attributes["id"].Value;
			string type = refNode.Attributes["type"].Value;

			long id = Int64.Parse(idVal);

			if ("ReferencePlane" == type)
			{
				ReferencePlane rp = m_rvtDoc.GetElement(DataHelper.GetInstance().RefPlaneId[id]) as ReferencePlane;

				if (rp != null)
				{
					refArray.Append(Utility.GetReference(rp));
				}
				else
				{
					Level level = m_rvtDoc.GetElement(DataHelper.GetInstance().RefPlaneId[id]) as Level;				// this is a +- 0.000 ReferencePlane, relace it with Level
					if (level != null)
					{
						refArray.Append(Utility.GetPlaneReference(level));
					}
				}
			}

			//other Reference
		}

		/// <summary>
		/// For a FamSketchPlane Ref, creates a new reference plane through the sketch plane's
		/// origin in the chosen view and references it. nodePath sets the second and third
		/// arguments: 1 passes the normal and Y vector, 0 passes the X vector and normal, and a
		/// non-numeric path passes X and Y. Any other number creates nothing and falls back to a
		/// level.
		/// </summary>
		private void GetSketchPlaneConstraintReferences(XmlNode refNode, ReferenceArray refArray, XmlNode dimensionNode)
		{
			string idVal = refNode.Attributes["id"].Value;
			string type = refNode.Attributes["type"].Value;
			
			// nodePath is required here, even though a value that does not parse is accepted.
			string sValue = refNode.Attributes["nodePath"].Value;

			long id = -1;
			bool bRes = Int64.TryParse(idVal, out id);

			int iNode = -1;
			bool bValue = Int32.TryParse(sValue, out iNode);

			if ("FamSketchPlane" == type)
			{
				//SketchPlane
				SketchPlane sp = m_rvtDoc.GetElement(DataHelper.GetInstance().SketchPlaneId[id]) as SketchPlane;

				Plane cPlane = sp.GetPlane();

				View constraintView = GetView(dimensionNode);

				ReferencePlane refPlane = null;

				if (bValue)
				{
					if (1 == iNode)
						refPlane = m_rvtDoc.FamilyCreate.NewReferencePlane(cPlane.Origin, cPlane.Normal, cPlane.YVec, constraintView);
					else if (0 == iNode)
						refPlane = m_rvtDoc.FamilyCreate.NewReferencePlane(cPlane.Origin, cPlane.XVec, cPlane.Normal, constraintView);
				}
				else
				{
					refPlane = m_rvtDoc.FamilyCreate.NewReferencePlane(cPlane.Origin, cPlane.XVec, cPlane.YVec, constraintView);
				}
				if (refPlane != null)
				{
					refArray.Append(Utility.GetReference(refPlane));
				}
				else
				{
					Level level = m_rvtDoc.GetElement(DataHelper.GetInstance().SketchPlaneId[id]) as Level;         // this is a + 0.000 level
					if (level != null)
					{
						refArray.Append(Utility.GetPlaneReference(level));
					}
				}
			}

			// Regenerates after every call, whatever the Ref type.
			this.m_rvtDoc.Regenerate();

			//other Reference
		}

		/// <summary>
		/// Handles sketch lines, arcs, NURBS and reference lines. Without refPoint the whole curve
		/// is referenced; with refPoint, converted from mm to feet, the end point or arc center at
		/// that spot is referenced. A refPoint matching none adds nothing, which makes
		/// GetConstraintReferences fall back to form faces.
		/// </summary>
		private void GetCurveConstraintReferences(XmlNode refNode, ReferenceArray refArray)
		{
			string idVal = refNode.Attributes["id"].Value;
			string type = refNode.Attributes["type"].Value;

			XmlAttribute refPointAttr = refNode.Attributes["refPoint"];

			long id = Int64.Parse(idVal);

			if ("Fam2DSketchLine" == type || "Fam2DSketchArc" == type || "ReferenceLine" == type || "Fam2DSketchNurbs" == type)
			{
				if (refPointAttr != null)
				{
					string sRefPointVal = refPointAttr.Value;

					XYZ refPoint = Utility.mmToFeet(Utility.String2Point(sRefPointVal));

					if ("ReferenceLine" == type)
					{
						Element eLine = m_rvtDoc.GetElement(DataHelper.GetInstance().CurveId[id]);
						ModelLine modelLine = eLine as ModelLine;
						ModelArc modelArc = eLine as ModelArc;
						if (modelLine != null)
						{
							XYZ p1 = modelLine.GeometryCurve.GetEndPoint(0);
							XYZ p2 = modelLine.GeometryCurve.GetEndPoint(1);

							// End points are tested in order, so a closed curve whose ends
							// coincide always yields end 0.
							if (refPoint.IsAlmostEqualTo(p1))
							{
								refArray.Append(modelLine.GeometryCurve.GetEndPointReference(0));
							}
							else if (refPoint.IsAlmostEqualTo(p2))
							{
								refArray.Append(modelLine.GeometryCurve.GetEndPointReference(1));
							}
						}
						else if (modelArc != null)
						{
							// when door CT_EQUAL is delete refpoint attribute, strange bug is this.
							Arc arc = modelArc.GeometryCurve as Arc;
							if (refPoint.IsAlmostEqualTo(arc.Center))
							{
								refArray.Append(modelArc.CenterPointReference);
							}
							else if (refPoint.IsAlmostEqualTo(arc.GetEndPoint(0)))
							{
								refArray.Append(modelArc.GeometryCurve.GetEndPointReference(0));
							}
							else if (refPoint.IsAlmostEqualTo(arc.GetEndPoint(1)))
							{
								refArray.Append(modelArc.GeometryCurve.GetEndPointReference(1));
							}
						}
					}
					else
					{
						// For other curve types the end points are tested first and the arc center
						// on its own, so a refPoint at the center adds only the center reference.
						ModelCurve mc = m_rvtDoc.GetElement(DataHelper.GetInstance().CurveId[id]) as ModelCurve;
						if (mc != null)
						{
							XYZ p1 = mc.GeometryCurve.GetEndPoint(0);
							XYZ p2 = mc.GeometryCurve.GetEndPoint(1);

							if (refPoint.IsAlmostEqualTo(p1))
							{
								refArray.Append(mc.GeometryCurve.GetEndPointReference(0));
							}
							else if (refPoint.IsAlmostEqualTo(p2))
							{
								refArray.Append(mc.GeometryCurve.GetEndPointReference(1));
							}
							ModelArc arc = mc as ModelArc;
							if (arc != null)
							{
								Arc cArc = mc.GeometryCurve as Arc;
								if (refPoint.IsAlmostEqualTo(cArc.Center))
								{
									refArray.Append(arc.CenterPointReference);
								}
							}
						}
					}
				}
				else
				{
					ModelCurve mc = m_rvtDoc.GetElement(DataHelper.GetInstance().CurveId[id]) as ModelCurve;
					if (mc != null)
					{
						refArray.Append(mc.GeometryCurve.Reference);
					}
				}
			}
			//other Reference
		}

		/// <summary>
		/// Reads the sill height of the current family type, using the TypeName map when the XML
		/// type was renamed. It then moves every form in GenericFormId up by that height and
		/// records each move in MovedId. Example: a value of 900 becomes about 2.953 ft, so every
		/// form rises by that much.
		/// </summary>
		private void MoveFormInWindow()
		{
			if (BuiltInCategory.OST_Windows != DataHelper.GetInstance().ConvertMethod)
				return;

			XmlNode node = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes");

			if (node == null)
				return;

			string sType = node.Attributes["currentType"].Value;

			if (DataHelper.GetInstance().TypeName.ContainsKey(sType))
				sType = DataHelper.GetInstance().TypeName[sType];

			XmlNode currentType = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes/FamilyType[@name='" + sType + "']");

			if (currentType == null)
				return;

			//Windowsill
			double dWindowSillHeight = 0;
			XmlNode isNode = currentType.SelectSingleNode("familyParameter[@bpName='WindowSillHeightBuiltInParameter']");
			if (isNode == null)
			{
				// When the XML type has no sill parameter, a named family parameter of the current
				// Revit type is read; if it is absent or not a double, the height stays 0 and the
				// forms are moved by a zero vector.
				FamilyParameter fp = m_rvtDoc.FamilyManager.get_Parameter("默认窗台高度");
				if (fp != null && StorageType.Double == fp.StorageType)
				{
					string defValue = m_rvtDoc.FamilyManager.CurrentType.AsValueString(fp);
					dWindowSillHeight = (double)m_rvtDoc.FamilyManager.CurrentType.AsDouble(fp).Value;
				}
			}
			else
			{
				XmlAttribute valueAtr = isNode.Attributes["value"];
				// A sill parameter with no value attribute ends the method with nothing moved.
				if (valueAtr == null)
					return;

				dWindowSillHeight = Utility.mmToFeet(Double.Parse(valueAtr.Value, CultureInfo.InvariantCulture));
			}
			
			XYZ move = XYZ.BasisZ * dWindowSillHeight;

			foreach (KeyValuePair<long, ElementId> pair in DataHelper.GetInstance().GenericFormId)
			{
				ElementTransformUtils.MoveElement(m_rvtDoc, pair.Value, move);
				// MovedId.Add throws if a form already has a recorded move.
				DataHelper.GetInstance().MovedId.Add(pair.Value, move);
			}
		}

		/// <summary>
		/// Finds the first reference plane whose ELEM_REFERENCE_NAME parameter is 32 and moves
		/// every extrusion in GenericFormId along -X by that plane's distance from the origin.
		/// Example: a plane 2 ft away moves them by (-2,0,0) ft. The XML is then shifted to match,
		/// and unlike the window path these moves are not recorded in MovedId.
		/// </summary>
		private void MoveFormInBeam()
		{
			if (BuiltInCategory.OST_StructuralFraming != DataHelper.GetInstance().ConvertMethod)
				return;

			XYZ move = null;

			IList<Element> rpList = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
			foreach (Element e in rpList)
			{
				ReferencePlane rp = e as ReferencePlane;
				if (rp == null)
					continue;
				Plane p = Utility.GetPlane(rp);
				bool bHasV = false;

				foreach (Parameter par in rp.Parameters)
				{
					InternalDefinition def = par.Definition as InternalDefinition;
					if (def == null)
						continue;
					if (BuiltInParameter.ELEM_REFERENCE_NAME == def.BuiltInParameter)
					{
						if (par.AsInteger() == 32)
						{
							bHasV = true;
							double distance = Math.Abs(Utility.Distance(Utility.GetPlane(rp), XYZ.Zero));
							move = -XYZ.BasisX * distance;

							foreach (KeyValuePair<long, ElementId> pair in DataHelper.GetInstance().GenericFormId)
							{
								Extrusion extrusion = m_rvtDoc.GetElement(pair.Value) as Extrusion;
								if (extrusion == null)
									continue;
								ElementTransformUtils.MoveElement(m_rvtDoc, pair.Value, move);
							}
							break;
						}
					}
				}

				// The flag ends the plane loop after the first matching plane, since the inner
				// break leaves only the parameter loop.
				if (bHasV)
				{
					break;
				}
			}

			if (null == move)
				return;

			XmlNode extrusions = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Extrusions");

			if (extrusions == null)
				return;

			// Every Dimension Ref pointing at an extrusion profile line has its refPoint shifted
			// by the same vector in mm, and its parent dimension's startPt and endPt too when both
			// exist, e.g. -609.6 in X for the 2 ft move.
			foreach (XmlNode child in extrusions.SelectNodes("Extrusion"))
			{
				foreach (XmlNode prf in child.SelectNodes("Profile"))
				{
					foreach (XmlNode line in prf.ChildNodes)
					{
						if ("Line" != line.Name)
							continue;
						string id = line.Attributes["id"].Value;

						XmlNodeList refNodeList = m_xmlDoc.SelectNodes("//InterOpToRevit/Dimensions/Dimension/Ref[@id='" + id + "']");
						if (refNodeList == null)
							continue;
						foreach (XmlNode refNode in refNodeList)
						{
							if (refNode.Attributes["refPoint"] == null)
								continue;
							XYZ refPoint = Utility.String2Point(refNode.Attributes["refPoint"].Value);
							refPoint += Utility.FeetTomm(move);
							refNode.Attributes["refPoint"].Value = Utility.Point2String(refPoint);

							XmlAttribute startPtAtr = refNode.ParentNode.Attributes["startPt"];
							XmlAttribute endPtAtr = refNode.ParentNode.Attributes["endPt"];
							if (startPtAtr != null && endPtAtr != null)
							{
								refPoint = Utility.String2Point(startPtAtr.Value);
								refPoint += Utility.FeetTomm(move);
								startPtAtr.Value = Utility.Point2String(refPoint);

								refPoint = Utility.String2Point(endPtAtr.Value);
								refPoint += Utility.FeetTomm(move);
								endPtAtr.Value = Utility.Point2String(refPoint);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds references when some child is a form. Non-form ids go through GetDimensionRef,
		/// and for a form id the first planar face parallel to the child's normal and lying on its
		/// origin (mm) is taken. A face d away still counts when d equals |normal·v| for a recorded
		/// move v, e.g. a form raised 3 ft with normal (0,0,1) accepts a face 3 ft from the stored
		/// origin.
		/// </summary>
		private ReferenceArray GetGenericFormConstraintReferences(XmlNode dimensionNode)
		{
			ReferenceArray refArray = new ReferenceArray();

			if (!CheckGenericFormConstraintReferences(dimensionNode))
				return refArray;
						
			// Walks every child with FirstChild and NextSibling, so every child must carry an id
			// attribute.
			XmlNode child = dimensionNode.FirstChild;

			while (child != null)
			{
				string id = child.Attributes["id"].Value;

				if (!DataHelper.GetInstance().GenericFormId.ContainsKey(Int64.Parse(id)))
				{
					Reference rf = GetDimensionRef(Int64.Parse(id));
					if (rf != null)
					{
						refArray.Append(rf);
					}
				}
				else
				{
					// Extrusion or Blend
					XmlNode nOrigin = child.Attributes["origin"];
					XmlNode nNormal = child.Attributes["normal"];
					XmlNode nRep = child.Attributes["rep"];
					if (nOrigin == null || nNormal == null)
					{
						child = child.NextSibling;
						continue;
					}
					XYZ pOrigin = Utility.String2Point(nOrigin.Value);
					XYZ pNormal = Utility.String2Point(nNormal.Value);
					// rep must be present whenever origin and normal are, since it is parsed here.
					int iRep = Int32.Parse(nRep.Value);

					ElementId formId = DataHelper.GetInstance().GenericFormId[Int64.Parse(id)];
					Element form = m_rvtDoc.GetElement(formId);
					if (form == null)
					{
						child = child.NextSibling;
						continue;
					}
					// last time moved vector;
					List<XYZ> moved = GetMovedVector(formId);

					Options opt = new Options();
					opt.ComputeReferences = true;
					GeometryElement geo = form.get_Geometry(opt);
					var iter = geo.GetEnumerator();
					while (iter.MoveNext())
					{
						GeometryObject obj = iter.Current;
						if (obj is Solid)
						{
							Solid solid = obj as Solid;
							FaceArray faces = solid.Faces;
							foreach (Face f in faces)
							{
								PlanarFace face = f as PlanarFace;
								if (null == (GeometryObject)face)
									continue;
								XYZ origin = Utility.GetNormal(face);
								double dis = Math.Abs(Utility.Distance(face, Utility.mmToFeet(pOrigin)));
								if (dis > 1.0E-06)
								{
									foreach (XYZ v in moved)
									{
										if (Math.Abs(dis - Math.Abs(pNormal.DotProduct(v))) < 1.0E-06)
										{
											dis = 0;
											break;
										}
									}
								}
								if ((origin.IsAlmostEqualTo(pNormal) || origin.Negate().IsAlmostEqualTo(pNormal)) && dis < 1.0E-06)
								{
									refArray.Append(face.Reference);
									// Only the first matching face of each solid is taken.
									break;
								}
							}
						}
					}
				}

				child = child.NextSibling;
			}

			return refArray;
		}

		/// <summary>
		/// Allows only alignment, distance and angle constraints, and requires at least one child
		/// id in GenericFormId; each rejection is logged with the node id.
		/// </summary>
		private bool CheckGenericFormConstraintReferences(XmlNode dimensionNode)
		{
			string ctType = dimensionNode.Attributes["constraintType"].Value;

			if ("CT_ALIGN_GEOMETRY" != ctType && "CT_DISTANCE" != ctType && "CT_ANGLE" != ctType)
			{
				string strError = string.Format(VALMEVIO_TR("id = {0}, Revit拉伸体、放样体等不支持{1}"), dimensionNode.Attributes["id"].Value, ctType);
				Utility.WriteToLog(strError);
				return false;
			}
			bool bHasId = false;
			XmlNode child = dimensionNode.FirstChild;

			while (child != null)
			{
				string sId = child.Attributes["id"].Value;

				if (DataHelper.GetInstance().GenericFormId.ContainsKey(Int64.Parse(sId)))
				{
					bHasId = true;
					break;
				}

				child = child.NextSibling;
			}

			if (!bHasId)
			{
				string strError = string.Format(VALMEVIO_TR("id = {0}, 没有找到对应的ID"), dimensionNode.Attributes["id"].Value);
				Utility.WriteToLog(strError);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resolves one non-form id in the same order as GetConstraintReferences: the sump pit
		/// bottom plane, a reference plane or level, then a curve. A curve resolves only when it is
		/// a model line, and anything else gives null.
		/// </summary>
		private Reference GetDimensionRef(long id)
		{
			if (DataHelper.GetInstance().SumpPitFoundationBottomPlaneId == id)
				return DataHelper.GetInstance().SumpPitRevitFloorBottomRef;

			if (DataHelper.GetInstance().RefPlaneId.ContainsKey(id))
			{
				ReferencePlane rp = m_rvtDoc.GetElement(DataHelper.GetInstance().RefPlaneId[id]) as ReferencePlane;
				if (rp != null)
				{
					return Utility.GetReference(rp);
				}
				Level level = m_rvtDoc.GetElement(DataHelper.GetInstance().RefPlaneId[id]) as Level;				// this is a +- 0.000 ReferencePlane, relace it with Level
				if (level != null)
				{
					return Utility.GetPlaneReference(level);
				}
			}
			else if (DataHelper.GetInstance().CurveId.ContainsKey(id))
			{
				ModelLine mc = m_rvtDoc.GetElement(DataHelper.GetInstance().CurveId[id]) as ModelLine;
				if (mc != null)
				{
					return mc.GeometryCurve.Reference;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the moves that may separate a form from its XML coordinates. That is the form's
		/// own recorded move if it has one, otherwise the recorded moves of its profile curves,
		/// which may be none. The table of profile curve ids for each form is built from the
		/// Extrusions XML on the first call that needs it and cached in DataHelper.FormIdCurveId.
		/// </summary>
		private List<XYZ> GetMovedVector(ElementId formId)
		{
			List<XYZ> lsRes = new List<XYZ>();

			if (DataHelper.GetInstance().MovedId.ContainsKey(formId))
			{
				lsRes.Add(DataHelper.GetInstance().MovedId[formId]);
				return lsRes;
			}
			else
			{
				if (DataHelper.GetInstance().FormIdCurveId.Count == 0)
				{
					XmlNode forms = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Extrusions");
					if (forms == null)
						return lsRes;
					foreach (XmlNode child in forms.ChildNodes)
					{
						List<long> lsIds = new List<long>();
						foreach (XmlNode subChild in child.ChildNodes)
						{
							// Collects the ids of the grandchildren of each Extrusions child, e.g.
							// the lines under each Profile; each of them must carry an id.
							foreach (XmlNode subchild2 in subChild.ChildNodes)
							{
								lsIds.Add(Int64.Parse(subchild2.Attributes["id"].Value));
							}
						}
						DataHelper.GetInstance().FormIdCurveId.Add(Int64.Parse(child.Attributes["id"].Value), lsIds);
					}
				}

				// Reverse lookup from Revit id to XML form id; a form missing from GenericFormId
				// gets an empty list.
				long formNodeId = -1;
				foreach (KeyValuePair<long, ElementId> pair in DataHelper.GetInstance().GenericFormId)
				{
					if (pair.Value == formId)
					{
						formNodeId = pair.Key;
						break;
					}
				}
				if (formNodeId < 0)
					return lsRes;

				List<long> lsCurveIds = null;
				foreach (KeyValuePair<long, List<long>> pair in DataHelper.GetInstance().FormIdCurveId)
				{
					if (pair.Key == formNodeId)
					{
						lsCurveIds = pair.Value;
						break;
					}
				}
				if (lsCurveIds == null)
					return lsRes;
				foreach (long curveId in lsCurveIds)
				{
					if (!DataHelper.GetInstance().CurveId.ContainsKey(curveId))
						continue;
					if (DataHelper.GetInstance().MovedId.ContainsKey(DataHelper.GetInstance().CurveId[curveId]))
					{
						lsRes.Add(DataHelper.GetInstance().MovedId[DataHelper.GetInstance().CurveId[curveId]]);
					}
				}

				if (DataHelper.GetInstance().MovedId.ContainsKey(formId))
				{
					lsRes.Add(DataHelper.GetInstance().MovedId[formId]);
				}

				return lsRes;
			}
		}

		/// <summary>
		/// Measures the offset between the two references of an alignment. movedId is always the
		/// element behind the second reference. Two reference planes, or a type pair not handled
		/// below, return null so nothing moves. When the second reference is a face, dDistance is
		/// the signed gap along its normal, and sRep is set by GetExtrusionFace or GetBlendFace.
		/// </summary>
		private XYZ GetMovedVector(ReferenceArray refArray, ref ElementId movedId, ref string sRep, ref double dDistance)
		{
			if (refArray.Size != 2)
				return null;

			XYZ vector = null;

			//if Upper/Lower two all refplanes structure is not need to move
			Element e0 = m_rvtDoc.GetElement(refArray.get_Item(0));
			Element e1 = m_rvtDoc.GetElement(refArray.get_Item(1));
			Type t0 = e0.GetType();
			Type t1 = e1.GetType();
			if (typeof(ReferencePlane) == t0 && typeof(ReferencePlane) == t1)
			{
				return vector;
			}

			//0
			Level level0 = null, level1 = null;
			ModelLine line0 = null, line1 = null;
			ReferencePlane rp0 = null, rp1 = null;
			PlanarFace face0 = null, face1 = null;

			if (typeof(ReferencePlane) == t0)
			{
				rp0 = e0 as ReferencePlane;
			}
			else if (typeof(ModelLine) == t0)
			{
				line0 = e0 as ModelLine;
			}
			else if (typeof(Floor) == t0)
			{
				face0 = GetFloorBottomFace(e0 as Floor);
				if (null == (GeometryObject)face0)
					return vector;
			}
			else if (typeof(Extrusion) == t0)
			{
				face0 = GetExtrusionFace(e0 as Extrusion, refArray.get_Item(0), ref sRep);
				if (null == (GeometryObject)face0)
					return vector;
			}
			else if (typeof(Autodesk.Revit.DB.Blend) == t0)
			{
				face0 = GetBlendFace(e0 as Blend, refArray.get_Item(0), ref sRep);
				if (null == (GeometryObject)face0)
					return vector;
			}
			else if (typeof(Level) == t0)
			{
				level0 = e0 as Level;
			}
			//1
			if (typeof(ReferencePlane) == t1)
			{
				rp1 = e1 as ReferencePlane;
			}
			else if (typeof(ModelLine) == t1)
			{
				line1 = e1 as ModelLine;
			}
			else if (typeof(Floor) == t1)
			{
				face1 = GetFloorBottomFace(e1 as Floor);
				if (null == (GeometryObject)face1)
					return vector;
			}
			else if (typeof(Extrusion) == t1)
			{
				face1 = GetExtrusionFace(e1 as Extrusion, refArray.get_Item(1), ref sRep);
				if (null == (GeometryObject)face1)
					return vector;
			}
			else if (typeof(Autodesk.Revit.DB.Blend) == t1)
			{
				face1 = GetBlendFace(e1 as Blend, refArray.get_Item(1), ref sRep);
				if (null == (GeometryObject)face1)
					return vector;
			}
			else if (typeof(Level) == t1)
			{
				level1 = e1 as Level;
			}

			XYZ point0 = null;
			XYZ point1 = null;

			if (null != line0)
			{
				if (null != line1)
				{
					Line l0 = line0.GeometryCurve as Line;
					Line l1 = line1.GeometryCurve as Line;
					Line l00 = l0.Clone() as Line;
					l00.MakeUnbound();
					IntersectionResult iResult = l00.Project(l1.GetEndPoint(0));

					vector = l1.GetEndPoint(0) - iResult.XYZPoint;
					movedId = line1.Id;
				}
				else if (null != rp1)
				{
					Plane p1 = Utility.GetPlane(rp1);
					point0 = line0.GeometryCurve.GetEndPoint(0);

					point1 = Utility.Project(p1, point0);
					vector = point1 - point0;
					movedId = rp1.Id;
				}
				else if (null != face1)
				{
					point0 = line0.GeometryCurve.GetEndPoint(0);
					point1 = Utility.Project(face1, point0);
					vector = point1 - point0;
					// dDistance is the reverse vector's component along the face normal, e.g.
					// normal (0,0,1) and vector (0,0,-0.5) give 0.5.
					dDistance = Utility.GetNormal(face1).DotProduct(-vector);
					movedId = face1.Reference.ElementId;
				}
			}
			else if (null != rp0)
			{
				if (null != line1)
				{
					point0 = line1.GeometryCurve.GetEndPoint(0);

					// Picks the line end whose reference equals the second reference by comparing
					// stable representations; if neither end matches, the start point set just
					// above stays.
					if (line1.GeometryCurve.GetEndPointReference(0).ConvertToStableRepresentation(m_rvtDoc) == refArray.get_Item(1).ConvertToStableRepresentation(m_rvtDoc))
					{
						point0 = line1.GeometryCurve.GetEndPoint(0);
					}
					else if (line1.GeometryCurve.GetEndPointReference(1).ConvertToStableRepresentation(m_rvtDoc) == refArray.get_Item(1).ConvertToStableRepresentation(m_rvtDoc))
					{
						point0 = line1.GeometryCurve.GetEndPoint(1);
					}

					Plane p0 = Utility.GetPlane(rp0);
					point1 = Utility.Project(p0, point0);
					vector = point1 - point0;
					movedId = line1.Id;
				}
				else if (null != face1)
				{
					Plane p0 = Utility.GetPlane(rp0);
					point0 = face1.Origin;
					point1 = Utility.Project(p0, point0);
					vector = point1 - point0;
					dDistance = Utility.GetNormal(face1).DotProduct(-vector);
					movedId = face1.Reference.ElementId;
				}
			}
			else if (null != face0)
			{
				if (null != line1)
				{
					point0 = line1.GeometryCurve.GetEndPoint(0);
					point1 = Utility.Project(face0, point0);
					vector = point1 - point0;
					movedId = line1.Id;
				}
				else if (null != rp1)
				{
					point0 = face0.Origin;
					point1 = Utility.Project(Utility.GetPlane(rp1), point0);
					vector = point1 - point0;
					movedId = rp1.Id;
				}
				else if (null != face1)
				{
					point0 = face0.Origin;
					point1 = Utility.Project(face1, point0);
					vector = point1 - point0;
					dDistance = Utility.GetNormal(face1).DotProduct(-vector);
					movedId = face1.Reference.ElementId;
				}
				else if (null != level1)
				{
					// dDistance uses the level's Elevation while the vector uses ProjectElevation;
					// a face at Z 10 with both at 0 gives 10 and (0,0,10).
					dDistance = face0.Origin.Z - level1.Elevation;
					vector = new XYZ(0, 0, face0.Origin.Z - level1.ProjectElevation);
					movedId = level1.Id;
				}
			}
			else if (null != level0)
			{
				if (null != face1)
				{
					dDistance = face1.Origin.Z - level0.ProjectElevation;
					vector = new XYZ(0, 0, face1.Origin.Z - level0.ProjectElevation);
					movedId = face1.Reference.ElementId;
				}
			}

			return vector;
		}

		/// <summary>
		/// Returns the first planar face of the floor whose normal points straight down, or null.
		/// </summary>
		private PlanarFace GetFloorBottomFace(Floor floor)
		{
			Options opt = new Options();
			opt.ComputeReferences = true;
			GeometryElement geo = floor.get_Geometry(opt);
			var iter = geo.GetEnumerator();
			while (iter.MoveNext())
			{
				GeometryObject obj = iter.Current;
				if (obj is Solid)
				{
					Solid solid = obj as Solid;
					FaceArray faces = solid.Faces;
					foreach (Face f in faces)
					{
						PlanarFace face = f as PlanarFace;
						if (null == (GeometryObject)face)
							continue;
						XYZ origin = Utility.GetNormal(face);
						if (origin.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
							return face;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the blend face whose stable representation equals that of refFace. sRep comes from
		/// the second-to-last colon-separated field: "0" gives top, "1" gives bottom, and any other
		/// text is kept as it is. With three or fewer fields sRep is left unchanged.
		/// </summary>
		private PlanarFace GetBlendFace(Blend blend, Reference refFace, ref string sRep)
		{
			// AddIn face stable representation is different

			string sRef = refFace.ConvertToStableRepresentation(m_rvtDoc);

			Options opt = new Options();
			opt.ComputeReferences = true;
			GeometryElement geo = blend.get_Geometry(opt);
			var iter = geo.GetEnumerator();
			while (iter.MoveNext())
			{
				GeometryObject obj = iter.Current;
				if (obj is Solid)
				{
					Solid solid = obj as Solid;
					FaceArray faces = solid.Faces;
					foreach (Face f in faces)
					{
						PlanarFace face = f as PlanarFace;
						if (null == (GeometryObject)face)
							continue;
						if (face.Reference.ConvertToStableRepresentation(m_rvtDoc) == sRef)
						{
							string[] sRepArr = sRef.Split(":".ToCharArray());
							if (sRepArr != null && sRepArr.Length > 2)
							{
								if (sRepArr[sRepArr.Length - 2] == "0")
								{
									sRep = "top";
								}
								else if (sRepArr[sRepArr.Length - 2] == "1")
								{
									sRep = "bottom";
								}
								else
								{
									sRep = sRepArr[sRepArr.Length - 2];
								}
							}
							return face;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same face lookup and sRep rule as GetBlendFace, applied to an extrusion's solids.
		/// </summary>
		private PlanarFace GetExtrusionFace(Extrusion extrusion, Reference refFace, ref string sRep)
		{
			// AddIn face stable representation is different
			string sRef = refFace.ConvertToStableRepresentation(m_rvtDoc);

			Options opt = new Options();
			opt.ComputeReferences = true;
			GeometryElement geo = extrusion.get_Geometry(opt);
			var iter = geo.GetEnumerator();
			while (iter.MoveNext())
			{
				GeometryObject obj = iter.Current;
				if (obj is Solid)
				{
					Solid solid = obj as Solid;
					FaceArray faces = solid.Faces;
					foreach (Face f in faces)
					{
						PlanarFace face = f as PlanarFace;
						if (null == (GeometryObject)face)
							continue;
						if (face.Reference.ConvertToStableRepresentation(m_rvtDoc) == sRef)
						{
							string[] sRepArr = sRef.Split(":".ToCharArray());
							if (sRepArr != null && sRepArr.Length > 2)
							{
								if (sRepArr[sRepArr.Length - 2] == "0")
								{
									sRep = "top";
								}
								else if (sRepArr[sRepArr.Length - 2] == "1")
								{
									sRep = "bottom";
								}
								else
								{
									sRep = sRepArr[sRepArr.Length - 2];
								}
							}
							return face;
						}
					}
				}
			}
			return null;
		}

		#endregion

		#region NewDimension

		/// <summary>
		/// Returns the id of the first Dimension node whose paramLabel names a family parameter, in
		/// any family type, with the given bpName, or -1. Example: a node labelled with a parameter
		/// whose bpName is ColumnHeightBuiltInParameter returns that node's id for that name.
		/// </summary>
		private long GetDimensionByParamName(XmlNode dimensionsNode, string sParamName)
		{
			// Parameter                                                   
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				XmlNode nameAtr = child.Attributes["paramLabel"];
				if (nameAtr == null)
					continue;
				XmlNode paramNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyTypes/FamilyType/familyParameter[@name='" + nameAtr.Value + "']");
				if (paramNode == null || paramNode.Attributes["bpName"] == null)
					continue;

				string bpName = paramNode.Attributes["bpName"].Value;

				if (sParamName == bpName)
				{
					string idVal = child.Attributes["id"].Value;
					return Int64.Parse(idVal);
				}
			}

			return -1;
		}

		/// <summary>
		/// Radius, diameter and angle need at least one reference; every other type needs two. A
		/// flag of "error" rejects the node and logs the family name and the first two references'
		/// element types and ids.
		/// </summary>
		private bool CanNewDimension(XmlNode dimensionNode, ReferenceArray refArray)
		{
			string sIdVal = dimensionNode.Attributes["id"].Value;
			string sCTName = dimensionNode.Attributes["constraintType"].Value;

			if ("CT_RADIUS" == sCTName || "CT_DIAMETER" == sCTName || "CT_ANGLE" == sCTName)
			{
				if (refArray.Size < 1)
				{
					string strError = string.Format(VALMEVIO_TR("id = {0}, 约束引用的个数为0"), sIdVal);
					Utility.WriteToLog(strError);
					return false;
				}
			}
			else
			{
				if (refArray.Size < 2)
				{
					string strError = string.Format(VALMEVIO_TR("id = {0}, 约束引用的个数少于2"), sIdVal);
					Utility.WriteToLog(strError);
					return false;
				}
			}

			XmlAttribute flagAtr = dimensionNode.Attributes["flag"];
			if (flagAtr != null)
			{
				if (flagAtr.Value == "error")
				{
					string strError = string.Format(VALMEVIO_TR("Error: 族'{0}'的对齐有错, {1}(id={2})和{3}(id={4})没有对齐, 可能是源文件的拓扑出错引起的，此族的约束不能正确转换。"),
							Utility.GetFamilyName(m_xmlDoc), m_rvtDoc.GetElement(refArray.get_Item(0)).GetType().Name, refArray.get_Item(0).ElementId.ToString(), 
							m_rvtDoc.GetElement(refArray.get_Item(1)).GetType().Name, refArray.get_Item(1).ElementId.ToString());
					Utility.WriteToLog(strError);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only the first two references are aligned, and CheckGeometryAlign may move geometry
		/// before NewAlignment runs.
		/// </summary>
		private Dimension NewAlignDimension(View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			//1./if door cpp, then check wether door with host is aligned, if not cpp need aligned. 
			CheckGeometryAlign(refArray);

			//2.
			dim = m_rvtDoc.FamilyCreate.NewAlignment(view, refArray.get_Item(0), refArray.get_Item(1));

			return dim;
		}

		/// <summary>
		/// Builds one linear dimension along startPt to endPt over every reference and sets
		/// AreSegmentsEqual from segsEqual. segsEqual, isVisibleOutSketch, startPt and endPt must
		/// all exist, since reading them throws before the try; a creation error is logged and null
		/// returned.
		/// </summary>
		private Dimension NewEqualDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			Dimension dim = null;
			string sIdVal = dimensionNode.Attributes["id"].Value;

			string sSegsEqual = dimensionNode.Attributes["segsEqual"].Value;
			string sIsVisible = dimensionNode.Attributes["isVisibleOutSketch"].Value;

			string sStartPt = dimensionNode.Attributes["startPt"].Value;
			string sEndPt = dimensionNode.Attributes["endPt"].Value;
			Line lineBound = Line.CreateBound(Utility.mmToFeet(Utility.String2Point(sStartPt)), Utility.mmToFeet(Utility.String2Point(sEndPt)));

			try
			{
				dim = m_rvtDoc.FamilyCreate.NewDimension(view, lineBound, refArray);

				if (dim != null)	// UAT bug 6.3 - crash for linear arrays
					dim.AreSegmentsEqual = Boolean.Parse(sSegsEqual);
			}
			catch (Exception ex)
			{
				string strError = string.Format(VALMEVIO_TR("Error: 约束'{0}'报错'{1}'，请检查原文件."), sIdVal, ex.Message);
				Utility.WriteToLog(strError);
			}

			return dim;
		}

		/// <summary>
		/// Angle dimensions built here are locked.
		/// </summary>
		private Dimension NewAngleDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			dim = ConvertAngleConstraint(view, dimensionNode, refArray);

			if (dim == null)
				return null;

			dim.IsLocked = true;

			return dim;
		}

		/// <summary>
		/// Uses the first reference and the origin point converted from mm to feet.
		/// </summary>
		private Dimension NewRadiusDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			string sOrigin = dimensionNode.Attributes["origin"].Value;

			XYZ origin = Utility.mmToFeet(Utility.String2Point(sOrigin));

			dim = m_rvtDoc.FamilyCreate.NewRadialDimension(view, refArray.get_Item(0), origin);
			return dim;
		}

		private Dimension NewDiameterDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			string sOrigin = dimensionNode.Attributes["origin"].Value;

			XYZ origin = Utility.mmToFeet(Utility.String2Point(sOrigin));

			dim = m_rvtDoc.FamilyCreate.NewDiameterDimension(view, refArray.get_Item(0), origin);
			return dim;
		}

		/// <summary>
		/// Rejects start and end points closer than 1e-6 ft after conversion, for example two equal
		/// points, logging the family and node id and returning null. Creation is tried in the
		/// given view, then retried in the first 3D view; only two-reference dimensions are locked.
		/// </summary>
		private Dimension NewDistanceDimension(XmlNode dimensionNode, View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			string sIdVal = dimensionNode.Attributes["id"].Value;

			string sStartPt = dimensionNode.Attributes["startPt"].Value;
			string sEndPt = dimensionNode.Attributes["endPt"].Value;

			XYZ startPt = Utility.mmToFeet(Utility.String2Point(sStartPt));
			XYZ endPt = Utility.mmToFeet(Utility.String2Point(sEndPt));
			if (startPt.DistanceTo(endPt) < 1.0E-06)
			{
				string strError = string.Format(VALMEVIO_TR("Error: 族'{0}'的距离约束'{1}'的两点重合，此族的约束不能正确转换。"), Utility.GetFamilyName(m_xmlDoc), sIdVal);
				Utility.WriteToLog(strError);
				return null;
			}
			Line lineBound = Line.CreateBound(startPt, endPt);

			bool bOK = true;
			try
			{
				dim = m_rvtDoc.FamilyCreate.NewDimension(view, lineBound, refArray);
			}
			catch (Exception ex)
			{
				Utility.WriteToLog(ex.Message);
				bOK = false;
			}

			if (!bOK)
			{
				dim = m_rvtDoc.FamilyCreate.NewDimension(Get3DView(), lineBound, refArray);
			}
			if (refArray.Size == 2)
				dim.IsLocked = true;

			return dim;
		}

		/// <summary>
		/// Variant for points already in feet, with no coincidence check; it uses the same 3D-view
		/// retry and locking rule.
		/// </summary>
		private Dimension NewDistanceDimension(XYZ startPt, XYZ endPt, View view, ReferenceArray refArray)
		{
			Dimension dim = null;

			Line lineBound = Line.CreateBound(startPt, endPt);

			bool bOK = true;
			try
			{
				dim = m_rvtDoc.FamilyCreate.NewDimension(view, lineBound, refArray);
			}
			catch (Exception ex)
			{
				Utility.WriteToLog(ex.Message);
				bOK = false;
			}

			if (!bOK)
			{
				dim = m_rvtDoc.FamilyCreate.NewDimension(Get3DView(), lineBound, refArray);
			}
			if (refArray.Size == 2)
				dim.IsLocked = true;

			return dim;
		}

		#endregion
		#region SetFamilyLabel

		/// <summary>
		/// Labels or locks every dimension recorded in DimId for a node of this Dimensions list;
		/// ids without a Dimension element are passed over.
		/// </summary>
		private void SetFamilyLabel(XmlNode dimensionsNode)
		{
			foreach (XmlNode child in dimensionsNode.ChildNodes)
			{
				string sIdVal = child.Attributes["id"].Value;

				long lDimId = Int64.Parse(sIdVal);
				if (DataHelper.GetInstance().DimId.ContainsKey(lDimId))
				{
					Dimension dim = m_rvtDoc.GetElement(DataHelper.GetInstance().DimId[lDimId]) as Dimension;
					if (dim == null)
						continue;
					SetParamLabel(dim, child);
				}
			}
		}

		/// <summary>
		/// A labelled node gets the family parameter of that name when it exists, except one named
		/// parameter for sump pits, which is left unlabelled. An unlabelled node other than radius,
		/// diameter, equal or ratio is locked when it has at most two references. Failures are
		/// logged, not thrown.
		/// </summary>
		private void SetParamLabel(Dimension dim, XmlNode dimensionNode)
		{
			if (dim == null || dimensionNode == null)
				return;
			XmlAttribute paramAtr = dimensionNode.Attributes["paramLabel"];
			if (paramAtr != null)
			{
				if (paramAtr.Value == "筏板厚度" && DataHelper.GetInstance().VALMEVIOCategory == "BIC_SUMP_PIT")
					return;
				FamilyParameter dimParam = m_rvtDoc.FamilyManager.get_Parameter(paramAtr.Value);
				if (dimParam != null)
				{
					try
					{
						dim.FamilyLabel = dimParam;
					}
					catch (Exception ex)
					{
						Utility.WriteToLog(ex.Message);
					}
				}
			}
			else
			{
				string sCTName = dimensionNode.Attributes["constraintType"].Value;
				if ("CT_RADIUS" == sCTName || "CT_DIAMETER" == sCTName || "CT_EQUAL" == sCTName || "CT_DISTANCE_RATIO" == sCTName)
				{
					return;
				}

				try
				{
					if (dim.References != null && dim.References.Size <= 2)
						dim.IsLocked = true;
				}
				catch (Exception ex)
				{
					string strError = string.Format(VALMEVIO_TR("id = {0}, {1}"), dimensionNode.Attributes["id"].Value, ex.Message);
					Utility.WriteToLog(strError);
				}
			}
		}

		#endregion
		#region Set FootLevel Dimension
		/// <summary>
		/// For columns, takes a level at zero elevation and a non-zero one and the first view
		/// looking along -Y. For every extrusion, upward faces at height 3000, converted from mm,
		/// are aligned with the non-zero level. Downward faces at Z 0 are aligned with the zero
		/// level, since normal·origin there is -Z compared with an elevation of about 0.
		/// </summary>
		void ConvertColumnDimension()
		{
			if ("BICU_STRUCTURE_COLUMN" != DataHelper.GetInstance().VALMEVIOCategory &&
				"BIC_COLUMN" != DataHelper.GetInstance().VALMEVIOCategory)
				return;

			Level level0 = null;
			Level level1 = null;

			IList<Element> levelList = Utility.FindElement(m_rvtDoc, typeof(Level));
			foreach (Element e in levelList)
			{
				Level level = e as Level;
				if (level == null)
					continue;
				// Levels are sorted by elevation; when several qualify, the last one enumerated is
				// kept.
				if (Math.Abs(level.Elevation) < 1.0E-06)
				{
					level1 = level;
				}
				else if (Math.Abs(level.Elevation) > 1.0E-06)
				{
					level0 = level;
				}
			}
			if (level0 == null || level1 == null)
				return;
			// 找立面视图
			XYZ forward = new XYZ(0, -1, 0);
			View rvtView = m_rvtDoc.ActiveView;
			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View));
			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;
				if (view == null)
					continue;
				if (forward.IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					break;
				}
			}
			// rvtView starts as the active view, so the first listed view is used only when there
			// is no active view.
			if (rvtView == null && rvtViewList != null && rvtViewList.Count > 0)
				rvtView = rvtViewList[0] as View;

			if (rvtView == null)
				return;

			//对齐非几何中点的参照标高
			foreach(ElementId id in DataHelper.GetInstance().GenericFormId.Values)
			{
				Extrusion ext = m_rvtDoc.GetElement(id) as Extrusion;
				if (ext == null)
					continue;
				Options opt = new Options();
				opt.ComputeReferences = true;
				GeometryElement geo = ext.get_Geometry(opt);
				var iter = geo.GetEnumerator();
				while (iter.MoveNext())
				{
					GeometryObject obj = iter.Current;
					if (obj is Solid)
					{
						Solid solid = obj as Solid;
						FaceArray faces = solid.Faces;
						foreach (Face f in faces)
						{
							PlanarFace face = f as PlanarFace;
							if (null == (GeometryObject)face)
								continue;
							XYZ normal = Utility.GetNormal(face);
							if (normal.IsAlmostEqualTo(XYZ.BasisZ) && Math.Abs(normal.DotProduct(face.Origin) - Utility.mmToFeet(3000)) < 1.0E-06)
							{
								ReferenceArray refArray = new ReferenceArray();

								refArray.Append(face.Reference);
								refArray.Append(Utility.GetPlaneReference(level0));

								// Goes through NewAlignDimension, so CheckGeometryAlign may move
								// the face or level before the alignment is made.
								Dimension dim = NewAlignDimension(rvtView, refArray);
							}
							else if (normal.IsAlmostEqualTo(XYZ.BasisZ.Negate()) && Math.Abs(normal.DotProduct(face.Origin) - level1.Elevation) < 1.0E-06)
							{
								ReferenceArray refArray = new ReferenceArray();

								refArray.Append(face.Reference);
								refArray.Append(Utility.GetPlaneReference(level1));

								Dimension dim = NewAlignDimension(rvtView, refArray);
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// For pile caps, requires a level at zero elevation and picks the first view looking along
		/// -Y. For each extrusion solid it dimensions its last upward face against its last
		/// downward face along a vertical line at x = y = 0. Example: faces at Z 0 and -10 ft give
		/// the line from (0,0,0) to (0,0,-10). The dimension takes the first of two named
		/// parameters that exists.
		/// </summary>
		void ConvertPileFoundationDimension()
		{
			if ("BICU_CONCRETE_PILE_FOUNDATION_CAP" != DataHelper.GetInstance().VALMEVIOCategory)
				return;

			Level level0 = null;

			IList<Element> levelList = Utility.FindElement(m_rvtDoc, typeof(Level));
			foreach (Element e in levelList)
			{
				Level level = e as Level;
				if (level == null)
					continue;
				if (Math.Abs(level.Elevation) < 1.0E-06)
				{
					level0 = level;
				}
			}

			if (level0 == null)
				return;
			// 找立面视图
			XYZ forward = new XYZ(0, -1, 0);
			View rvtView = m_rvtDoc.ActiveView;
			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View));
			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;
				if (view == null)
					continue;
				if (forward.IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					break;
				}
			}
			if (rvtView == null && rvtViewList != null && rvtViewList.Count > 0)
				rvtView = rvtViewList[0] as View;

			if (rvtView == null)
				return;

			//对齐非几何中点的参照标高
			foreach (ElementId id in DataHelper.GetInstance().GenericFormId.Values)
			{
				Extrusion ext = m_rvtDoc.GetElement(id) as Extrusion;
				if (ext == null)
					continue;
				Options opt = new Options();
				opt.ComputeReferences = true;
				GeometryElement geo = ext.get_Geometry(opt);
				var iter = geo.GetEnumerator();
				while (iter.MoveNext())
				{
					GeometryObject obj = iter.Current;
					if (obj is Solid)
					{
						Solid solid = obj as Solid;

						FaceArray faces = solid.Faces;
						PlanarFace upper = null;
						PlanarFace lower = null;
						foreach (Face f in faces)
						{
							PlanarFace face = f as PlanarFace;
							if (null == (GeometryObject)face)
								continue;
							if (Utility.GetNormal(face).IsAlmostEqualTo(XYZ.BasisZ))
								upper = face;
							if (Utility.GetNormal(face).IsAlmostEqualTo(XYZ.BasisZ.Negate()))
								lower = face;
						}
						if (null != upper && null != lower)
						{
							ReferenceArray refArray = new ReferenceArray();

							refArray.Append(upper.Reference);
							refArray.Append(lower.Reference);

							XYZ startPt = new XYZ(0, 0, upper.Origin.Z);
							XYZ endPt = new XYZ(0, 0, lower.Origin.Z);
							Dimension dim = NewDistanceDimension(startPt, endPt, rvtView, refArray);
							FamilyParameter fp = m_rvtDoc.FamilyManager.get_Parameter(Utility.VALMEVIO_TR("高度"));
							if (null != fp)
							{
								dim.FamilyLabel = fp;
							}
							else
							{
								fp = m_rvtDoc.FamilyManager.get_Parameter(Utility.VALMEVIO_TR("桩长"));
								if (null != fp)
								{
									dim.FamilyLabel = fp;
								}
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// For line families, dimensions each extrusion solid's last -X face against its last +X
		/// face. The line runs from (0,0,left X) to (0,0,right X), so its length equals the X gap,
		/// e.g. faces at x 0 and 5 ft give a 5 ft line. It is labelled with a named parameter when
		/// that exists.
		/// </summary>
		void ConvertLineFamilyDimension()
		{
			if ("BIC_LINE_FAMILY" != DataHelper.GetInstance().VALMEVIOCategory)
				return;

			// 找剖面视图
			XYZ forward = new XYZ(0, -1, 0);
			View rvtView = m_rvtDoc.ActiveView;
			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View));
			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;
				if (view == null)
					continue;
				if (forward.IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					break;
				}
			}
			if (rvtView == null && rvtViewList != null && rvtViewList.Count > 0)
				rvtView = rvtViewList[0] as View;

			if (rvtView == null)
				return;

			//对齐非几何中点的参照标高
			foreach (ElementId id in DataHelper.GetInstance().GenericFormId.Values)
			{
				Extrusion ext = m_rvtDoc.GetElement(id) as Extrusion;
				if (ext == null)
					continue;
				Options opt = new Options();
				opt.ComputeReferences = true;
				GeometryElement geo = ext.get_Geometry(opt);
				var iter = geo.GetEnumerator();
				while (iter.MoveNext())
				{
					GeometryObject obj = iter.Current;
					if (obj is Solid)
					{
						Solid solid = obj as Solid;

						FaceArray faces = solid.Faces;
						PlanarFace left = null;
						PlanarFace right = null;
						foreach (Face f in faces)
						{
							PlanarFace face = f as PlanarFace;
							if (null == (GeometryObject)face)
								continue;
							if (Utility.GetNormal(face).IsAlmostEqualTo(XYZ.BasisX.Negate()))
								left = face;
							if (Utility.GetNormal(face).IsAlmostEqualTo(XYZ.BasisX))
								right = face;
						}
						if (null != left && null != right)
						{
							ReferenceArray refArray = new ReferenceArray();

							refArray.Append(left.Reference);
							refArray.Append(right.Reference);

							XYZ startPt = new XYZ(0, 0, left.Origin.X);
							XYZ endPt = new XYZ(0, 0, right.Origin.X);
							Dimension dim = NewDistanceDimension(startPt, endPt, rvtView, refArray);
							FamilyParameter fp = m_rvtDoc.FamilyManager.get_Parameter("长度");
							if (null != fp)
							{
								dim.FamilyLabel = fp;
							}
						}
					}
				}
			}

		}
		#endregion
		# region ConvertMJCBeamDimension

		/// <summary>
		/// For the MJC concrete beam category, stores as leftPlane and rightPlane the reference
		/// planes whose ELEM_REFERENCE_NAME is 32 and 33. In the first view looking along +Z, each
		/// extrusion face parallel to one of them with the same origin X is aligned to it.
		/// </summary>
		void ConvertMJCBeamDimension()
		{
			if ("MJC_CONCRETE_BEAM" != DataHelper.GetInstance().VALMEVIOCategory)
				return;

			ReferencePlane leftPlane = null;
			ReferencePlane rightPlane = null;

			IList<Element> rpList = Utility.FindElement(m_rvtDoc, typeof(ReferencePlane));
			foreach (Element e in rpList)
			{
				ReferencePlane rp = e as ReferencePlane;
				if (rp == null)
					continue;
				Plane p = Utility.GetPlane(rp);

				foreach (Parameter par in rp.Parameters)
				{
					InternalDefinition def = par.Definition as InternalDefinition;
					if (def == null)
						continue;
					if (BuiltInParameter.ELEM_REFERENCE_NAME == def.BuiltInParameter)
					{
						if (par.AsInteger() == 32)
						{
							leftPlane = rp;
							break;
						}
						if (par.AsInteger() == 33)
						{
							rightPlane = rp;
							break;
						}
					}
				}

				// The inner breaks leave only the parameter loop, so the plane loop goes on until
				// both planes are found.
				if (null != leftPlane && null != rightPlane)
				{
					break;
				}
			}

			if (leftPlane == null || rightPlane == null)
				return;
			// 找剖面视图
			XYZ forward = new XYZ(0, 0, 1);
			View rvtView = m_rvtDoc.ActiveView;
			IList<Element> rvtViewList = Utility.FindElement(m_rvtDoc, typeof(View));
			foreach (Element eView in rvtViewList)
			{
				View view = eView as View;
				if (view == null)
					continue;
				if (forward.IsAlmostEqualTo(view.ViewDirection))
				{
					rvtView = view;
					break;
				}
			}
			if (rvtView == null && rvtViewList != null && rvtViewList.Count > 0)
				rvtView = rvtViewList[0] as View;

			if (rvtView == null)
				return;

			//对齐非几何中点的参照标高
			foreach (ElementId id in DataHelper.GetInstance().GenericFormId.Values)
			{
				Extrusion ext = m_rvtDoc.GetElement(id) as Extrusion;
				if (ext == null)
					continue;
				Options opt = new Options();
				opt.ComputeReferences = true;
				GeometryElement geo = ext.get_Geometry(opt);
				var iter = geo.GetEnumerator();
				while (iter.MoveNext())
				{
					GeometryObject obj = iter.Current;
					if (obj is Solid)
					{
						Solid solid = obj as Solid;
						FaceArray faces = solid.Faces;
						foreach (Face f in faces)
						{
							PlanarFace face = f as PlanarFace;
							if (null == (GeometryObject)face)
								continue;
							XYZ normal = Utility.GetNormal(face);
							if ((normal.IsAlmostEqualTo(Utility.GetPlane(leftPlane).Normal) ||
                                normal.IsAlmostEqualTo(Utility.GetPlane(leftPlane).Normal.Negate())) && Math.Abs(Utility.GetPlane(leftPlane).Origin.X - face.Origin.X) < 1.0E-06)
							{
								ReferenceArray refArray = new ReferenceArray();

								refArray.Append(face.Reference);
								refArray.Append(Utility.GetReference(leftPlane));

								Dimension dim = NewAlignDimension(rvtView, refArray);
							}
							else if ((normal.IsAlmostEqualTo(Utility.GetPlane(rightPlane).Normal) ||
                                normal.IsAlmostEqualTo(Utility.GetPlane(rightPlane).Normal.Negate())) && Math.Abs(Utility.GetPlane(rightPlane).Origin.X - face.Origin.X) < 1.0E-06)
							{
								ReferenceArray refArray = new ReferenceArray();

								refArray.Append(face.Reference);
								refArray.Append(Utility.GetReference(rightPlane));

								Dimension dim = NewAlignDimension(rvtView, refArray);
							}
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Thin wrapper so the log and error texts built in this class pass through
		/// Utility.VALMEVIO_TR.
		/// </summary>
		private string VALMEVIO_TR(string sSourceText)
		{
			return Utility.VALMEVIO_TR(sSourceText);
		}
	}
}
