/*
 * Contract for exporting a family from one instance in stages: cache its geometry parameters,
 * rebuild the model from new parameter values keyed by name, then export the family.
 */
using System.Collections.Generic;
using System.Xml;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter
{
    /// <summary>
    /// One export overload writes into an XML node; the other fills a list passed by ref and takes
    /// a temporary directory.
    /// </summary>
    interface InterfaceExportFamilyWithGeometryParameterBaseonInstance
    {
        ///1.讲族模型段整理到缓存中
        void AddInstanceGeometryParameter2Cache(Document rvtDoc, FamilyInstance fInstance);

        ///2.根据参数的变化更新模型
        void UpdateFamilyAccordingtoGeometryParameter(Document rvtDoc, Dictionary<string, double> dic);

        ///3.导出族
        void ExportFamily(Document rvtDoc, Family family, XmlNode rootNode, XmlDocument xmlDoc,
                                          string sFamilyXmlPath, string sParentFamilyName);

        ///3.导出族
        void ExportFamily(Document rvtDoc, Family family, ref List<NonParametricFamilyInfo> listFInfos, string sFamilyXmlPath, 
                          string sParentFamilyName, string sTempDir);
    }
}
