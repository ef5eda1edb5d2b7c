/*
 * Contract for a converter that has an identity and a priority, and builds Revit content from XML.
 */
using System;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace InterOpVALMEVIO
{
    public interface IConvertInterface
    {
        System.Guid GetGuid();
        bool Create(Application rvtApp, Document rvtDoc, XmlDocument xmlDoc);
        int GetPriority();
    }
}
