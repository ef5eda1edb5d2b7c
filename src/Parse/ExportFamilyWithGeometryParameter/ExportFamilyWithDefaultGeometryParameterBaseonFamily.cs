/*
 * After the base class caches an instance, adds its id to the single group of its type, whose
 * parameter map stays empty.
 */
using System;
using System.Collections.Generic;

namespace InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter
{
    // default handler: each type is exported once with the family's own values, for all its instances
    class ExportFamilyWithDefaultGeometryParameterBaseonFamily : ExportFamilyWithGeometryParameterBaseonInstanceBase
    {
        public override void AddInstanceGeometryParameter2Cache(Autodesk.Revit.DB.Document rvtDoc, Autodesk.Revit.DB.FamilyInstance fInstance)
        {
            base.AddInstanceGeometryParameter2Cache(rvtDoc, fInstance);
            if (fInstance == null || fInstance.Symbol == null || fInstance.Symbol.Family == null) return;
            List<Tuple<Dictionary<string, double>, HashSet<string>>> list = m_CacheType2ValueMap[fInstance.Symbol.Name];
            // The first instance of a type creates the group, and later instances reuse it; a type
            // name missing from the cache throws KeyNotFoundException.
            if (list.Count == 0) list.Add(Tuple.Create(new Dictionary<string, double>(), new HashSet<string>()));
            list[0].Item2.Add(fInstance.Id.ToString());
        }
    }
}
