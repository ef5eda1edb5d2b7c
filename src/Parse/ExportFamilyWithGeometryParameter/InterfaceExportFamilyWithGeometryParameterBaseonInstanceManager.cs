/*
 * Hands out one export handler per family ElementId, chosen by the family's category: structural
 * and architectural columns get the column exporter, and all others get the default exporter.
 * Handlers are created on first request and kept in a dictionary for the life of the single shared
 * instance, so any caches they hold carry over between calls. RegisterClass can swap in a custom
 * handler, but only where the current one is the default exporter.
 */
using System.Collections.Generic;

namespace InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter
{
    class InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager
    {
        public static InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager GetInstance()
        {
            return sInstance;
        }
        private InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager() { }
        public InterfaceExportFamilyWithGeometryParameterBaseonInstance GetInterface(Autodesk.Revit.DB.ElementId id, Autodesk.Revit.DB.Document rvtDoc)
        {
            if (!m_Dic.ContainsKey(id))
            {
                // only define two typed staus
                Autodesk.Revit.DB.Family family = rvtDoc.GetElement(id) as Autodesk.Revit.DB.Family;
                Autodesk.Revit.DB.ElementId cateId = family.FamilyCategory.Id;
                Autodesk.Revit.DB.BuiltInCategory cate = (Autodesk.Revit.DB.BuiltInCategory)(cateId.IntegerValue);
                if ((cate == Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns) || (cate == Autodesk.Revit.DB.BuiltInCategory.OST_Columns))
                {
                    m_Dic[id] = new ColounmExportFamilyWithGeometryParameterBaseonInstance();
                }
                else
                {
                    m_Dic[id] = new ExportFamilyWithDefaultGeometryParameterBaseonFamily();
                }
               
            }
            return m_Dic[id];
          

        }
        public Dictionary<Autodesk.Revit.DB.ElementId, InterfaceExportFamilyWithGeometryParameterBaseonInstance> GetMap()
        {
            return m_Dic;
        }

        /// <summary>
        /// GetInterface runs first, so an id with no entry gets its category-based handler before
        /// the check. Only a handler whose type name is the default exporter is replaced, so column
        /// families and ids already given a custom class return false.
        /// </summary>
        public bool RegisterClass(Autodesk.Revit.DB.ElementId id, Autodesk.Revit.DB.Document rvtDoc, InterfaceExportFamilyWithGeometryParameterBaseonInstance myclass)
        {
            string sType = this.GetInterface(id, rvtDoc).GetType().Name;
            // open following code ,which limit that different element type can be registered
            if (sType != "ExportFamilyWithDefaultGeometryParameterBaseonFamily") return false;
            else
            {
                m_Dic[id] = myclass;
                return true;
            }
          
        }
        private Dictionary<Autodesk.Revit.DB.ElementId, InterfaceExportFamilyWithGeometryParameterBaseonInstance> m_Dic = new Dictionary<Autodesk.Revit.DB.ElementId, InterfaceExportFamilyWithGeometryParameterBaseonInstance>();
        private static  InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager sInstance = new InterfaceExportFamilyWithGeometryParameterBaseonInstanceManager();

    }

}
