/*
 * Converts the nodes under InterOpToRevit/Materials into Revit materials with a colour,
 * transparency and shininess. Each source id is recorded against its new ElementId in DataHelper's
 * shared MaterialId map. SetMaterialId and GetMaterialId read only that map, so Create has to run
 * before them. A failure in one node is reported through Utility.ShowError, and the remaining
 * nodes are still converted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using InterOpVALMEVIO.CreateFamily;
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateMaterial
    {
        /// <summary>
        /// Written to a generic form by SetMaterialId.
        /// </summary>
        private const BuiltInParameter GenericFormMaterialParameter = (BuiltInParameter)(-1002107);

        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;

        public CreateMaterial(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
        }

        /// <summary>
        /// Returns false when the document or XML is missing or there is no Materials node.
        /// Otherwise it returns true even if individual nodes failed. The finally block balances
        /// IncreaseIndent on every exit, including the early return.
        /// </summary>
        public bool Create()
        {
            if (null == m_rvtDoc || null == m_xmlDoc)
            {
                return false;
            }
            try
            {
                Utility.IncreaseIndent();
                XmlNode materialRootNode = m_xmlDoc.SelectSingleNode("//InterOpToRevit/Materials");
                if (null == materialRootNode)
                {
                    return false;
                }
                XmlNodeList nodeList = materialRootNode.ChildNodes;
                foreach (XmlNode materialNode in nodeList)
                {
                    ConvertOneMaterial(materialNode);
                }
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
        /// A negative materialId means no material is assigned. An id that is not in the map leaves
        /// the form's parameter unchanged, and long.Parse throws on text that is not an integer.
        /// </summary>
        public static void SetMaterialId(XmlNode formNode, GenericForm genericForm)
        {
            string materialIdValue = formNode.Attributes["materialId"].Value;

            long materialId = long.Parse(materialIdValue);
            if (materialId < 0)
            {
                return;
            }
            if (DataHelper.GetInstance().MaterialId.ContainsKey(materialId))
            {
                Utility.SetParameter(genericForm.Parameters,
                    GenericFormMaterialParameter,
                    DataHelper.GetInstance().MaterialId[materialId]);
            }

        }

        /// <summary>
        /// Compares names without regard to case, and only among materials recorded by Create, not
        /// every material in the document. It returns the first match in dictionary order.
        /// </summary>
        public static ElementId GetMaterialId(Document rvtDoc, string sName)
        {
            foreach (KeyValuePair<long, ElementId> item in DataHelper.GetInstance().MaterialId)
            {
                Material currMaterial = rvtDoc.GetElement(item.Value) as Material;
                if (null == currMaterial)
                {
                    continue;
                }
                if (string.Compare(currMaterial.Name, sName, true) == 0)
                {
                    return currMaterial.Id;
                }
            }
            return ElementId.InvalidElementId;
        }

        #region Private Function
        /// <summary>
        /// All six attributes, including "texureFile" spelled as it is, are required. If any is
        /// missing, the method returns before anything is created.
        /// </summary>
        private void ConvertOneMaterial(XmlNode materialNode)
        {
            try
            {
                if (null == materialNode.Attributes["id"])
                {
                    return;
                }
                string idStr = materialNode.Attributes["id"].Value;
                if (null == materialNode.Attributes["name"])
                {
                    return;
                }
                string nameStr = materialNode.Attributes["name"].Value;
                if (null == materialNode.Attributes["diffuse"])
                {
                    return;
                }
                string diffuseStr = materialNode.Attributes["diffuse"].Value;
                if (null == materialNode.Attributes["transparency"])
                {
                    return;
                }
                string transparencyStr = materialNode.Attributes["transparency"].Value;
                if (null == materialNode.Attributes["shininess"])
                {
                    return;
                }
                string shininessStr = materialNode.Attributes["shininess"].Value;
                if (null == materialNode.Attributes["texureFile"])
                {
                    return;
                }
                string texureFileStr = materialNode.Attributes["texureFile"].Value;

                ElementId materialElemId = Material.Create(m_rvtDoc, nameStr);
                if (materialElemId == ElementId.InvalidElementId)
                {
                    return;
                }
                Material mat = m_rvtDoc.GetElement(materialElemId) as Material;
                if (null == mat)
                {
                    return;
                }
                // Components are expected in the range 0 to 1 and scaled to bytes with truncation,
                // so 0.5 gives 127.
                Vector4d diffuse = Utility.String2Vector4d(diffuseStr);
                Byte R = (Byte)(diffuse.X * 255);
                Byte G = (Byte)(diffuse.Y * 255);
                Byte B = (Byte)(diffuse.Z * 255);
                Autodesk.Revit.DB.Color color = new Autodesk.Revit.DB.Color(R, G, B);
                mat.Color = color;
                // The stored value is inverted: an attribute of 1.0 gives Revit transparency 0,
                // and 0.25 gives 75.
                mat.Transparency = 100 - (int)(double.Parse(transparencyStr, CultureInfo.InvariantCulture) * 100);
                // Shininess is truncated toward zero, so 64.9 becomes 64.
                mat.Shininess = (int)double.Parse(shininessStr, CultureInfo.InvariantCulture);

                // A repeated source id makes Add throw into the catch below. The material just
                // created stays in the document but is not recorded, and the appearance step is
                // skipped.
                DataHelper.GetInstance().MaterialId.Add(long.Parse(idStr), materialElemId);

                if (Utility.GetRevitVerion(m_rvtApp) >= 20182)
                {
                    ConvertOneMaterialAppearance(mat, nameStr, color, double.Parse(transparencyStr, CultureInfo.InvariantCulture), texureFileStr);
                }


            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
        }

        private void ConvertOneMaterialAppearance(Material material, string sName, Autodesk.Revit.DB.Color color, double dTransparency, string sTexureFile)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
            }
        }

        private AppearanceAssetElement DuplicateAppearanceAssetElement(string name)
        {
            return null;
        }
        #endregion
    }
}
