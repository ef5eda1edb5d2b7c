/*
 * Sorts column instances into value groups per type. After the base class has cached an instance,
 * the instance's Double-tagged special parameters form a name-to-value map, and its id joins the
 * group of that type whose map holds exactly the same pairs, or a new group. Updating a family
 * turns such a map back into string values tagged Double for the base class's update method.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InterOpVALMEVIO.Parse.ExportFamilyWithGeometryParameter
{
    // column handler: instances with the same numeric instance parameters share one exported family
    class ColounmExportFamilyWithGeometryParameterBaseonInstance : ExportFamilyWithGeometryParameterBaseonInstanceBase
    {
        public override void AddInstanceGeometryParameter2Cache(Autodesk.Revit.DB.Document rvtDoc, Autodesk.Revit.DB.FamilyInstance fInstance)
        {
            base.AddInstanceGeometryParameter2Cache(rvtDoc, fInstance);
            if (fInstance == null || fInstance.Symbol == null || fInstance.Symbol.Family == null) return;
            string typeName = fInstance.Symbol.Name;
            Dictionary<string, double> dic = new Dictionary<string, double>();
            foreach (KeyValuePair<string, Tuple<string, string>> pair in m_CacheTypeAndInstanceSpecialParameter[typeName][fInstance.Id.ToString()])
            {
                if (pair.Value.Item2 == "Double")
                    dic[pair.Key] = Convert.ToDouble(pair.Value.Item1);
            }
            List<Tuple<Dictionary<string, double>, HashSet<string>>> list = m_CacheType2ValueMap[typeName];
            // Equal counts plus no pair of the group missing from the new map means the maps are
            // equal. Pairs compare by key and exact double value, so 400 and 400.0001 end up in
            // two groups.
            Tuple<Dictionary<string, double>, HashSet<string>> entry = list.Find(t => t.Item1.Count == dic.Count && !t.Item1.Except(dic).Any());
            if (entry == null)
            {
                entry = Tuple.Create(dic, new HashSet<string>());
                list.Add(entry);
            }
            entry.Item2.Add(fInstance.Id.ToString());
        }

        // values are in mm, as GetInstanceSpecialParameter gives them
        public override void UpdateFamilyAccordingtoGeometryParameter(Autodesk.Revit.DB.Document rvtDoc, Dictionary<string, double> dic)
        {
            UpdateFamilyAccordingtoInstanceSpecialParameter(rvtDoc, dic.ToDictionary(p => p.Key, p => Tuple.Create(p.Value.ToString(), "Double")));
        }
    }
}
