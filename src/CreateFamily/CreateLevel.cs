/*
 * Finds levels in a Revit document through static lookups. One finds the highest level above zero
 * for columns, and the other finds a level at or below zero for doors hosted on one kind of
 * built-in reference plane.
 */
using Autodesk.Revit.DB;
using System.Xml;

namespace InterOpVALMEVIO.CreateFamily
{
    public class CreateLevel
    {
        /// <summary>
        /// Returns the highest level above zero elevation, as Utility.FindColumnLevel does, or an
        /// invalid id if none.
        /// </summary>
        public static ElementId FindColumnLevel(Document rvtDoc)
        {
            var levelList = Utility.FindElement(rvtDoc, typeof(Level));
            ElementId retId = ElementId.InvalidElementId;
            // Starting at 1e-06 means only levels above that elevation can win: levels at 0, 3 and
            // 6 give the one at 6, and levels at 0 and -3 give an invalid id.
            double dTop = 1e-06;
            foreach (var lvl in levelList)
            {
                Level level = lvl as Level;
                if (null == level)
                {
                    continue;
                }
                if (level.Elevation > dTop)
                {
                    dTop = level.Elevation;
                    retId = level.Id;
                }
            }
            return retId;
        }

        /// <summary>
        /// Answers only for a reference plane whose refPlaneType is "RPT_BUILDIN" and whose
        /// refPlaneProjectType is "RPRT_TOP_BOTTOM_CENTER". It returns the first level in collector
        /// order with elevation below 1e-06, which is not necessarily the lowest.
        /// </summary>
        public static ElementId FindDoorLevel(Document rvtDoc, XmlNode refPlaneNode)
        {
            string refPlaneType = refPlaneNode.Attributes["refPlaneType"].Value;
            if ("RPT_BUILDIN" != refPlaneType)
            {
                return ElementId.InvalidElementId;
            }
            string refPlaneProjectType = refPlaneNode.Attributes["refPlaneProjectType"].Value;
            if ("RPRT_TOP_BOTTOM_CENTER" != refPlaneProjectType)
            {
                return ElementId.InvalidElementId;
            }
            var levelList = Utility.FindElement(rvtDoc, typeof(Level));
            foreach (var lvl in levelList)
            {
                Level level = lvl as Level;
                if (null == level)
                {
                    continue;
                }
                if (level.Elevation < 1e-06)
                {
                    return level.Id;
                }
            }
            return ElementId.InvalidElementId;
        }

    }
}
