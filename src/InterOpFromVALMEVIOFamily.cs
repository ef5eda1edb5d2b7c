using System;
using System.Xml;

using Autodesk.Revit.DB;

using InterOpVALMEVIO.CreateFamily;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// This class builds the content of a family document from an "InterOpToRevit" family XML. The
    /// steps run in the order their data depends on: the category state, then materials, types and
    /// parameters, reference planes and lines, then the forms, and last the dimensions that refer
    /// to all of them.
    /// </summary>
    public class InterOpFromVALMEVIOFamily
    {
        public InterOpFromVALMEVIOFamily()
        {
        }

        public bool ConvertFromVALMEVIO(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            try
            {
                InitData(rvtDoc, xmlDoc);
                Utility.SetFamilyCategory(rvtDoc, xmlDoc);

                // 检查开洞，必要时加大墙（自带事务）
                if (!CreateOpening.CheckOpening(rvtDoc, xmlDoc))
                {
                    return false;
                }

                using (Transaction tr = new Transaction(rvtDoc, "Convert Family Data"))
                {
                    tr.Start();
                    // Materials come first, because material parameters are set by material name.
                    new CreateMaterial(rvtApp, rvtDoc, xmlDoc).Create();
                    // A false here means the family's formulas cannot be carried over, so nothing
                    // of this family is kept.
                    if (!new CreateParameter(rvtApp, rvtDoc, xmlDoc).Create())
                    {
                        tr.RollBack();
                        return false;
                    }
                    new CreateReferencePlane(rvtDoc, xmlDoc).Create();
                    new CreateReferenceLine(rvtApp, rvtDoc, xmlDoc).CreateElbowComponentReferenceLine();
                    new CreateProfileFamily(rvtDoc, xmlDoc).Create();
                    tr.Commit();
                }

                // Sketch planes are made on demand by each form from this work-plane list, on a
                // level, a reference plane or a face of a form made before it.
                new SortElementByWorkPlane(xmlDoc).Sort();
                // Opens one transaction per form.
                new CreateElementByWorkPlane(rvtApp, rvtDoc, xmlDoc).Create();

                using (Transaction tr = new Transaction(rvtDoc, "Convert Family Forms"))
                {
                    tr.Start();
                    XmlNode mepNode = xmlDoc.SelectSingleNode("//InterOpToRevit/MEPConnectors");
                    if (null != mepNode)
                    {
                        new CreateMEPConnector(rvtApp, rvtDoc, xmlDoc).Create(mepNode);
                    }
                    new CreateOpening(rvtApp, rvtDoc, xmlDoc).Create();
                    new CreateFloor(rvtApp, rvtDoc, xmlDoc).Create();
                    new CreateDimension(rvtApp, rvtDoc, xmlDoc).Create();
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds only the one family type sTypeName with its parameters. The caller imports the
        /// type's geometry as a DWG afterwards and sets the category itself.
        /// </summary>
        public bool ConvertFromVALMEVIO4Geometry(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc, string sTypeName)
        {
            try
            {
                InitData(rvtDoc, xmlDoc);

                using (Transaction tr = new Transaction(rvtDoc, "Convert Family Type"))
                {
                    tr.Start();
                    new CreateMaterial(rvtApp, rvtDoc, xmlDoc).Create();
                    if (!new CreateParameter(rvtApp, rvtDoc, xmlDoc).CreateOnlyOneFamilyTypeParameter(sTypeName))
                    {
                        tr.RollBack();
                        return false;
                    }
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the id maps of the previous import and sets the category state the builders read.
        /// It runs outside a transaction, because the cornice category adds its subcategory in a
        /// transaction of its own.
        /// </summary>
        private void InitData(Document rvtDoc, XmlDocument xmlDoc)
        {
            DataHelper.GetInstance().Init();
            DataHelper.GetInstance().VALMEVIOCategory = Utility.GetBuiltInCategory(xmlDoc);
            DataHelper.GetInstance().ConvertMethod = CategoryHelper.GetRevitCategory(rvtDoc, xmlDoc, DataHelper.GetInstance().VALMEVIOCategory);
        }
    }
}
