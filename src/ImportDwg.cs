/*
 * Imports DWG files into a Revit document and turns them either into placed import instances or
 * into DirectShape elements built from the DWG's mesh geometry. ImportDwgIntoDoc and the category
 * overload of Import both import inside a transaction that is rolled back, read the geometry first
 * through FillShapesByClone, and then create DirectShapes in a separate step. The node-name
 * overload without a category keeps the import instances and commits them. FillShapesByClone
 * descends into nested instances and keeps only meshes, because every call shown passes false for
 * allowLines; the curve helpers only run when that flag is true. Each XML node names its file by
 * its "id" attribute, and success or failure is recorded per id through DataHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Xml;
using Autodesk.Revit.DB.Structure;
using System.IO;
using InterOpVALMEVIO.Dlg;
using InterOpVALMEVIO.CreateProject;
using Point = Autodesk.Revit.DB.Point;
using Line = Autodesk.Revit.DB.Line;
using Autodesk.Revit.DB.ExtensibleStorage;


namespace InterOpVALMEVIO
{
    public class ImportDwg
    {
        /// <summary>
        /// 测试从dwg中导入形状
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="sDwgFile"></param>
        /// <param name="origin"></param>
        /// <param name="importPlacement"></param>
        /// <param name="mainDoc"></param>
        /// <returns></returns>
        public static ElementId ImportDwgIntoDoc(Document rvtDoc, string sDwgFile,  XYZ origin,
            ImportPlacement importPlacement = ImportPlacement.Origin, Document mainDoc = null)//导入的时候做了修改
        {
            // Starts invalid and is returned unchanged when the file is missing or the import
            // produces no element.
            ElementId returnIdOfDwg = ElementId.InvalidElementId;
            if (!File.Exists(sDwgFile))
            {
                Utility.WriteToLog(VALMEVIO_TR("没有找到文件: ") + sDwgFile);
                return returnIdOfDwg;
            }

            // The reference point is given in millimetres and converted to feet, Revit's internal
            // unit, while the import unit tells Revit to read DWG drawing units as millimetres.
            DWGImportOptions dwgopt = new DWGImportOptions();
            dwgopt.Placement = importPlacement;
            Utility.SetRefPoint(dwgopt, Utility.mmToFeet(origin));
            dwgopt.ColorMode = ImportColorMode.BlackAndWhite;
            dwgopt.Unit = ImportUnit.Millimeter;
            // When mainDoc is given, the DWG is imported into mainDoc only to read its geometry,
            // and the resulting shapes are inserted into rvtDoc at the end.
            Document theDoc = rvtDoc;
            if (mainDoc != null)
            {
                theDoc = mainDoc;
            }

            View targetView = theDoc.ActiveView;
            List<GeometryObject> shapes = new List<GeometryObject>();

            // If the caller already has a transaction open, a nested SubTransaction is used so
            // that rolling it back discards the import without ending the caller's transaction;
            // otherwise a transaction of its own is opened.
            if (theDoc.IsModifiable)
            {
                SubTransaction txGroup = new SubTransaction(theDoc);
                txGroup.Start();

                // Document.Import needs an open transaction, so the import happens inside the one
                // just started.
                theDoc.Import(sDwgFile, dwgopt, targetView, out returnIdOfDwg);
                if (returnIdOfDwg.Equals(ElementId.InvalidElementId))
                {
                    txGroup.RollBack();
                    return returnIdOfDwg;
                }

                // The geometry is read while the import instance still exists, because the
                // rollback below removes it; meshes are kept as transformed copies.
                shapes = CalcImportGeometryShapeOfDwg(theDoc, returnIdOfDwg);
                // Undoes the import, so only the extracted geometry outlives this block.
                txGroup.RollBack();
            }
            else
            {
                Transaction txGroup = new Transaction(theDoc, "import dwg");
                txGroup.Start();

                theDoc.Import(sDwgFile, dwgopt, targetView, out returnIdOfDwg);
                if (returnIdOfDwg.Equals(ElementId.InvalidElementId))
                {
                    txGroup.RollBack();
                    return returnIdOfDwg;
                }
                shapes = CalcImportGeometryShapeOfDwg(theDoc, returnIdOfDwg);

                theDoc.Delete(returnIdOfDwg);
                txGroup.RollBack();
            }

            // The shapes go into rvtDoc, not theDoc, and an empty list yields InvalidElementId
            // without creating anything.
            returnIdOfDwg = InsertShapesIntoDoc(rvtDoc, shapes);
            return returnIdOfDwg;
        }

        /// <summary>
        /// Import from dwg. All the instance in the  nodes will be create.
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="instancesNode"></param>
        /// <param name="sNodeName">The name of the nodes.</param>
        /// <returns>If success or not.</returns>
        public static bool Import(Document rvtDoc, XmlNode instancesNode, string sNodeName)
        {
            // Each DWG is looked up in this directory as "<id>.dwg", using the id attribute of its
            // node.
            string sDwgDir = Utility.GetFamilyXmlDir(instancesNode.OwnerDocument);
            Transaction trans = null;
            string sId = null;
            try
            {
                Utility.IncreaseIndent();
                // A single transaction covers all nodes and is committed in finally, so instances
                // imported before an exception are kept.
                trans = new Transaction(rvtDoc, "Insert dwg");
                trans.Start();
                ProgressForm pForm = ProgressForm.GetProgressFormInstance();
                int nInstancesCount = instancesNode.SelectNodes(sNodeName).Count;
                string sInstanceInfo = VALMEVIO_TR("几何转换总数：") + nInstancesCount.ToString();
                pForm.SetUIInfo4Category(sInstanceInfo, nInstancesCount);
                foreach (XmlNode node in instancesNode.SelectNodes(sNodeName))
                {
                    if (pForm != null)
                    {
                        pForm.IncrementCategory();
                        pForm.IncrementTotal();
                    }
                    // The id serves both as the file name and as the key under which DataHelper
                    // records the result.
                    sId = node.Attributes["id"].Value;
                    // Each file is placed at the origin, and its level and offset are set from the
                    // node inside the called overload.
                    ElementId dwgId = Import(rvtDoc, node, sDwgDir, new XYZ(0, 0, 0), ImportPlacement.Origin);

                    // An invalid id means the file was missing or the import failed, and the node
                    // is counted as a failed conversion.
                    if (ElementId.InvalidElementId != dwgId)
                    {
                        InterOpVALMEVIO.CreateProject.DataHelper.AddConvertSucceededGeoObject(dwgId, long.Parse(sId));
                    }
                    else
                    {
                        InterOpVALMEVIO.CreateProject.DataHelper.AddConvertFailedObject(long.Parse(sId));
                    }
                }
            }
            catch (System.Exception e)
            {
                // Tags the exception with the id of the node being processed, so the error display
                // shows which node stopped the loop.
                e.Source = sId;
                InterOpVALMEVIO.CreateProject.DataHelper.AddConvertFailedObject(long.Parse(sId));
                Utility.ShowError(e);
            }
            finally
            {
                Utility.DecreaseIndent();
                // Commits the imports unless the transaction has already ended.
                if (null != trans && !trans.HasEnded())
                {
                    trans.Commit();
                }
                System.GC.Collect();
            }
            // Returns true even after an exception; per-node outcomes are reported only through
            // DataHelper.
            return true;
        }

        /// <summary>
        /// Import from dwg. All the instance in the  nodes will be create.
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="instancesNode"></param>
        /// <param name="sNodeName">The name of the nodes.</param>
        /// <returns>If success or not.</returns>
        public static bool Import(Document rvtDoc, XmlNode instancesNode, string sNodeName, ElementId catagoryId)
        {
            // Pairs each new DirectShape id with the node id; these are reported only after the
            // second transaction commits.
            List<System.Tuple<ElementId, long>> tupleInstance = new List<System.Tuple<ElementId, long>>();
            List<List<GeometryObject>> shapesList = new List<List<GeometryObject>>();
            string sDwgDir = Utility.GetFamilyXmlDir(instancesNode.OwnerDocument);
            // The first pass only gathers geometry, and its transaction is rolled back, so no
            // import instances remain in the document.
            using (Transaction trans1 = new Transaction(rvtDoc, "Insert dwg"))
            {
                trans1.Start();
                ProgressForm pForm = ProgressForm.GetProgressFormInstance();
                int nInstancesCount = instancesNode.SelectNodes(sNodeName).Count;
                string sInstanceInfo = VALMEVIO_TR("几何转换总数：") + nInstancesCount.ToString();
                pForm.SetUIInfo4Category(sInstanceInfo, nInstancesCount);
                foreach (XmlNode node in instancesNode.SelectNodes(sNodeName))
                {
                    if (pForm != null)
                    {
                        pForm.IncrementCategory();
                        pForm.IncrementTotal();
                    }

                    List<GeometryObject> shapes = new List<GeometryObject>();
                    // The returned id is ignored, and a missing or failed file leaves shapes
                    // empty; the list is still added so that index i of shapesList matches node i
                    // in the second pass.
                    Import(rvtDoc, shapes, node, sDwgDir, new XYZ(0, 0, 0), ImportPlacement.Origin, catagoryId);

                    shapesList.Add(shapes);
                }
                trans1.RollBack();
            }

            // The second pass creates one DirectShape per node from the saved geometry, in a
            // transaction that is committed.
            using (Transaction trans = new Transaction(rvtDoc, "directShape"))
            {
                trans.Start();

                // Selecting the nodes again relies on SelectNodes returning them in the same order
                // as in the first pass, so that shapesList[i] belongs to nodes[i].
                XmlNodeList nodes = instancesNode.SelectNodes(sNodeName);
                for (int i = 0; i < shapesList.Count; i++)
                {
                    // Every node gets an element here, including one whose file was missing, which
                    // gets an empty shape list.
                    DirectShape directShape = DirectShape.CreateElement(rvtDoc, catagoryId);
                    directShape.SetShape(shapesList[i]);
                    tupleInstance.Add(new System.Tuple<ElementId, long>(directShape.Id, long.Parse(nodes[i].Attributes["id"].Value)));
                }
                // Commits before recording, so only ids of committed elements are reported as
                // succeeded.
                trans.Commit();
                foreach (System.Tuple<ElementId, long> item in tupleInstance)
                {
                    InterOpVALMEVIO.CreateProject.DataHelper.AddConvertSucceededGeoObject(item.Item1, item.Item2);
                }
                System.GC.Collect();
            }

            return true;
        }


        /// <summary>
        /// Import from dwg.
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlNode"></param>
        /// <param name="sDwgDir">directory of dwg.</param>
        /// <param name="origin"></param>
        /// <param name="importPlacement"></param>
        /// <returns>The Id of instance created.</returns>
        public static ElementId Import(Document rvtDoc, XmlNode xmlNode, string sDwgDir,
            XYZ origin, ImportPlacement importPlacement)
        {
            ElementId returnId = ElementId.InvalidElementId;
            string sId = xmlNode.Attributes["id"].Value;
            // For example, id "42" in directory D gives the path D\42.dwg.
            string sDwgFile = Path.Combine(sDwgDir, sId + ".dwg");
            
            if (!File.Exists(sDwgFile))
            {
                Utility.WriteToLog(VALMEVIO_TR("没有找到文件: ") + sDwgFile);
                return returnId;
            }

            DWGImportOptions dwgopt = new DWGImportOptions();
            dwgopt.Placement = importPlacement;
            Utility.SetRefPoint(dwgopt,Utility.mmToFeet( origin));
            dwgopt.ColorMode = ImportColorMode.BlackAndWhite;
            dwgopt.Unit = ImportUnit.Millimeter;

            View targetView = rvtDoc.ActiveView;
            // A false return and an invalid id are both treated as failure, and the id is returned
            // as given by Import.
            if (!rvtDoc.Import(sDwgFile, dwgopt, targetView, out returnId)
                || returnId.Equals(ElementId.InvalidElementId))
            {
                return returnId;
            }

            if (ElementId.InvalidElementId != returnId)
            {
                ImportInstance importInstance = rvtDoc.GetElement(returnId) as ImportInstance;

                // With a level found, the instance is attached to it and offset by minus its
                // elevation, so the two cancel out: a level at 10 ft gives an offset of -10 ft and
                // a resulting height of 10 + (-10) = 0.
                Level level = CreateLevel.GetLevel(rvtDoc, xmlNode);
                if (null != level)
                {
                    Parameter param = importInstance.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                    if (null != param)
                    {
                        param.Set(level.Id);
                    }
                    Utility.SetParameter(importInstance.Parameters, BuiltInParameter.INSTANCE_ELEVATION_TO_LEVEL_PARAM, -1 * level.Elevation);
                }
                else
                {
                    // Without a level, the offset from the instance's current reference level is
                    // set to zero.
                    Utility.SetParameter(importInstance.Parameters, BuiltInParameter.INSTANCE_ELEVATION_TO_LEVEL_PARAM, 0);
                }
            }
            return returnId;
        }

        /// <summary>
        /// Returns the first non-template 3D view in the order FindElement yields them, or null
        /// when there is none.
        /// </summary>
        private static View3D GetView3D(Document rvtDoc)
        {
            var eles = Utility.FindElement(rvtDoc, typeof(View3D));

            foreach (var ele in eles)
            {
                View3D v = ele as View3D;
                if (v == null) continue;
                if (v.IsTemplate) continue;
                return v;
            }

            return null;
        }

        /// <summary>
        /// 国际化公共接口
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        private static string VALMEVIO_TR(string sSourceText)
        {
            // Passes the source text to the shared translation helper.
            return Utility.VALMEVIO_TR(sSourceText);
        }

        #region 计算import的图形对象
        /// <summary>
        /// 把文件中的dwg读进来
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="shapes"></param>
        /// <param name="xmlNode"></param>
        /// <param name="sDwgDir"></param>
        /// <param name="origin"></param>
        /// <param name="importPlacement"></param>
        /// <returns></returns>
        public static ElementId Import(Document rvtDoc, List<GeometryObject> shapes, XmlNode xmlNode, string sDwgDir,
            XYZ origin, ImportPlacement importPlacement, ElementId catagoryId)
        {
            // Imports like the overload above and additionally appends the imported meshes to the
            // caller's shapes list; the id it returns is what callers use to tell success from
            // failure.
            ElementId returnId = ElementId.InvalidElementId;
            string sId = xmlNode.Attributes["id"].Value;
            string sDwgFile = Path.Combine(sDwgDir, sId + ".dwg");
            if (!File.Exists(sDwgFile))
            {
                Utility.WriteToLog(VALMEVIO_TR("没有找到文件: ") + sDwgFile);
                return returnId;
            }

            DWGImportOptions dwgopt = new DWGImportOptions();
            dwgopt.Placement = importPlacement;
            Utility.SetRefPoint(dwgopt, Utility.mmToFeet(origin));
            dwgopt.ColorMode = ImportColorMode.BlackAndWhite;
            dwgopt.Unit = ImportUnit.Millimeter;

            View targetView = rvtDoc.ActiveView;
            if (!rvtDoc.Import(sDwgFile, dwgopt, targetView, out returnId)
                || returnId.Equals(ElementId.InvalidElementId))
            {
                return returnId;
            }

            if (ElementId.InvalidElementId != returnId)
            {
                ImportInstance importInstance = rvtDoc.GetElement(returnId) as ImportInstance;

                Level level = CreateLevel.GetLevel(rvtDoc, xmlNode);
                if (null != level)
                {
                    Parameter param = importInstance.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                    if (null != param)
                    {
                        param.Set(level.Id);
                    }
                    // The same cancellation as above: the offset is minus the level elevation.
                    Utility.SetParameter(importInstance.Parameters, BuiltInParameter.INSTANCE_ELEVATION_TO_LEVEL_PARAM, -1 * level.Elevation);//小图集的高程为匹配的层的负数
                }
                else
                {
                    Utility.SetParameter(importInstance.Parameters, BuiltInParameter.INSTANCE_ELEVATION_TO_LEVEL_PARAM, 0);
                }

                {
                    // Geometry is read with default Options while the instance exists in the
                    // still-open transaction.
                    GeometryElement geomElem = importInstance.get_Geometry(new Options());
                    FillShapesByClone(shapes, geomElem, false);
                }
            }
            return returnId;
        }

        /// <summary>
        /// 克隆几何等问题
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="geometryElement"></param>
        /// <param name="allowLines"></param>
        private static void FillShapesByClone(List<GeometryObject> shapes, GeometryElement geometryElement, bool allowLines)
        {
            // A null geometry element throws, and the exception reaches whoever called the import.
            if (null == geometryElement)
            {
                string sTraceString = "nullptr==geometryElement";
                throw new System.Exception(sTraceString);
            }

            foreach (GeometryObject obj in geometryElement)
            {
                // GetInstanceGeometry returns the nested geometry with the instance transform
                // applied, so blocks nested at any depth end up in model coordinates.
                if (obj is GeometryInstance)
                {
                    GeometryInstance geomInst = obj as GeometryInstance;
                    FillShapesByClone(shapes, geomInst.GetInstanceGeometry(), allowLines);
                    continue;
                }
                else if (obj is GeometryElement)
                {
                    FillShapesByClone(shapes, obj as GeometryElement, allowLines);
                    continue;
                }

                if (obj is Mesh)
                {
                    // Transforming by the identity gives a new Mesh, which stays in shapes
                    // independently of the import instance.
                    shapes.Add((obj as Mesh).get_Transformed(Transform.Identity));
                    continue;
                }
                else if (obj is Solid)
                {
                    continue;
                }
                else
                {
                    // All remaining kinds of geometry are ignored unless allowLines is true.
                    if (allowLines)
                    {
                        if (obj is Curve)
                        {
                            FillAsCurve(shapes, obj as Curve);
                        }
                        else if ((obj as Point) != null)
                        {
                            continue;
                        }
                        else if (obj is PolyLine)
                        {
                            PolyLine pl = obj as PolyLine;
                            IList<XYZ> list = pl.GetCoordinates();
                            // Consecutive polyline vertices are joined into bound lines.
                            ConnenctPointAsLines(list, shapes);
                        }
                        else if (obj is Profile)
                        {
                            // Each curve of a profile goes through the same length filter and
                            // tessellation as a loose curve.
                            CurveArray curves = (obj as Profile).Curves;
                            foreach (Curve c in curves)
                            {
                                FillAsCurve(shapes, c);
                            }
                        }
                    }
                }
            }
        }

        private static void FillAsCurve(List<GeometryObject> shapes, Curve geomElemObj)
        {
            // Curves shorter than 0.01 in internal units (feet) are skipped.
            if (geomElemObj.Length < 0.01)
            {
                return;
            }
            if (geomElemObj is Line)
            {
                // Lines are cloned as they are, and all other curve types are tessellated into
                // chords.
                shapes.Add((geomElemObj as Line).Clone() as Line);
                return;
            }

            IList<XYZ> list = geomElemObj.Tessellate();
            ConnenctPointAsLines(list, shapes);
        }

        /// <summary>
        /// Joins consecutive points into lines, skipping any point closer than 0.01 to the last
        /// point kept; lastPt is not advanced for a skipped point, so for (0,0,0), (0.005,0,0),
        /// (1,0,0) one line is produced, from the origin to (1,0,0).
        /// </summary>
        private static void ConnenctPointAsLines(IList<XYZ> list, List<GeometryObject> shapes)
        {
            // An empty list returns at once, and a single point produces no line.
            if (list.Count == 0)
            {
                return;
            }

            XYZ lastPt = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                XYZ pt = list[i];

                double d = pt.DistanceTo(lastPt);
                if (d < 0.01)
                {
                    continue;
                }
                shapes.Add(Line.CreateBound(lastPt, pt));
                lastPt = pt;
            }
        }
        #endregion

        #region 计算Dwg几何图形
        /// <summary>
        /// 计算导入的dwg中的几何图形，返回几何图形列表
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="dwgId"></param>
        /// <returns></returns>
        public static List<GeometryObject> CalcImportGeometryShapeOfDwg(Document rvtDoc, ElementId dwgId)
        {
            // An invalid id gives an empty list without touching the document.
            List<GeometryObject> shapes = new List<GeometryObject>();
            if (ElementId.InvalidElementId == dwgId)
            {
                return shapes;
            }
            // Reads the element's geometry as an ImportInstance and collects its meshes into a new
            // list.
            ImportInstance importInstance = rvtDoc.GetElement(dwgId) as ImportInstance;
            GeometryElement geomElem = importInstance.get_Geometry(new Options());
            FillShapesByClone(shapes, geomElem, false);
            return shapes;
        }
        #endregion

        #region 形状插入doc
        /// <summary>
        /// 生成受模型线对象,并插入文档
        /// </summary>
        /// <param name="rvtDoc">待插入图形的文档</param>
        /// <param name="geoList">图形列表</param>
        /// <returns></returns>
        public static ElementId GenerateGenericModelInDoc(Document rvtDoc, List<GeometryObject> geoList)
        {
            // Puts the shapes into one DirectShape element in the Generic Models category.
            DirectShape directShape = DirectShape.CreateElement(rvtDoc, new ElementId(BuiltInCategory.OST_GenericModel));
            directShape.SetShape(geoList);
            return directShape.Id;
        }

        /// <summary>
        /// 将图形插入文档
        /// </summary>
        /// <param name="rvtDoc">待插入图形的文档</param>
        /// <param name="shapes">图形列表</param>
        /// <returns></returns>
        public static ElementId InsertShapesIntoDoc(Document rvtDoc, List<GeometryObject> shapes)
        {
            ElementId returnId = ElementId.InvalidElementId;
            // An empty list creates no element and returns InvalidElementId.
            if (shapes.Count == 0)
            {
                return returnId;
            }
            // Uses the caller's open transaction when there is one; otherwise it wraps the
            // creation in a transaction of its own and commits it.
            if (rvtDoc.IsModifiable)
            {
                returnId = GenerateGenericModelInDoc(rvtDoc, shapes);  //返回的模型线ID
            }
            else
            {
                using (Transaction trans = new Transaction(rvtDoc, "Insert Shapes"))
                {
                    trans.Start();
                    returnId = GenerateGenericModelInDoc(rvtDoc, shapes);
                    trans.Commit();
                    System.GC.Collect();
                }
            }

            return returnId;

        }
        #endregion
    }

}
