/*
 * Imports an exchange XML document into a Revit document by running element builders in a fixed
 * order, each built from the same application, document and XML. Levels, grids, reference planes
 * and families come first, then walls, floors, instances, foundations and the remaining elements,
 * and last the converters registered with ConvertInterfaceManager. The progress form is shared
 * state: builders that accept it are handed it, it takes category totals for those that are not,
 * and at the end it is told whether the run finished. An exception in any step skips every later
 * step and makes the import return false.
 */
using System;
using System.Xml;

using Autodesk.Revit.DB;
using InterOpVALMEVIO.CreateProject;
using InterOpVALMEVIO.Dlg;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 工程InterOpToRevit格式文件导入类。
    /// </summary>
    public class InterOpFromVALMEVIOProject
    {
        #region 转换主方法

        /// <summary>
        /// Optional; call it before ConvertFromVALMEVIO to use a particular form. Nothing in this
        /// class clears the field, so the form stays in use for later conversions by the same
        /// instance.
        /// </summary>
        public void setProgressbarForm(ProgressForm progressForm)
        {
            m_progressForm = progressForm;
        }

        /// <summary>
        /// Returns true once every step and the final progress update ran without throwing. The
        /// three inputs are stored in fields on each call and read by all the private Convert
        /// methods, so one instance works on one document at a time.
        /// </summary>
        public bool ConvertFromVALMEVIO(Autodesk.Revit.ApplicationServices.Application rvtApp, Document rvtDoc, XmlDocument xmlDoc)
        {
            m_rvtApp = rvtApp;
            m_rvtDoc = rvtDoc;
            m_xmlDoc = xmlDoc;
            // The builders step the shared progress form themselves, so without a form from the
            // caller the shared one is used here too.
            if (null == m_progressForm)
            {
                m_progressForm = ProgressForm.GetProgressFormInstance(null);
            }
            try
            {
                //1.初始化本次转换的记录。
                DataHelper.GetInstance().Init();

                //2.转换标高、轴网、参照平面，其他构件都依赖标高。
                new CreateLevel(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
                new CreateGrid(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
                new CreateReferencePlane(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();

                //3.转换共享文件夹中的族，族实例依赖它们。
                new CreateProject.CreateFamily(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();

                //4.转换构件。
                ConvertWalls();
                ConvertFloors();
                ConvertInstances();
                ConvertFoundations();
                ConvertOthers();

                //5.转换注册的转换类。
                ConvertRegistered();

                m_progressForm.AppendConvertInfo();
                m_progressForm.setFinishState();
            }
            catch (Exception ex)
            {
                // The error is shown before the form is put into its failed state; elements that
                // earlier steps created are not removed here.
                Utility.ShowError(ex);
                m_progressForm.setFinishState(false);
                return false;
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 设置进度条的类别，用于自己不设置类别的构件。
        /// </summary>
        private void SetCategory(string sFormat, string sXPath)
        {
            // Sets the progress total for one category to the number of nodes the path matches
            // anywhere in the XML. With two Wall nodes under InterOpToRevit/Walls the total is 2;
            // with none it is 0, since SelectNodes then gives an empty list.
            m_progressForm.SetUIInfo4Category(sFormat, m_xmlDoc.SelectNodes(sXPath).Count);
        }

        /// <summary>
        /// 转换墙，门窗和墙洞依赖墙。
        /// </summary>
        private void ConvertWalls()
        {
            SetCategory("转换墙", "//InterOpToRevit/Walls/Wall");
            // CreateWall is not handed the form, which is why the wall category is set for it just
            // above.
            new CreateWall(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();

            // Shear walls and variable-section walls run after the plain walls and are handed the
            // form.
            CreateShearWall shearWall = new CreateShearWall(m_rvtApp, m_rvtDoc, m_xmlDoc);
            shearWall.setConvertProgressForm(m_progressForm);
            shearWall.Create();

            CreateStructureVariableSectionWall varSectionWall = new CreateStructureVariableSectionWall(m_rvtApp, m_rvtDoc, m_xmlDoc);
            varSectionWall.setConvertProgressForm(m_progressForm);
            varSectionWall.Create();
        }

        /// <summary>
        /// 转换楼板和屋顶。
        /// </summary>
        private void ConvertFloors()
        {
            SetCategory("转换楼板", "//InterOpToRevit/Floors/Floor");
            // As with walls, CreateFloor is not handed the form and relies on the floor total set
            // just above; structural floors and roofs are handed it.
            new CreateFloor(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();

            CreateStructureFloor structureFloor = new CreateStructureFloor(m_rvtApp, m_rvtDoc, m_xmlDoc);
            structureFloor.setConvertProgressForm(m_progressForm);
            structureFloor.Create();

            CreateRoof roof = new CreateRoof(m_rvtApp, m_rvtDoc, m_xmlDoc);
            roof.setConvertProgressForm(m_progressForm);
            roof.Create();
        }

        /// <summary>
        /// 转换门窗、点式族、线式族和梁。
        /// </summary>
        private void ConvertInstances()
        {
            // Runs after ConvertWalls; one builder instance creates the doors first, then the
            // windows.
            CreateDoorWindow doorWindow = new CreateDoorWindow(m_rvtApp, m_rvtDoc, m_xmlDoc);
            doorWindow.setConvertProgressForm(m_progressForm);
            doorWindow.CreateDoor();
            doorWindow.CreateWindow();

            CreatePointInstance pointInstance = new CreatePointInstance(m_rvtApp, m_rvtDoc, m_xmlDoc);
            pointInstance.setConvertProgressForm(m_progressForm);
            pointInstance.Create();

            CreateLineInstance lineInstance = new CreateLineInstance(m_rvtApp, m_rvtDoc, m_xmlDoc);
            lineInstance.setConvertProgressForm(m_progressForm);
            lineInstance.Create();

            // The beam builder is not handed the form, and no category is set for it.
            new CreateStructureBaiscBeam(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
        }

        /// <summary>
        /// 转换基础、垫层和集水坑，集水坑依赖筏板基础。
        /// </summary>
        private void ConvertFoundations()
        {
            // Independent foundations, pile caps, strip and raft foundations come before the three
            // cushion builders, and the sump pit builder runs last.
            CreateIndependentFoundation independentFoundation = new CreateIndependentFoundation(m_rvtApp, m_rvtDoc, m_xmlDoc);
            independentFoundation.setConvertProgressForm(m_progressForm);
            independentFoundation.Create();

            CreatePileFoundationCap pileFoundationCap = new CreatePileFoundationCap(m_rvtApp, m_rvtDoc, m_xmlDoc);
            pileFoundationCap.setConvertProgressForm(m_progressForm);
            pileFoundationCap.Create();

            CreateStripFoundation stripFoundation = new CreateStripFoundation(m_rvtApp, m_rvtDoc, m_xmlDoc);
            stripFoundation.setConvertProgressForm(m_progressForm);
            stripFoundation.Create();

            CreateRaftFoundation raftFoundation = new CreateRaftFoundation(m_rvtApp, m_rvtDoc, m_xmlDoc);
            raftFoundation.setConvertProgressForm(m_progressForm);
            raftFoundation.Create();

            CreateCushion4Point cushion4Point = new CreateCushion4Point(m_rvtApp, m_rvtDoc, m_xmlDoc);
            cushion4Point.setConvertProgressForm(m_progressForm);
            cushion4Point.Create();

            CreateCushion4Line cushion4Line = new CreateCushion4Line(m_rvtApp, m_rvtDoc, m_xmlDoc);
            cushion4Line.setConvertProgressForm(m_progressForm);
            cushion4Line.Create();

            CreateCushion4Profile cushion4Profile = new CreateCushion4Profile(m_rvtApp, m_rvtDoc, m_xmlDoc);
            cushion4Profile.setConvertProgressForm(m_progressForm);
            cushion4Profile.Create();

            CreateSumpPit sumpPit = new CreateSumpPit(m_rvtApp, m_rvtDoc, m_xmlDoc);
            sumpPit.setConvertProgressForm(m_progressForm);
            sumpPit.Create();
        }

        /// <summary>
        /// 转换挑檐、楼梯、栏杆、洞口、模型线、形体和杂项，洞口依赖墙和板。
        /// </summary>
        private void ConvertOthers()
        {
            CreateCornice cornice = new CreateCornice(m_rvtApp, m_rvtDoc, m_xmlDoc);
            cornice.setConvertProgressForm(m_progressForm);
            cornice.Create();

            // Stairs, railings, model curves, geometry and other instances are not handed the
            // form.
            new CreateStair(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
            new CreateRailing(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();

            CreateWallHole wallHole = new CreateWallHole(m_rvtApp, m_rvtDoc, m_xmlDoc);
            wallHole.setConvertProgressForm(m_progressForm);
            wallHole.Create();

            CreateStructurePlateHole plateHole = new CreateStructurePlateHole(m_rvtApp, m_rvtDoc, m_xmlDoc);
            plateHole.setConvertProgressForm(m_progressForm);
            plateHole.Create();

            new CreateModelCurve(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
            // Elements that failed above are converted again by their geometry.
            new CreateGeometry(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
            new CreateOtherInstance(m_rvtApp, m_rvtDoc, m_xmlDoc).Create();
        }

        /// <summary>
        /// 按优先级调用注册的转换类。
        /// </summary>
        private void ConvertRegistered()
        {
            // Registered converters run only after every built-in builder. The list is sorted by
            // priority once, and each converter then gets the same application, document and XML
            // but not the progress form. An exception from one skips the rest and reaches the
            // catch in ConvertFromVALMEVIO.
            ConvertInterfaceManager manager = ConvertInterfaceManager.GetInstance();
            manager.SortPriority();
            for (int i = 0; i < manager.GetCount(); i++)
            {
                manager.GetConvertInterface(i).Create(m_rvtApp, m_rvtDoc, m_xmlDoc);
            }
        }

        #endregion

        #region private data
        /// <summary>
        /// Set at the start of each ConvertFromVALMEVIO call and read by every private Convert
        /// method.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_rvtApp = null;
        private XmlDocument m_xmlDoc = null;
        private Document m_rvtDoc = null;
        /// <summary>
        /// Kept between calls; it stays null until setProgressbarForm or the first conversion fills
        /// it.
        /// </summary>
        private ProgressForm m_progressForm = null;
        #endregion
    }
}
