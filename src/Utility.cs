/*
 * Static helpers for a converter that builds Revit elements and families from an XML description
 * and writes Revit data back out as XML. The class keeps process-wide state: a log file opened on
 * first use, with an indent level, and a flag so the DLL search path is set up only once. Other
 * helpers convert between millimetres and Revit's internal feet and parse comma-separated number
 * strings. They also find elements, families and symbols by class and name, read and write
 * parameters by built-in id or by name, rotate and mirror elements, and rename families and types
 * to avoid clashes. Renames are recorded in the DataHelper singletons, so later lookups such as
 * GetFamilySymbol turn an original name into its new one.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;

using ARDB = Autodesk.Revit.DB;
using ARDBE = Autodesk.Revit.DB.Events;
using ARAS = Autodesk.Revit.ApplicationServices;
using ARC = Autodesk.Revit.Creation;

using InterOpVALMEVIO.CreateProject;

#region Namespace Summary
/*
InterOp: 实现具体转换过程的函数
*/
#endregion
namespace InterOpVALMEVIO
{
    /// <summary>
    /// Every member is static, so the class is never instantiated in the code here and all its
    /// state is shared by the whole process.
    /// </summary>
    public class Utility
    {
        public static IntPtr MainWindowHandle = IntPtr.Zero;
        public const string gsInterOpReivtDllName = "BmInterOpRevitProject.dll";
        public const string gsConfigFileName = "InterOpRevitConfig.xml";
        public const string gsXmlDocNodeName = "InterOpToRevit";
        /// <summary>
        /// Tolerance in Revit internal units (feet). It is used for the full-circle test in
        /// CreateReversed, the rotation correction in RotateElement, the lowest elevation
        /// FindColumnLevel accepts and the axis test in CreateSketchPlanePassLine.
        /// </summary>
        public const double DOUBLE_EPS = 0.000001;
        public const double VERTEX_EPS = 0.01;
        public const double ANGLE_EPS = 0.0001;
        //日志缩进的步长
        private const int m_iStepSize = 2;
        public const string m_sFamilyTemplateExt = ".rft";
        public const string m_sRfaExt = ".rfa";
        public const string m_sPipeName = "InterOpVALMEVIOPipe";
        public const string m_sXmlVersion = "1.0001";

        #region 初始化日志相关的信息
        /// <summary>
        /// Created by the first WriteToLog call and reset to null by CloseLog, so the next
        /// WriteToLog after CloseLog starts a new log file with a new timestamp in its name.
        /// </summary>
        private static StreamWriter m_streamWriterLog = null;
        /// <summary>
        /// Path of the current log file. It is set when the writer is created and cleared by
        /// OpenLog after the file has been shown.
        /// </summary>
        private static string m_sLogFile = string.Empty;
        /// <summary>
        /// Number of spaces written after the timestamp on each log line. It changes in steps of
        /// m_iStepSize and DecreaseIndent keeps it from going below zero.
        /// </summary>
        private static int m_iIndent = 0;
        #endregion

        /// <summary>
        /// Set by SetRvtImportBmkDllPath after its first run, so the extra folders are put in front
        /// of PATH only once per process.
        /// </summary>
        public static bool bInit = false;

        #region 初始化OpenBuildingMaker的路径
        /// <summary>
        /// 设置Revit导入GBMP时，要使用的DLL，处于插件目录的Teigha目录下
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string dir);
        /// <summary>
        /// Changes the variable only in this process's environment block; processes started
        /// afterwards inherit it, and the system-wide setting stays as it was.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetEnvironmentVariable", CharSet = CharSet.Unicode)]
        private static extern bool SetEnvironmentVariable(string name, string value);
        /// <summary>
        /// Returns the number of characters copied. When the buffer is too small it returns the
        /// size needed including the terminating null, and it returns 0 when the variable does not
        /// exist.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetEnvironmentVariable", CharSet = CharSet.Unicode)]
        private static extern int GetEnvironmentVariable(string name, StringBuilder buffer, int size);

        #endregion

        /// <summary>
        /// Puts the folder of this DLL and its "sdk" and "FormatTranslator" subfolders in front of
        /// the process PATH, and makes the "Teigha" subfolder the DLL search directory. Native
        /// libraries that sit beside this assembly are then found first, so this must run before
        /// they load. Example: with the DLL in folder D, PATH becomes "D;D\sdk;D\FormatTranslator;"
        /// followed by the old PATH.
        /// </summary>
        public static void SetRvtImportBmkDllPath()
        {
            // Returning here keeps repeated calls from adding the same three folders to PATH
            // again.
            if(bInit)
            {
                return;
            }
            string sOpenBMPath = Path.Combine(GetThisDllPath(), "Teigha");
            // SetDllDirectory replaces any directory set by an earlier call, and its result is not
            // checked.
            SetDllDirectory(sOpenBMPath);

            string sPath = GetEnvironmentVar("path");
            string sRvtImportDir = GetThisDllPath();
            string sFormatTranslator = Path.Combine(sRvtImportDir, "FormatTranslator");
            string sTeigha = Path.Combine(sRvtImportDir, "sdk");
            string sBIMMakEath = sRvtImportDir + ";" + sTeigha + ";" + sFormatTranslator;
            sPath = sBIMMakEath + ";" + sPath;
            SetEnvironmentVariable("path", sPath);
            // The whole new PATH is logged, and this call also creates the log file if none is
            // open yet.
            WriteToLog(sPath);
            bInit = true;
        }


        /// <summary>
        /// Reads the variable in up to two passes. If the first call reports more than 2048, that
        /// number is the size needed including the null, so a larger buffer is made and the call is
        /// repeated. Example: a 3000-character PATH makes the first call return 3001, and the
        /// second call uses a 3002-character buffer. A missing variable, or a second call that
        /// returns 0, gives an empty string.
        /// </summary>
        private static string GetEnvironmentVar(string sName)
        {
            StringBuilder sb = new StringBuilder(2048);
            int numCharEachVar = GetEnvironmentVariable(sName, sb, 2048);

            if(numCharEachVar == 0)
                return string.Empty;
            if(2048 < numCharEachVar)
            {
                sb = new StringBuilder(numCharEachVar + 1);
                numCharEachVar = GetEnvironmentVariable(sName, sb, numCharEachVar + 1);
                if(numCharEachVar == 0)
                    return string.Empty;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 生成统计信息
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static ReportStatisticsInfomation GenerateStatisticsInfo(ARDB.Document rvtDoc, XmlNode xmlNode, string sCategory, string sReason)
        {
            // The node must have an "id" attribute holding a whole number and a "type" attribute.
            // A missing attribute throws NullReferenceException and a non-numeric id makes
            // long.Parse throw. The level name stays empty when CreateLevel.GetLevel finds no
            // level for the node.
            long lID = long.Parse(xmlNode.Attributes["id"].Value);

            string strLevelName = "";
            ARDB.Level levelItem = CreateLevel.GetLevel(rvtDoc, xmlNode);
            if(null != levelItem)
            {
                strLevelName = levelItem.Name;
            }

            var att = xmlNode.Attributes["Category"];
            string type = xmlNode.Attributes["type"].Value;
            // The category is chosen in this order: a non-blank "Category" attribute, trimmed;
            // then the sCategory the caller passed; then the node's type.
            if(att != null && !string.IsNullOrEmpty(att.Value.Trim()))
            {
                sCategory = att.Value.Trim();
            }
            // Only null falls back to the type, so an empty sCategory from the caller is kept as
            // it is.
            if(sCategory == null)
            {
                sCategory = type;
            }
            return new ReportStatisticsInfomation(lID, ref sCategory, ref type, ref strLevelName, ref sReason);
        }

        public static void OpenUrl(string link)
        {
            Process.Start(link);
        }

        /// <summary>
        /// Returns an empty string after OpenLog has shown the file, even though the writer may
        /// still be open and writing to that file.
        /// </summary>
        public static string getLogFile()
        {
            return m_sLogFile;
        }
        /// <summary>
        /// Writes one line: the current time in the current culture's format, a space, m_iIndent
        /// spaces, then the text. On first use it creates the folder and a file named
        /// "InterOpVALMEVIOLog" plus year, two-digit month, day, hour, minute, second and
        /// three-digit millisecond. If the writer cannot be created, the message is dropped and the
        /// next call tries again under a new name.
        /// </summary>
        public static void WriteToLog(string strLog)
        {
            if(null == m_streamWriterLog)
            {
                m_sLogFile = Path.Combine(GetLogFilePath(), "InterOpVALMEVIOLog"
                    + DateTime.Now.Year.ToString()
                    + DateTime.Now.Month.ToString("D2")
                    + DateTime.Now.Day.ToString("D2")
                    + DateTime.Now.Hour.ToString("D2")
                    + DateTime.Now.Minute.ToString("D2")
                    + DateTime.Now.Second.ToString("D2")
                    + DateTime.Now.Millisecond.ToString("D3") + ".log");
                try
                {
                    //设置日志文件
                    if(!Directory.Exists(GetLogFilePath()))
                    {
                        Directory.CreateDirectory(GetLogFilePath());
                    }
                    // If the folder or the file cannot be created, the exception is swallowed and
                    // the writer stays null.
                    m_streamWriterLog = new StreamWriter(m_sLogFile);
                }
                catch(Exception ex)
                {
                    string tem = ex.Message;
                }
            }
            if(null == m_streamWriterLog)
                return;
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString());
            sb.Append(" ");
            for(int i = 0; i < m_iIndent; i++)
                sb.Append(" ");
            sb.Append(strLog);
            m_streamWriterLog.WriteLine(sb.ToString());
            // Each line is flushed at once, so the file holds every message written so far even if
            // the process ends without CloseLog.
            m_streamWriterLog.Flush();
        }

        /// <summary>
        /// The log folder is a fixed two-level subfolder of the current user's local application
        /// data folder, so each Windows user gets their own logs.
        /// </summary>
        public static string GetLogFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"BIMMAKE\Revit导入Logs");
        }

        /// <summary>
        /// First tells DataHelper to remove the folders it has queued for deletion; this happens
        /// even when no log is open. The writer is then closed and set to null, so the next
        /// WriteToLog starts a new file. m_sLogFile is kept, so OpenLog can still show the closed
        /// file.
        /// </summary>
        public static void CloseLog()
        {
            DataHelper.RemoveNeedDelDirPath();

            if(null != m_streamWriterLog)
            {
                m_streamWriterLog.Close();
                m_streamWriterLog = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Opens the current log in Notepad once. The path is cleared afterwards, so a second call
        /// does nothing until WriteToLog creates another file; later lines still go to the open
        /// writer.
        /// </summary>
        public static void OpenLog()
        {
            if(null != m_sLogFile && m_sLogFile.Length > 0)
            {
                Process.Start("notepad.exe", m_sLogFile);
                m_sLogFile = string.Empty;
            }
        }

        public static void IncreaseIndent()
        {
            m_iIndent += m_iStepSize;
        }

        /// <summary>
        /// Stops at zero instead of going negative. Example: with a step of 2, an indent of 1
        /// becomes 0 and an indent of 4 becomes 2.
        /// </summary>
        public static void DecreaseIndent()
        {
            if(m_iIndent < m_iStepSize)
                m_iIndent = 0;
            else
                m_iIndent -= m_iStepSize;
        }

        /// <summary>
        /// MM到Revit英尺的转换
        /// Revit: 英尺  1英尺=304.8mm 
        /// </summary>
        /// <param name="mmVal"></param>
        /// <returns></returns>
        public static double mmToFeet(double mmVal)
        {
            // One foot is exactly 304.8 mm, so 3048 mm gives 10 feet. Values from the XML are in
            // mm and Revit stores lengths in feet.
            return (mmVal / 304.8);
        }
        /// <summary>
        /// Divides each coordinate separately. It is used for points and also for direction
        /// vectors, whose length it scales as well.
        /// </summary>
        public static ARDB.XYZ mmToFeet(ARDB.XYZ mmPt)
        {
            return new ARDB.XYZ(mmPt.X / 304.8, mmPt.Y / 304.8, mmPt.Z / 304.8);
        }
        /// <summary>
        /// The reverse of mmToFeet: 10 feet gives 3048 mm.
        /// </summary>
        public static double FeetTomm(double feetVal)
        {
            return (feetVal * 304.8);
        }
        public static ARDB.XYZ FeetTomm(ARDB.XYZ feetPt)
        {
            ARDB.XYZ pt = new Autodesk.Revit.DB.XYZ(feetPt.X * 304.8, feetPt.Y * 304.8, feetPt.Z * 304.8);
            return pt;
        }

        /// <summary>
        /// Example: π/2 radians gives 90 degrees; Angle2Radian below does the reverse.
        /// </summary>
        public static double Radian2Angle(double radian)
        {
            return radian * 180 / Math.PI;
        }

        public static double Angle2Radian(double angle)
        {
            return angle * Math.PI / 180;
        }

        /// <summary>
        /// 查找指定类型和名称的元素
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="targetType"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static ARDB.Element FindElement(ARDB.Document doc, Type targetType, string targetName)
        {
            // Returns the first element of the given class whose Name equals targetName exactly,
            // using an ordinal, case-sensitive string.Equals. It returns null when there is none.
            // Which of several same-named elements comes first depends on the collector's order.
            ARDB.FilteredElementCollector collector = new ARDB.FilteredElementCollector(doc);
            collector.WherePasses(new ARDB.ElementClassFilter(targetType));
            IEnumerable<ARDB.Element> element = from m_element in collector
                                                where m_element.Name.Equals(targetName)
                                                select m_element;
            List<ARDB.Element> retValue = element.ToList<ARDB.Element>();
            if(retValue.Count > 0)
            {
                return retValue[0];
            }
            return null;
        }

        /// <summary>
        /// 查找指定类型的所有类型元素
        /// </summary>
        /// <param name="doc">待查找的文档</param>
        /// <param name="targetType">类型</param>
        /// <returns></returns>
        public static IList<ARDB.Element> FindElement(ARDB.Document doc, Type targetType)
        {
            // Returns every element of the class, with no name filter. SetFamilyNewName and
            // FindColumnLevel use it to list all families and all levels.
            ARDB.FilteredElementCollector collector = new ARDB.FilteredElementCollector(doc);
            collector.WherePasses(new ARDB.ElementClassFilter(targetType));
            return collector.ToElements();
        }

        /// <summary>
        /// 查找图纸中所有非类型元素，如实例等
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<ARDB.Element> FindAllElement(ARDB.Document doc)
        {
            // The result is every element that is not a type and not owned by a single view, that
            // is, model instances rather than types or view-specific annotation.
            ARDB.FilteredElementCollector collector = new ARDB.FilteredElementCollector(doc);

            ARDB.LogicalOrFilter filter = new ARDB.LogicalOrFilter(new ARDB.ElementIsElementTypeFilter(false), new ARDB.ElementIsElementTypeFilter(true));
            collector.WhereElementIsNotElementType().WhereElementIsViewIndependent().WherePasses(filter);
            return collector.ToElements();
        }

        // 错误处理函数
        public static DialogResult ShowError(Exception ex)
        {
            // Writes the message, source and stack trace to the log and returns DialogResult.OK
            // without showing any window.
            string sBuilder = string.Format("Tips:{0}\tSource:{1}\nStackTrace:{2}", ex.Message, ex.Source, ex.StackTrace);
            WriteToLog(sBuilder);
            return DialogResult.OK;
        }

        #region 变量转换
        public static string Point2String(ARDB.XYZ point)
        {
            // Writes X, Y and Z joined by commas, with the numbers formatted in the current
            // culture. String2Point reads the same comma-separated order back.
            return string.Format("{0},{1},{2}", point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Scales every layer of the structure in proportion, so that the layers add up to dWidth
        /// (in feet); a membrane layer of width 0 stays 0.
        /// </summary>
        public static void ScaleLayerWidths(ARDB.CompoundStructure structure, double dWidth)
        {
            // Each layer keeps its share of the total width. Example: layers of 0.2 and 0.3 (total
            // 0.5) scaled to a dWidth of 1.0 become 0.4 and 0.6. Only the structure object passed
            // in is changed.
            double totalWidth = structure.GetWidth();
            for(int i = 0; i < structure.LayerCount; i++)
            {
                structure.SetLayerWidth(i, structure.GetLayerWidth(i) * dWidth / totalWidth);
            }
        }

        public static ARDB.XYZ String2Point(string sPoint)
        {
            // Expects exactly three comma-separated numbers, and any other count returns null.
            // The numbers are read with a decimal point, whatever the current culture.
            string[] arrStrings = sPoint.Split(',');
            if(arrStrings.Length != 3)
                return null;

            // No unit conversion happens here: "1000,0,2.5" gives XYZ(1000, 0, 2.5), and callers
            // such as RotateElement pass the result to mmToFeet afterwards. A part that is not a
            // number makes double.Parse throw FormatException.
            ARDB.XYZ retVal = new Autodesk.Revit.DB.XYZ(
                double.Parse(arrStrings[0], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[1], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[2], CultureInfo.InvariantCulture));

            return retVal;
        }

        /// <summary>
        /// Formats the number in the current culture with default precision;
        /// CreateProfileXmlElement uses it for an arc radius.
        /// </summary>
        public static string Double2String(double dValue)
        {
            return string.Format("{0}", dValue);
        }

        /// <summary>
        ///  X向量;Y向量;Z向量;原点
        /// </summary>
        /// <param name="sCoord"></param>
        /// <returns>3个向量自行求向量积</returns>
        public static Coordinate Coord2Point(string sCoord)
        {
            // Expects four ';'-separated triples in the order X axis, Y axis, Z axis, origin.
            // Fewer than four parts throws IndexOutOfRangeException, and parts after the fourth
            // are ignored. A part that does not hold exactly three numbers leaves that member
            // null, because String2Point returns null for it.
            Coordinate retCoord = new Coordinate();
            string[] arrStrings = sCoord.Split(';');
            retCoord.X = String2Point(arrStrings[0]);
            retCoord.Y = String2Point(arrStrings[1]);
            retCoord.Z = String2Point(arrStrings[2]);
            retCoord.Origin = String2Point(arrStrings[3]);
            return retCoord;
        }

        /// <summary>
        /// Takes the smaller value on each axis separately, the way a bounding box grows. Example:
        /// (0,5,2) and (3,1,4) give (0,1,2); GetMaxPoint gives (3,5,4) for the same pair.
        /// </summary>
        public static ARDB.XYZ GetMinPoint(ARDB.XYZ minPt, ARDB.XYZ pt)
        {
            double xVal = minPt.X, yVal = minPt.Y, zVal = minPt.Z;
            if(minPt.X > pt.X)
            {
                xVal = pt.X;
            }
            if(minPt.Y > pt.Y)
            {
                yVal = pt.Y;
            }
            if(minPt.Z > pt.Z)
            {
                zVal = pt.Z;
            }
            return new ARDB.XYZ(xVal, yVal, zVal);
        }

        public static ARDB.XYZ GetMaxPoint(ARDB.XYZ maxPt, ARDB.XYZ pt)
        {
            double xVal = maxPt.X, yVal = maxPt.Y, zVal = maxPt.Z;
            if(maxPt.X < pt.X)
            {
                xVal = pt.X;
            }
            if(maxPt.Y < pt.Y)
            {
                yVal = pt.Y;
            }
            if(maxPt.Z < pt.Z)
            {
                zVal = pt.Z;
            }
            return new ARDB.XYZ(xVal, yVal, zVal);
        }

        /// <summary>
        /// Signed distance: positive on the side the normal points to, negative on the other side.
        /// It equals the true distance when the normal has unit length.
        /// </summary>
        public static double Distance(ARDB.Plane plane, ARDB.XYZ pt)
        {
            ARDB.XYZ vec = pt - plane.Origin;
            return plane.Normal.DotProduct(vec);
        }
        /// <summary>
        /// Same as the Plane version, but uses the face's origin and normal, so the sign follows
        /// the face's orientation.
        /// </summary>
        public static double Distance(ARDB.PlanarFace plane, ARDB.XYZ pt)
        {
            ARDB.XYZ vec = pt - plane.Origin;
            ARDB.XYZ norm = plane.Normal;
            return norm.DotProduct(vec);
        }

        /// <summary>
        /// Moves the point back along the normal by its signed distance. Example: plane z=0 with
        /// normal (0,0,1) and point (1,2,5) give a distance of 5 and the result (1,2,0).
        /// </summary>
        public static ARDB.XYZ Project(ARDB.Plane plane, ARDB.XYZ pt)
        {
            double dist = Distance(plane, pt);
            ARDB.XYZ retVal = pt - dist * plane.Normal;
            return retVal;
        }
        /// <summary>
        /// GetNormal returns the same face Normal that Distance uses, so the point lands on the
        /// face's plane.
        /// </summary>
        public static ARDB.XYZ Project(ARDB.PlanarFace plane, ARDB.XYZ pt)
        {
            double dist = Distance(plane, pt);
            ARDB.XYZ retVal = pt - dist * GetNormal(plane);
            return retVal;
        }

        public static ARDB.Plane GetPlane(ARDB.ReferencePlane refPlane)
        {
            ARDB.Plane retVal = null;
            retVal = refPlane.Plane;
            return retVal;
        }

        public static ARDB.XYZ GetNormal(ARDB.PlanarFace planarFace)
        {
            ARDB.XYZ retVal = planarFace.Normal;
            return retVal;
        }

        /// <summary>
        /// Index 0 is the face's first in-plane axis; index 1 would give the second.
        /// </summary>
        public static ARDB.XYZ GetPlanarFaceXVector(ARDB.PlanarFace planarFace)
        {
            ARDB.XYZ retVal = planarFace.get_Vector(0);
            return retVal;
        }

        /// <summary>
        /// Returns at once when the HoldDimension setting is on. Otherwise it reads the category
        /// through GetBuiltInCategory, which throws if the root node or its builtInCategory
        /// attribute is missing.
        /// </summary>
        public static void SetFamilyCategory(ARDB.Document rvtDoc, XmlDocument xmlDoc)
        {
            if(ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)
                return;

            string sCatetoryName = GetBuiltInCategory(xmlDoc);

            if(("BIC_POINT_FAMILY" == sCatetoryName) || ("BIC_BEAM" == sCatetoryName) 
                || ("BIC_STRUCTURE_BEAM" == sCatetoryName))
            {
                return;
            }
        }

        public static void SetFamilyCategory(ARDB.Document rvtDoc, XmlDocument xmlDoc, string sCategory)
        {
            if(ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)
                return;
        }

        /// <summary>
        /// 设置族参数的值,注意单位为mm（仅处理double类型和string类型和integer类型）
        /// </summary>
        /// <param name="builtInParameter"></param>
        /// <param name="value"></param>
        public static bool SetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter, ARDB.ElementId value)
        {
            // Looks only at parameters with an internal definition and stops at the first one
            // whose built-in id matches, even if that one is read-only. It returns false when no
            // parameter matches, when the match is read-only, or when Set fails; a failed Set also
            // logs the parameter name with a translated message.
            bool retVal = false;
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter != intDefn.BuiltInParameter)
                    continue;
                if(!para.IsReadOnly)
                {
                    retVal = para.Set(value);
                    if(!retVal)
                    {
                        string sMsg = intDefn.Name + Utility.VALMEVIO_TR("参数修改失败.");
                        Utility.WriteToLog(sMsg);
                    }
                }
                break;
            }
            return retVal;
        }
        /// <summary>
        /// The double is stored as given, without unit conversion, so lengths must already be in
        /// feet. Here a read-only match does not end the loop, so a later writable parameter with
        /// the same built-in id can still be set.
        /// </summary>
        public static bool SetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter, double value)
        {
            bool retVal = false;
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter != intDefn.BuiltInParameter)
                    continue;
                if(!para.IsReadOnly)
                {
                    retVal = para.Set(value);

                    if(!retVal)
                    {
                        string sMsg = intDefn.Name + Utility.VALMEVIO_TR("参数修改失败.");
                        Utility.WriteToLog(sMsg);
                    }
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same lookup and stopping rule as the ElementId overload. SetInstanceParameter and
        /// SetWallParameter use it to write integer codes.
        /// </summary>
        public static bool SetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter, int value)
        {
            bool retVal = false;
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter != intDefn.BuiltInParameter)
                    continue;
                if(!para.IsReadOnly)
                {
                    retVal = para.Set(value);
                    if(!retVal)
                    {
                        string sMsg = intDefn.Name + Utility.VALMEVIO_TR("参数修改失败.");
                        Utility.WriteToLog(sMsg);
                    }
                }
                break;
            }
            return retVal;
        }

        /// <summary>
        /// 设置族参数的值,注意单位为mm
        /// </summary>
        /// <param name="paramSet"></param>
        /// <param name="sName"></param>
        /// <param name="sValue"></param>
        public static bool SetParameter(ARDB.ParameterSet parameterSet, string sName, string sValue)
        {
            // Matches by definition name, case-sensitive, and only among parameters with an
            // internal definition; the first match ends the search even if it is read-only. The
            // text is converted by parameter type before it is set, so the XML can carry every
            // value as a string.
            bool retVal = false;
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(intDefn.Name != sName)
                    continue;
                if(!para.IsReadOnly)
                {
                    switch(intDefn.ParameterType)
                    {
                        // int.Parse uses the current culture here, while the Number and Length
                        // cases below parse with the invariant culture.
                        case (ARDB.ParameterType.Integer):
                            // Integer parameters go through int.Parse, so text
                            // such as "2.5" throws.
                            retVal = para.Set(int.Parse(sValue));
                            break;
                        case (ARDB.ParameterType.Number):
                            retVal = para.Set(double.Parse(sValue, CultureInfo.InvariantCulture));
                            break;
                        // 以下类型的参数的单位为英尺
                        case ARDB.ParameterType.Length:
                            // The XML gives lengths in mm: "3048" is parsed as 3048 and stored as
                            // 10 feet.
                            retVal = para.Set(mmToFeet(double.Parse(sValue, CultureInfo.InvariantCulture)));
                            break;
                        case ARDB.ParameterType.Text:
                        // Every type not listed above, including Area, Angle and yes/no
                        // parameters, goes to the string overload of Set without conversion.
                        default:
                            retVal = para.Set(sValue);
                            break;
                    }
                }
                break;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first parameter with an internal definition whose name matches exactly,
        /// case-sensitive, or null if there is none.
        /// </summary>
        public static ARDB.Parameter GetParameter(ARDB.ParameterSet parameterSet, string sName)
        {
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(intDefn.Name == sName)
                {
                    return para;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as the name version, but matching the built-in parameter id.
        /// </summary>
        public static ARDB.Parameter GetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter)
        {
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter == intDefn.BuiltInParameter)
                {
                    return para;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when the matching parameter does not store a double. It returns true
        /// both after reading the value and when no parameter matches; in that case value keeps
        /// whatever the caller put in it, so callers should set a default first.
        /// </summary>
        public static bool GetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter, ref double value)
        {
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter == intDefn.BuiltInParameter)
                {
                    if(ARDB.StorageType.Double == para.StorageType)
                    {
                        value = para.AsDouble();
                        break;
                    }
                    else
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns InvalidElementId both when no parameter matches and when the match does not
        /// store an ElementId.
        /// </summary>
        public static ARDB.ElementId GetParameterId(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter)
        {
            ARDB.ElementId retVal = ARDB.ElementId.InvalidElementId;
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter == intDefn.BuiltInParameter)
                {
                    if(ARDB.StorageType.ElementId == para.StorageType)
                    {
                        retVal = para.AsElementId();
                    }
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same contract as the double version: true with value unchanged when nothing matches,
        /// false only on a storage-type mismatch.
        /// </summary>
        public static bool GetParameter(ARDB.ParameterSet parameterSet, ARDB.BuiltInParameter builtInParameter, ref int value)
        {
            foreach(ARDB.Parameter para in parameterSet)
            {
                ARDB.InternalDefinition intDefn = para.Definition as ARDB.InternalDefinition;
                if(null == intDefn)
                    continue;
                if(builtInParameter == intDefn.BuiltInParameter)
                {
                    if(ARDB.StorageType.Integer == para.StorageType)
                    {
                        value = para.AsInteger();
                        break;
                    }
                    else
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置族的名字，重名时加上数字后缀
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="sFamilyName"></param>
        public static void SetFamilyNewName(ARDB.Document rvtDoc, ref string sFamilyName)
        {
            // Collects the names of every family already in the document, then extends sFamilyName
            // until it clashes with none of them. Only the string changes; no family is renamed
            // here.
            IList<string> lstrElem = new List<string>();
            IList<ARDB.Element> lsEle = Utility.FindElement(rvtDoc, typeof(ARDB.Family));
            foreach(ARDB.Element element in lsEle)
            {
                ARDB.Family family = element as ARDB.Family;
                if(null != family)
                {
                    lstrElem.Add(family.Name);
                }
            }

            String oldName = sFamilyName;
            // The counter starts at 2, so the first clash turns "abc" into "abc2".
            int insertIndex = 2;
            bool isNewName = false;
            // A candidate name counts as taken when the list holds it in any letter case.
            // Each clash appends the next counter to the current
            // name, so "abc" taken as "abc" and "abc2" becomes "abc2" and then "abc23".
            while(lstrElem.Contains(sFamilyName, StringComparer.OrdinalIgnoreCase))
            {
                isNewName = true;
                sFamilyName = sFamilyName + insertIndex.ToString();
                insertIndex++;
            }
            // The original-to-new pair is recorded only when a rename happened. GetFamilySymbol
            // reads this map to find the family under its new name.
            if(isNewName)
                DataHelper.GetInstance().FamilyNameOriginalAndNew.Add(oldName, sFamilyName);
        }

        /// <summary>
        /// 获取FamilySymbol
        /// </summary>
        /// <param name="#rvtDoc"></param>
        /// <param name="#xmlNode"></param>
        /// <returns></returns>
        public static ARDB.FamilySymbol GetFamilySymbol(ARDB.Document rvtDoc, XmlNode xmlNode, bool bProject = true)
        {
            // The family and type names are worked out in steps. First the family rename map from
            // SetFamilyNewName is applied, then the per-family type rename map. Then, unless
            // HoldDimension is on, a FamilyTypeAliass entry with this instance's id can replace
            // the family name. The node needs "type", "fname" and, in that last step, "id"
            // attributes.
            string sType = xmlNode.Attributes["type"].Value;
            string sFamilyName = xmlNode.Attributes["fname"].Value;
            
            //在二次转换时替换族和类型的名称
            if(DataHelper.GetInstance() != null)
            {
                if(DataHelper.GetInstance().FamilyNameOriginalAndNew.ContainsKey(sFamilyName))
                    sFamilyName = DataHelper.GetInstance().FamilyNameOriginalAndNew[sFamilyName];
            }
            // The type map is keyed by the family name after renaming, so it must be filled under
            // the new names.
            Dictionary<string, string> familyType;
            if(DataHelper.GetInstance().FamilyTypeName.TryGetValue(sFamilyName, out familyType))
            {
                string sNewType;
                if(familyType.TryGetValue(sType, out sNewType))
                {
                    sType = sNewType;
                }
            }

            // 如果不需要保持尺寸标注，那么不根据XML中族实例的fname和type，从DataHelper中取出对应的fname和type
            if(!ConvertConfig.GetInstance().FromVALMEVIO.HoldDimension)
            {
                // bProject chooses between the project DataHelper's alias list and the one in
                // CreateFamily.DataHelper; both are kept between calls.
                List<Tuple<string, string>> lsInsIdAndFName = null;
                if(bProject)
                {
                    lsInsIdAndFName = DataHelper.GetInstance().InsIdAndFName;
                }
                else
                {
                    lsInsIdAndFName = CreateFamily.DataHelper.GetInstance().InsIdAndFName;
                }
                string sInsId = xmlNode.Attributes["id"].Value;
                XmlNode typeAlias = xmlNode.OwnerDocument.SelectSingleNode("//InterOpToRevit/FamilyTypeAliass");
                // The alias list is filled from the XML only while it is empty, so the first call
                // loads it and later calls reuse it. Each child of FamilyTypeAliass needs "id" and
                // "fname" attributes.
                if(typeAlias != null && lsInsIdAndFName.Count == 0)
                {
                    for(XmlNode ta = typeAlias.FirstChild; ta != null; ta = ta.NextSibling)
                    {
                        Tuple<string, string> tmp = Tuple.Create(ta.Attributes["id"].Value, ta.Attributes["fname"].Value);
                        lsInsIdAndFName.Add(tmp);
                    }
                }

                // 遍历树根下的FamilyTypeAliass的子节点，存入数据：实例ID->fname，生成族的时候根据ID查询到，并赋值
                foreach(var idAndFId in lsInsIdAndFName)
                {
                    if(string.Compare(idAndFId.Item1, sInsId, true) == 0)
                    {
                        sFamilyName = idAndFId.Item2;
                        break;
                    }
                }
            }
            // Returns null when no family has that exact name or the family has no type with that
            // exact name.
            return GetFamilySymbolByName(rvtDoc, sFamilyName, sType);
        }

        /// <summary>
        /// 检查给定的dwg文件是否存在,如果存在，返回true,否则返回false
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sDwgId"></param>
        /// <returns></returns>
        public static bool IsExistedDwgFile(string sPath, string sDwgId)
        {
            // Builds "<sDwgId>.dwg" inside sPath: folder D and id "12" check for D\12.dwg. Empty
            // or null arguments return false without touching the disk.
            if(string.IsNullOrEmpty(sPath) || string.IsNullOrEmpty(sDwgId))
                return false;
            string sFile = Path.Combine(sPath, sDwgId + ".dwg");
            return File.Exists(sFile);
        }

        public static ISet<ARDB.ElementId> GetFamilySymbolIds(ARDB.Family family)
        {
            return family.GetFamilySymbolIds();
        }

        /// <summary>
        /// 设置族实例的参数
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="xmlNode"></param>
        public static void SetInstanceParameter(ARDB.FamilyInstance instance, XmlNode xmlNode)
        {
            // Turns the XML value into the integer written to the parameter below: "0" gives 0,
            // "1" gives 3, and any other text gives 2.
            Func<string, int> zAlignment = (sValue) =>
            {
                if(sValue == "0")
                {
                    return 0;
                }
                else if(sValue == "1")
                {
                    return 3;
                }
                else
                    return 2;
            };
            // Only Param children whose "st" is one of the three storage states are applied. Each
            // must have "st", "name" and "value" attributes, and a missing one throws.
            XmlNodeList nSpecialParameters = xmlNode.SelectNodes("Param");
            foreach(XmlNode nSpecial in nSpecialParameters)
            {
                string sState = nSpecial.Attributes["st"].Value;

                if("PST_Storage_Double" != sState && "PST_Storage_Int" != sState && "PST_Storage_String" != sState)
                {
                    continue;
                }
                string sName = nSpecial.Attributes["name"].Value;
                string sValue = nSpecial.Attributes["value"].Value;

                // This parameter name gets separate handling. For a strip foundation, identified
                // by the node's guid, with the family name tested here, the value is always 2;
                // every other case goes through the mapping above. A malformed guid attribute
                // makes the Guid constructor throw.
                if(sName == "Z轴定位线位置")
                {
                    int iZAlignment = -1;
                    if(xmlNode.Attributes["guid"] != null && new Guid(xmlNode.Attributes["guid"].Value) == BuiltInCategories.BICU_STRUCTURE_STRIP_FOUNDATION)
                    {
                        if(xmlNode.Attributes["fname"] != null && xmlNode.Attributes["fname"].Value == "T型截面条形基础")
                        {
                            iZAlignment = 2;
                        }
                        else
                        {
                            iZAlignment = zAlignment(sValue);
                        }
                    }
                    else
                    {
                        iZAlignment = zAlignment(sValue);
                    }
                    // The integer is written through the int overload of SetParameter to the
                    // built-in parameter with this numeric id. Its success result is ignored, and
                    // the loop moves on without also setting the parameter by name.
                    SetParameter(instance.Parameters, (ARDB.BuiltInParameter)(-1152364), iZAlignment);
                    continue;
                }

                // Every other accepted Param is set by name, converted according to the target
                // parameter's type by the string overload of SetParameter.
                SetParameter(instance.Parameters, sName, sValue);
            }

        }

        /// <summary>
        /// 设置传入墙的实例参数
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="xmlNode"></param>
        public static void SetWallParameter(ARDB.Wall wall, XmlNode xmlNode)
        {
            // Accepts the same Param children and storage states as SetInstanceParameter. Every
            // Param is set by name, except the one named in the test below.
            XmlNodeList nSpecialParameters = xmlNode.SelectNodes("Param");
            foreach(XmlNode nSpecial in nSpecialParameters)
            {
                string sState = nSpecial.Attributes["st"].Value;
                if("PST_Storage_Double" != sState && "PST_Storage_Int" != sState && "PST_Storage_String" != sState)
                {
                    continue;
                }
                string sName = nSpecial.Attributes["name"].Value;
                string sValue = nSpecial.Attributes["value"].Value;
                //结构类型
                if("结构类型" == sName)
                {
                    // int.Parse throws on a value that is not a whole number. The values 0 and 2
                    // set FUNCTION_PARAM to 1, and any other number sets it to 0.
                    int iStructuralWallType = int.Parse(sValue);
                    switch(iStructuralWallType)
                    {
                        case 0:
                        case 2:
                            SetParameter(wall.Parameters, ARDB.BuiltInParameter.FUNCTION_PARAM, 1);
                            break;
                        default:
                            SetParameter(wall.Parameters, ARDB.BuiltInParameter.FUNCTION_PARAM, 0);
                            break;
                    }
                    continue;
                }

                SetParameter(wall.Parameters, sName, sValue);
            }
        }

        /// <summary>
        /// 旋转元素，并根据配置确定是否执行该方法使用精确定位，修正因为旋转导致偏离转换前位置
        /// 最好不使用该方法进行旋转，而使用旋转点定准的方式
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="eleId"></param>
        /// <param name="xmlNode"></param>
        public static void RotateElement(ARDB.Document rvtDoc, ARDB.ElementId eleId, XmlNode xmlNode)
        {
            // Does nothing when the document, node or id is missing, or when the node has none of
            // the three rotate attributes. Each axis is rotated only if the "origin" attribute is
            // also present.
            if(null == rvtDoc || null == xmlNode || ARDB.ElementId.InvalidElementId == eleId)
                return;
            XmlAttribute originAttr = xmlNode.Attributes["origin"];
            XmlAttribute zRotateAtrr = xmlNode.Attributes["zRotate"];
            XmlAttribute xRotateAtrr = xmlNode.Attributes["xRotate"];
            XmlAttribute yRotateAtrr = xmlNode.Attributes["yRotate"];

            if(null == zRotateAtrr && null == xRotateAtrr && null == yRotateAtrr)
            {
                return;
            }
            // The location point and transform are read before any rotation. The X and Y steps
            // below use this transform to undo the instance's existing turn about its own BasisZ.
            ARDB.LocationPoint locPt = null;
            ARDB.Transform tranRet = null;
            //获取实例原来的位置和方向
            ARDB.Element ele = rvtDoc.GetElement(eleId);
            if(null != ele)
            {
                locPt = ele.Location as ARDB.LocationPoint;
                ARDB.FamilyInstance notSupportedAdafloor = ele as ARDB.FamilyInstance;
                if(null != notSupportedAdafloor)
                {
                    tranRet = notSupportedAdafloor.GetTransform();
                }
            }
            ARDB.Line line = null;
            //旋转操作
            if(null != zRotateAtrr && null != originAttr)
            {
                // The origin is read in mm and converted to feet. The axis is a 100-foot vertical
                // line through it, and the angle is taken from zRotate in radians, read with the
                // invariant culture. A positive angle turns the element anticlockwise when seen
                // from above.
                ARDB.XYZ pt = String2Point(originAttr.Value);
                ARDB.XYZ pt2 = mmToFeet(pt);
                ARDB.XYZ pt3 = new ARDB.XYZ(pt2.X, pt2.Y, pt2.Z + 100);
                line = ARDB.Line.CreateBound(pt2, pt3);
                ARDB.ElementTransformUtils.RotateElement(rvtDoc, eleId, line, double.Parse(zRotateAtrr.Value, CultureInfo.InvariantCulture));
            }

            if(null != xRotateAtrr && null != originAttr)
            {
                if(null != tranRet && null != locPt)
                {
                    // Applying the transform to its own BasisX and measuring the angle from BasisX
                    // to the result about BasisZ gives the instance's turn in its own plane. The
                    // element is rotated back by that angle about a line through its location
                    // point, but only when the angle is larger than DOUBLE_EPS.
                    ARDB.XYZ xVecTmp = tranRet.OfVector(tranRet.BasisX);
                    double dRadian = tranRet.BasisX.AngleOnPlaneTo(xVecTmp, tranRet.BasisZ);
                    if(Math.Abs(dRadian) > (Utility.DOUBLE_EPS))
                    {
                        line = ARDB.Line.CreateBound(locPt.Point, locPt.Point + tranRet.BasisZ);
                        ARDB.ElementTransformUtils.RotateElement(rvtDoc, eleId, line, -dRadian);
                    }
                }

                // The X rotation runs about a line through the origin, parallel to the world X
                // axis, by the xRotate angle in radians.
                ARDB.XYZ pt = String2Point(originAttr.Value);
                ARDB.XYZ pt2 = mmToFeet(pt);
                ARDB.XYZ pt3 = new ARDB.XYZ(pt2.X + 100, pt2.Y, pt2.Z);
                line = ARDB.Line.CreateBound(pt2, pt3);
                ARDB.ElementTransformUtils.RotateElement(rvtDoc, eleId, line, double.Parse(xRotateAtrr.Value, CultureInfo.InvariantCulture));
            }


            if(null != yRotateAtrr && null != originAttr)
            {
                if(null != tranRet && null != locPt)
                {
                    // The same correction, from the transform captured before any rotation, runs
                    // again before the Y rotation; when both xRotate and yRotate are present it is
                    // applied twice.
                    ARDB.XYZ xVecTmp = tranRet.OfVector(tranRet.BasisX);
                    double dRadian = tranRet.BasisX.AngleOnPlaneTo(xVecTmp, tranRet.BasisZ);
                    if(Math.Abs(dRadian) > (Utility.DOUBLE_EPS))
                    {
                        line = ARDB.Line.CreateBound(locPt.Point, locPt.Point + tranRet.BasisZ);
                        ARDB.ElementTransformUtils.RotateElement(rvtDoc, eleId, line, -dRadian);
                    }
                }

                // The Y rotation runs about a line through the origin, parallel to the world Y
                // axis, by the yRotate angle in radians.
                ARDB.XYZ pt = String2Point(originAttr.Value);
                ARDB.XYZ pt2 = mmToFeet(pt);
                ARDB.XYZ pt3 = new ARDB.XYZ(pt2.X, pt2.Y + 100, pt2.Z);
                line = ARDB.Line.CreateBound(pt2, pt3);
                ARDB.ElementTransformUtils.RotateElement(rvtDoc, eleId, line, double.Parse(yRotateAtrr.Value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// 该函数返回镜像的ID,因为对原来的对象做了修饰，不是原来的对象了，而是产生了一个新的ElementID
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="eleId"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public static ARDB.ElementId MirrorElement(ARDB.Document rvtDoc, ARDB.ElementId eleId, ARDB.Plane plane)
        {
            // Returns InvalidElementId when an argument is missing, or when Revit reports that the
            // element cannot be mirrored, without opening any transaction.
            if(null == rvtDoc || ARDB.ElementId.InvalidElementId == eleId || null == plane)
            {
                return ARDB.ElementId.InvalidElementId;
            }

            if(!ARDB.ElementTransformUtils.CanMirrorElement(rvtDoc, eleId))
            {
                return ARDB.ElementId.InvalidElementId;
            }

            // Inside an open transaction no other one can start, and DocumentChanged fires only
            // when that one ends, so the copy's id is taken from MirrorElements.
            if(rvtDoc.IsModifiable)
            {
                // With the last argument true, MirrorElements keeps the original and returns the
                // ids of the mirrored copies; the first one is returned.
                IList<ARDB.ElementId> lsMirroredId = ARDB.ElementTransformUtils.MirrorElements(rvtDoc, new List<ARDB.ElementId> { eleId }, plane, true);
                return 0 < lsMirroredId.Count ? lsMirroredId[0] : ARDB.ElementId.InvalidElementId;
            }

            #region 获取新建的元素的ID
            ICollection<ARDB.ElementId> lsNewId = new List<ARDB.ElementId>();
            //DocumentChangedEvent会触发两次，
            //第一次会把刚刚添加的元素ID存储到eventHandler.AddItem，供调用者访问
            //第二次不会存储内容，会把eventHandler.AddItem置为null
            EventHandler<ARDBE.DocumentChangedEventArgs> eventHandler = delegate(object sender, ARDBE.DocumentChangedEventArgs args)
                {
                    // Each DocumentChanged event replaces the list, so after the transaction
                    // lsNewId holds the ids added in the last event raised while the handler was
                    // attached.
                    lsNewId = args.GetAddedElementIds();
                };
            // The handler is attached to the whole application just before the method's own
            // transaction. It is removed in the finally block, so it never stays attached after
            // this method ends, even when the mirror throws.
            rvtDoc.Application.DocumentChanged += eventHandler;
            #endregion 获取新建的元素的ID
            using(ARDB.Transaction transaction = new ARDB.Transaction(rvtDoc))
            {
                try
                {
                    transaction.Start("Mirror Element");
                    ARDB.ElementTransformUtils.MirrorElement(rvtDoc, eleId, plane);
                    transaction.Commit();
                }
                catch(Exception ex)
                {
                    string sInfo = string.Format("Error: {0}.", ex.ToString());
                    WriteToLog(sInfo);
                    // On failure the exception is logged and the transaction rolled back; lsNewId
                    // then normally stays empty and the method returns InvalidElementId.
                    transaction.RollBack();
                }
                finally
                {
                    rvtDoc.Application.DocumentChanged -= eventHandler;
                }
            }
            //在族文档中：再次调用MirrorElement会添加两个元素ID到eventHandler.AddItem中
            //在项目文档中：不受影响，始终就一个元素
            if(rvtDoc.IsFamilyDocument)
            {
                // A family document must report exactly one new id; with two ids the method
                // returns InvalidElementId. A project document accepts the first of one or more
                // ids.
                if(1 == lsNewId.Count)
                    return lsNewId.ElementAt<ARDB.ElementId>(0);
            }
            else
            {
                if(1 <= lsNewId.Count)
                    return lsNewId.ElementAt<ARDB.ElementId>(0);
            }

            return ARDB.ElementId.InvalidElementId;
        }

        public static ARDB.Plane NewPlane(ARAS.Application rvtApp, ARDB.XYZ xVec, ARDB.XYZ yVec, ARDB.XYZ origin)
        {

            return rvtApp.Create.NewPlane(xVec, yVec, origin);
        }

        public static ARDB.Plane NewPlane(ARAS.Application rvtApp, ARDB.XYZ norm, ARDB.XYZ origin)
        {
            return rvtApp.Create.NewPlane(norm, origin);
        }

        public static void SetRefPoint(ARDB.DWGImportOptions dwgImportOptions, ARDB.XYZ pt)
        {
            dwgImportOptions.SetRefPoint(pt);
        }

        #region Create ReferencePlane
        /// <summary>
        /// 获取ReferencePlane的Reference
        /// </summary>
        /// <param name="refPlane"></param>
        public static ARDB.Reference GetReference(ARDB.ReferencePlane refPlane)
        {
            return refPlane.Reference;
        }
        #endregion

        /// <summary>
        /// 生成轴网
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static ARDB.Grid NewGrid(ARDB.Document rvtDoc, ARDB.Curve curve)
        {
            // Only lines and arcs become grids. Any other curve type returns null without creating
            // anything, and creating a grid needs an open transaction.
            ARDB.Line line = curve as ARDB.Line;
            ARDB.Arc arc = curve as ARDB.Arc;
            if(null != line)
            {
                return rvtDoc.Create.NewGrid(line);
            }
            else if(null != arc)
            {
                return rvtDoc.Create.NewGrid(arc);
            }
            else
            {
                return null;
            }
        }

        public static ARDB.Level NewLevel(ARDB.Document rvtDoc, double height)
        {
            // The height is an elevation in internal units (feet), so mm values must pass through
            // mmToFeet first.
            return rvtDoc.Create.NewLevel(height);
        }

        /// <summary>
        /// 根据给定的参数创建椭圆
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="xRadius">横轴半径</param>
        /// <param name="yRadius">竖轴半径</param>
        /// <param name="xAxis">X方向向量</param>
        /// <param name="yAxis">Y方向向量</param>
        /// <param name="startParameter">弧度范围，起点弧度(x周到y轴的弧度，顺时针)</param>
        /// <param name="endParameter">弧度范围，终点弧度(x周到y轴的弧度，顺时针)</param>
        /// <returns></returns>
        public static ARDB.Curve CreateEllipse(ARDB.XYZ center
                    , double xRadius
                    , double yRadius
                    , ARDB.XYZ xAxis
                    , ARDB.XYZ yAxis
                    , double startParameter
                    , double endParameter)
        {
            return ARDB.Ellipse.Create(center, xRadius, yRadius, xAxis, yAxis, startParameter, endParameter);
        }

        /// <summary>
        /// 根据给定的参数创建Nurbs样条线
        /// </summary>
        /// <param name="controlPoints"></param>
        /// <param name="weights"></param>
        /// <param name="knots"></param>
        /// <param name="degree"></param>
        /// <param name="closed"></param>
        /// <param name="rational"></param>
        /// <returns></returns>
        public static ARDB.Curve CreateNurbs(IList<ARDB.XYZ> controlPoints
            , IList<double> weights
            , IList<double> knots
            , int degree
            , bool closed
            , bool rational)
        {
            return ARDB.NurbSpline.Create(controlPoints, weights, knots, degree, closed, rational);
        }

        /// <summary>
        /// 线条翻转
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static ARDB.Curve CreateReversed(ARDB.Curve curve)
        {
            // Lines get their end points swapped. NurbSplines are rebuilt with control points and
            // weights in reverse order. Any other curve type is returned unchanged.
            ARDB.Line line = curve as ARDB.Line;
            ARDB.Arc arc = curve as ARDB.Arc;
            ARDB.NurbSpline nurbSpline = curve as ARDB.NurbSpline;
            if(null != line)
            {
                return ARDB.Line.CreateBound(line.GetEndPoint(1), line.GetEndPoint(0));
            }
            else if(null != arc)
            {
                // An arc whose parameter range differs from 2π by less than DOUBLE_EPS is a full
                // circle, which has no start or end to swap, so the same arc is returned.
                if(Math.Abs(Math.Abs(arc.GetEndParameter(1) - arc.GetEndParameter(0))
                    - 2 * Math.PI) < DOUBLE_EPS)
                {
                    return arc;
                }
                // The arc is rebuilt with its end parameter passed as the start and its start
                // parameter as the end, keeping the centre, radius and axes.
                return ARDB.Arc.Create(arc.Center
                    , arc.Radius
                    , arc.GetEndParameter(1)
                    , arc.GetEndParameter(0)
                    , arc.XDirection
                    , arc.YDirection);
            }
            else if(null != nurbSpline)
            {
                List<ARDB.XYZ> ctrlPts = new List<ARDB.XYZ>();
                IList<ARDB.XYZ> ctrlPtsThis = nurbSpline.CtrlPoints;
                for(int i = ctrlPtsThis.Count - 1; 0 <= i; --i)
                {
                    ctrlPts.Add(ctrlPtsThis[i]);
                }
                List<double> ws = new List<double>();
                ARDB.DoubleArray weights = nurbSpline.Weights;
                for(int i = weights.Size - 1; 0 <= i; --i)
                {
                    ws.Add(weights[i]);
                }
                List<double> kns = new List<double>();
                // The knots are copied in their original order, while control points and weights
                // above are reversed.
                foreach(double kn in nurbSpline.Knots)
                {
                    kns.Add(kn);
                }
                return CreateNurbs(ctrlPts
                        , ws
                        , kns
                        , nurbSpline.Degree
                        , nurbSpline.isClosed
                        , nurbSpline.isRational);

            }
            return curve;
        }

        /// <summary>
        /// 线圈翻转
        /// </summary>
        /// <param name="curveArray"></param>
        /// <returns></returns>
        public static ARDB.CurveArray CreateReversed(ARAS.Application rvtApp, ARDB.CurveArray curveArray)
        {
            // A new array is built only when at least one curve is a NurbSpline; then every curve
            // is reversed, but the curves keep their order in the array. Without a NurbSpline the
            // same array object comes back, with its lines and arcs unreversed.
            bool retVal = false;
            foreach(var item in curveArray)
            {
                ARDB.NurbSpline nurbSpline = item as ARDB.NurbSpline;
                if(null != nurbSpline)
                {
                    retVal = true;
                    break;
                }
            }
            if(!retVal)
            {
                return curveArray;
            }

            ARDB.CurveArray arrayRet = rvtApp.Create.NewCurveArray();

            foreach(var item in curveArray)
            {
                ARDB.Curve curv = item as ARDB.Curve;
                arrayRet.Append(CreateReversed(curv));
            }

            return arrayRet;
        }

        #region 获取作为Level的Reference
        public static ARDB.Reference GetPlaneReference(ARDB.Level level)
        {
            return level.PlaneReference;
        }
        #endregion 获取作为Level的Reference

        #region 获取标准的四维向量
        /// <summary>
        /// Needs exactly four comma-separated numbers, read with the invariant culture. Any other
        /// count returns null, and a part that is not a number throws.
        /// </summary>
        public static Vector4d String2Vector4d(string sPoint)
        {
            string[] arrStrings = sPoint.Split(',');
            if(arrStrings.Length != 4)
                return null;

            Vector4d retVal = new Vector4d(
                double.Parse(arrStrings[0], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[1], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[2], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[3], CultureInfo.InvariantCulture));

            return retVal;
        }
        #endregion 获取标准的四维向量
        #region 获取标准的二维向量
        /// <summary>
        /// Needs exactly two comma-separated numbers, read with the invariant culture; any other
        /// count returns null.
        /// </summary>
        public static Vector2d String2Vector2d(string sPoint)
        {
            string[] arrStrings = sPoint.Split(',');
            if(arrStrings.Length != 2)
                return null;

            Vector2d retVal = new Vector2d(
                double.Parse(arrStrings[0], CultureInfo.InvariantCulture),
                double.Parse(arrStrings[1], CultureInfo.InvariantCulture));

            return retVal;
        }
        #endregion 获取标准的二维向量

        /// <summary>
        /// 获取Revit软件的版本
        /// </summary>
        /// <param name="rvtApp"></param>
        /// <returns></returns>
        public static int GetRevitVerion(ARAS.Application rvtApp)
        {
            // Only the first '.' is removed before parsing: "2019.2" becomes 20192 and "2020"
            // stays 2020. Text that still cannot be parsed is logged and 0 is returned.
            int iRevitVersion = 0;
            string sRevitVersion = rvtApp.VersionNumber;
            int iIndex = sRevitVersion.IndexOf('.');
            if(iIndex >= 0)
            {
                sRevitVersion = sRevitVersion.Remove(iIndex, 1);
            }
            try
            {
                iRevitVersion = int.Parse(sRevitVersion);
            }
            catch(Exception ex)
            {
                WriteToLog(ex.Message);
            }
            return iRevitVersion;
        }

        /// <summary>
        /// 获取GBMP文档的根节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static XmlNode GetRootNode(XmlDocument xmlDoc)
        {
            // This returns the root element, skipping any XML declaration.
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// (不准确)数据库包含的零件显示判断函数
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="eleId"></param>
        /// <returns></returns>
        public static bool IsVisible(ARDB.Document rvtDoc, ARDB.Element ele)
        {
            //视图DetailLevel
            ARDB.ViewDetailLevel detailLevel = ARDB.ViewDetailLevel.Undefined;
            // Without an active view the detail level stays Undefined, and the method then returns
            // true.
            if(null != rvtDoc.ActiveView)
            {
                detailLevel = rvtDoc.ActiveView.DetailLevel;
            }
            //零件DetailLevel
            int iBuiltInParameter = ele.get_Parameter(ARDB.BuiltInParameter.SPECIALIZED_API_POST_HOST_PARAMETERS).AsInteger();
            bool bOption1 = ((iBuiltInParameter & 8192) != 0);	//Option1代表低的DetailLevel	
            bool bOption2 = ((iBuiltInParameter & 16384) != 0);	//Option2代表中等DetailLevel	
            bool bOption3 = ((iBuiltInParameter & 32768) != 0);	//Option3代表高的DetailLevel

            // Each detail level needs its own bit in the parameter's integer: Coarse needs 8192,
            // Medium 16384 and Fine 32768. Example: a value of 8192 + 32768 is visible in a Fine
            // view but not in a Medium one.
            if(detailLevel == ARDB.ViewDetailLevel.Coarse && bOption1)
            {
                return true;
            }
            if(detailLevel == ARDB.ViewDetailLevel.Medium && bOption2)
            {
                return true;
            }
            if(detailLevel == ARDB.ViewDetailLevel.Fine && bOption3)
            {
                return true;
            }
            if(detailLevel == ARDB.ViewDetailLevel.Undefined)
            {
                return true;
            }
            return false;
        }

        public static bool GetAssociatedParameters(ARDB.Document rvtDoc,
            ARDB.Element ele,
            ARDB.BuiltInParameter biPara,
            ref string associatedParaDefName,
            ref string familyParaDefName)
        {
            // Checks every element parameter against every parameter associated with every family
            // parameter. A match needs the same parameter id, an owner that is this element, and
            // an id equal to the built-in enum value. The names of the first match are returned;
            // on false both ref strings stay untouched.
            foreach(ARDB.Parameter eleParam in ele.Parameters)
            {
                foreach(ARDB.FamilyParameter famParam in rvtDoc.FamilyManager.Parameters)
                {
                    foreach(ARDB.Parameter paramAssociate in famParam.AssociatedParameters)
                    {
                        if(eleParam.Id == paramAssociate.Id
                            && paramAssociate.Element.Id == ele.Id
                            && (int)biPara == paramAssociate.Id.IntegerValue)
                        {
                            associatedParaDefName = paramAssociate.Definition.Name;
                            familyParaDefName = famParam.Definition.Name;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #region 创建轮廓的XMLNODE
        /// <summary>
        /// 创建以Profile为名的XmlNode
        /// 使用CurveArray会导致Building轮廓的起点终点无法识别等问题
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="arrCurve"></param>
        /// <returns></returns>
        public static XmlElement CreateProfileXmlElement(XmlDocument xmlDoc, ARDB.CurveArray arrCurve)
        {
            // Each curve becomes a "Line" or "Arc" child, with points converted to mm and written
            // by Point2String. A line writes start and end. An arc writes center, isbound and
            // normal, then start and end when bound, or radius, xDir and yDir when not bound.
            XmlElement eleMainNode = xmlDoc.CreateElement("Profile");
            System.Collections.IEnumerator enListCurve = arrCurve.GetEnumerator();
            while(enListCurve.MoveNext())
            {
                XmlElement nItem = null;
                ARDB.Curve curve = enListCurve.Current as ARDB.Curve;
                ARDB.Line line = curve as ARDB.Line;
                ARDB.Arc arc = curve as ARDB.Arc;
                if(null != line)//直线
                {
                    ARDB.XYZ ptStart = Utility.FeetTomm(line.GetEndPoint(0));
                    ARDB.XYZ ptEnd = Utility.FeetTomm(line.GetEndPoint(1));
                    nItem = xmlDoc.CreateElement("Line");
                    nItem.SetAttribute("start", Utility.Point2String(ptStart));
                    nItem.SetAttribute("end", Utility.Point2String(ptEnd));
                }
                else if(null != arc)//弧线
                {
                    nItem = xmlDoc.CreateElement("Arc");
                    nItem.SetAttribute("center", Utility.Point2String(Utility.FeetTomm(arc.Center)));
                    nItem.SetAttribute("isbound", arc.IsBound.ToString());
                    nItem.SetAttribute("normal", Utility.Point2String(Utility.FeetTomm(arc.Normal)));
                    if(arc.IsBound)
                    {
                        nItem.SetAttribute("start", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(0))));
                        nItem.SetAttribute("end", Utility.Point2String(Utility.FeetTomm(arc.GetEndPoint(1))));
                    }
                    else
                    {
                        nItem.SetAttribute("radius", Utility.Double2String(Utility.FeetTomm(arc.Radius)));
                        // xDir and yDir are written as they are, without FeetTomm, unlike the
                        // points above.
                        nItem.SetAttribute("xDir", Utility.Point2String(arc.XDirection));
                        nItem.SetAttribute("yDir", Utility.Point2String(arc.YDirection));
                    }
                }
                eleMainNode.AppendChild(nItem);
            }
            return eleMainNode;

        }
        #endregion 创建轮廓的XMLNODE

        #region Family相关
        /// <summary>
        /// CheckFamilyName
        /// </summary>
        /// <param name="parentFamilyName"></param>
        /// <param name="sOldFamilyName"></param>
        /// <returns></returns>
        public static string CheckFamilyName(string parentFamilyName, string sOldFamilyName)
        {
            // A name equal to the parent's, ignoring case, gets "-BM" added; every '/' then
            // becomes '-'. Example: ("Door", "door") gives "Door-BM", and ("A", "B/C") gives
            // "B-C".
            String strNewFamilyName = sOldFamilyName;
            if(string.Compare(parentFamilyName, sOldFamilyName, true) == 0)
            {
                strNewFamilyName = parentFamilyName + "-BM";
            }
            strNewFamilyName = strNewFamilyName.Replace('/', '-');
            return strNewFamilyName;
        }

        /// <summary>
        /// 从xmlDoc的中心节点的title属性中获取文件名字（不是从路径中获取文件名字）
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static string GetFamilyName(XmlDocument xmlDoc)
        {
            // A null document gives an empty string. Otherwise the root-level InterOpToRevit
            // element must exist and have a "title" attribute, or this throws. A title of
            // "x\Door.rfa" gives "Door".
            if(null == xmlDoc)
                return "";

            XmlNode xmlNode = xmlDoc.SelectSingleNode(gsXmlDocNodeName);

            return Path.GetFileNameWithoutExtension(xmlNode.Attributes["title"].Value);
        }
        #endregion Family相关

        #region 查找最上端的物理Level
        /// <summary>
        /// 查找最上端的物理Level
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <returns></returns>
        public static ARDB.ElementId FindColumnLevel(ARDB.Document rvtDoc)
        {
            // Because the first threshold is DOUBLE_EPS, levels at elevation 0 or below are never
            // chosen; InvalidElementId comes back when no level is higher. The comparison is
            // strict, so of two levels at the same top elevation the first found is kept.
            IList<ARDB.Element> ls = FindElement(rvtDoc, typeof(ARDB.Level));
            ARDB.ElementId retId = ARDB.ElementId.InvalidElementId;
            double dTop = DOUBLE_EPS;
            foreach(ARDB.Element item in ls)
            {
                ARDB.Level level = item as ARDB.Level;
                // Keeps the highest level above zero elevation.
                if(null != level && level.Elevation > dTop)
                {
                    dTop = level.Elevation;
                    retId = level.Id;
                }
            }
            return retId;
        }
        #endregion

        #region 翻译文本
        /// <summary>
        /// 翻译字符串，调用前请保证已约定VC导出的动态库与C#插件共用一个文件夹
        /// </summary>
        /// <param name="sSourceText"></param>
        /// <returns></returns>
        public static string VALMEVIO_TR(string sSourceText)
        {
            // The key is this assembly's file name without extension and with every digit removed.
            // An assembly file "Abc2019.dll" gives the key "Abc", and the text is translated under
            // that key.
            string sKey = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            sKey = Regex.Replace(sKey, @"\d", "");
            return TranslatorManager.GetTranslatorManager().Translate(sKey, sSourceText);
        }
        #endregion//翻译文本

        #region 获取当前Dll所在的文件目录
        /// <summary>
        /// 获取当前Dll所在的文件目录
        /// </summary>
        /// <returns></returns>
        public static string GetThisDllPath()
        {
            // Used by SetRvtImportBmkDllPath to find the folders that hold the native libraries
            // beside this assembly.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); //必须是这个属性，只有这个属性会返回路径
        }
        #endregion 获取当前Dll所在的路径

        #region 获取文档设置的分类
        /// <summary>
        /// 获取文档设置的分类
        /// </summary>
        /// <param name="#xmlDoc"></param>
        /// <returns></returns>
        public static string GetBuiltInCategory(XmlDocument xmlDoc)
        {
            // The root InterOpToRevit element and its builtInCategory attribute are required; a
            // missing one throws. The combined-stair category is narrowed: with a
            // profileInstanceName attribute it becomes the stair-step category, and otherwise the
            // beam category, one of the names SetFamilyCategory checks.
            XmlNode xmlRootNode = xmlDoc.SelectSingleNode(gsXmlDocNodeName);
            XmlAttribute xmlAttribute = xmlRootNode.Attributes["builtInCategory"];
            string sCatetoryName = xmlAttribute.Value;
            switch(sCatetoryName)
            {
                case "BICU_COMBINED_STAIR":
                    XmlAttribute xmlAtt = xmlRootNode.Attributes["profileInstanceName"];
                    if(xmlAtt != null)
                    {
                        sCatetoryName = "BICU_STAIR_STEP";
                    }
                    else
                    {
                        sCatetoryName = "BIC_BEAM";
                    }
                    break;
                default:
                    break;
            }
            return sCatetoryName;
        }
        #endregion 获取文档设置的分类

        /// <summary>
        /// 获取族XML文件所在的目录
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static string GetFamilyXmlDir(XmlDocument xmlDoc)
        {
            // The path finds FamilyXmlDir under any InterOpToRevit element and uses the first. No
            // such node gives an empty string, while a node without a "dir" attribute throws.
            XmlNode xmlNode = xmlDoc.SelectSingleNode("//InterOpToRevit/FamilyXmlDir");
            if(null == xmlNode)
                return string.Empty;
            return xmlNode.Attributes["dir"].Value;
        }

        /// <summary>
        /// 记录每个实例的特殊族参数的值：name->(value,type)
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rvtDoc"></param>
        /// <param name="fInstance"></param>
        /// <param name="xeleInstance"></param>
        public static void ConvertInstanceSpecialParameter(XmlDocument xmlDoc, ARDB.Document rvtDoc, ARDB.FamilyInstance fInstance, XmlElement xeleInstance)
        {
            // Families that cannot be edited are skipped. Otherwise the instance's family is
            // opened as a separate family document to see which parameters are instance
            // parameters.
            if(!fInstance.Symbol.Family.IsEditable)
                return;

            ARDB.Document fDoc = rvtDoc.EditFamily(fInstance.Symbol.Family);
            ARDB.FamilyManager fMag = fDoc.FamilyManager;

            foreach(ARDB.FamilyType fType in fMag.Types)//源码里面是CurrentType
            {
                // Skipping every type except the one named like CurrentType means the loop works
                // only on the family's current type.
                if(fType.Name != fMag.CurrentType.Name)
                    continue;
                foreach(ARDB.FamilyParameter fPara in fMag.Parameters)
                {
                    if(fType.HasValue(fPara))
                    {
                        if(fPara.IsInstance)
                        {
                            // A family instance parameter is written only if this instance has a
                            // parameter of the same name. Its value comes from the instance,
                            // converted to mm-based units, and "st" holds the storage type name
                            // such as "Double".
                            ARDB.Parameter para = Utility.GetParameter(fInstance.Parameters, fPara.Definition.Name);
                            if(null == para)
                            {
                                continue;
                            }

                            string sValue = GetParameterValueAsString(rvtDoc, fType, fPara, para);
                            XmlElement xmlSpecialPara = xmlDoc.CreateElement("Param");
                            xmlSpecialPara.SetAttribute("name", fPara.Definition.Name);
                            xmlSpecialPara.SetAttribute("value", sValue);
                            xmlSpecialPara.SetAttribute("st", fPara.StorageType.ToString());
                            xeleInstance.AppendChild(xmlSpecialPara);
                        }
                    }
                }
            }
            // The family document is closed without saving, so reading it leaves the family in the
            // project unchanged.
            fDoc.Close(false);
        }
        #region 返回对应族参数的值
        /// <summary>
        /// 返回对应族参数的值
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="fType"></param>
        /// <param name="familyParameter"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static string GetParameterValueAsString(ARDB.Document rvtDoc, ARDB.FamilyType fType, ARDB.FamilyParameter familyParameter, ARDB.Parameter para)
        {
            // The case is chosen from the family parameter's storage and definition, but the value
            // is read from the instance parameter para. Numbers are written with the current
            // culture.
            string sValue = "";
            switch(familyParameter.StorageType)
            {
                case ARDB.StorageType.Double:
                    {
                        double dValue = para.AsDouble();
                        // Lengths are written in mm, areas in mm² and volumes in mm³. Example: a
                        // length of 10 gives 3048.
                        if(ARDB.ParameterType.Length == familyParameter.Definition.ParameterType)
                        {
                            dValue = Utility.FeetTomm(dValue);
                        }
                        else if(ARDB.ParameterType.Area == familyParameter.Definition.ParameterType)
                        {
                            dValue = Utility.FeetTomm(Utility.FeetTomm(dValue));
                        }
                        else if(ARDB.ParameterType.Volume == familyParameter.Definition.ParameterType)
                        {
                            dValue = Utility.FeetTomm(Utility.FeetTomm(Utility.FeetTomm(dValue)));
                        }
                        // Double types other than length, area and volume, such as angles, are
                        // written in their raw internal units.
                        sValue = dValue.ToString();
                    }
                    break;
                case ARDB.StorageType.ElementId:
                    {
                        ARDB.ElementId eleId = para.AsElementId();
                        // An ElementId that refers to a material is written as the material name;
                        // any other id is written as its text.
                        ARDB.Material material = rvtDoc.GetElement(eleId) as ARDB.Material;
                        if(null != material)
                            sValue = material.Name;
                        else
                            sValue = eleId.ToString();
                    }
                    break;
                case ARDB.StorageType.Integer:
                    sValue = para.AsInteger().ToString();
                    break;
                case ARDB.StorageType.String:
                    sValue = para.AsString();
                    break;
            }
            return sValue;
        }

        /// <summary>
        /// 返回实例参数对应的值(不知道怎么取字符串类型的参数值)
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="sStringValue"></param>
        /// <returns></returns>
        public static string GetParameterValue(ARDB.Parameter parameter, out string sStringValue)
        {
            // Gives two results. sStringValue is Revit's display text from AsValueString, or
            // AsString when that is null. The return value is the raw value converted to mm, mm²
            // or mm³ like GetParameterValueAsString, but an ElementId is written as id text
            // without a material lookup. Parameters without an internal definition return an empty
            // string, though sStringValue is still set.
            sStringValue = "";
            if(null != parameter.AsValueString())
                sStringValue = parameter.AsValueString();
            else
                sStringValue = parameter.AsString();
            string sValue = string.Empty;
            ARDB.InternalDefinition intDefn = parameter.Definition as ARDB.InternalDefinition;
            if(null == intDefn)
                return sValue;

            switch(parameter.StorageType)
            {
                case ARDB.StorageType.Double:
                    {
                        double dValue = parameter.AsDouble();
                        if(ARDB.ParameterType.Length == intDefn.ParameterType)
                            dValue = Utility.FeetTomm(dValue);
                        else if(ARDB.ParameterType.Area == intDefn.ParameterType)
                            dValue = Utility.FeetTomm(Utility.FeetTomm(dValue));
                        else if(ARDB.ParameterType.Volume == intDefn.ParameterType)
                            dValue = Utility.FeetTomm(Utility.FeetTomm(Utility.FeetTomm(dValue)));
                        sValue = dValue.ToString();
                    }
                    break;
                case ARDB.StorageType.ElementId:
                    sValue = parameter.AsElementId().ToString();
                    break;
                case ARDB.StorageType.Integer:
                    sValue = parameter.AsInteger().ToString();
                    break;
                case ARDB.StorageType.String:
                    sValue = parameter.AsString();
                    break;
            }
            return sValue;
        }
        #endregion 返回对应族参数的值

        #region 族实例的特殊参数获取
        /// <summary>
        /// 获取族实例的特殊参数
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="fInstance"></param>
        /// <returns></returns>
        public static Dictionary<string, Tuple<string, string>> GetInstanceSpecialParameter(ARDB.Document rvtDoc, ARDB.FamilyInstance fInstance)
        {

            // Chooses parameters the same way as ConvertInstanceSpecialParameter but returns them
            // as name → (value, storage type name).
            // UpdateFamilyAccordingtoInstanceSpecialParameter can apply such a dictionary to a
            // family document. A family that cannot be edited gives an empty dictionary.
            Dictionary<string, Tuple<string, string>> retVal = new Dictionary<string, Tuple<string, string>>();
            if(!fInstance.Symbol.Family.IsEditable)
                return retVal;

            ARDB.Document fDoc = rvtDoc.EditFamily(fInstance.Symbol.Family);
            ARDB.FamilyManager fMag = fDoc.FamilyManager;

            foreach(ARDB.FamilyType fType in fMag.Types)//源码里面是CurrentType
            {
                if(fType.Name != fMag.CurrentType.Name)
                    continue;
                foreach(ARDB.FamilyParameter fPara in fMag.Parameters)
                {
                    if(fType.HasValue(fPara))
                    {
                        if(fPara.IsInstance)
                        {
                            ARDB.Parameter para = Utility.GetParameter(fInstance.Parameters, fPara.Definition.Name);
                            if(null == para)
                            {
                                continue;
                            }

                            string sValue = GetParameterValueAsString(rvtDoc, fType, fPara, para);
                            Tuple<string, string> valType = Tuple.Create(sValue, fPara.StorageType.ToString());
                            // The indexer overwrites, so if two family parameters share a name,
                            // the one visited last is kept.
                            retVal[fPara.Definition.Name] = valType;
                        }
                    }
                }
            }
            fDoc.Close(false);
            return retVal;
        }
        /// <summary>
        /// 根据特有参数改变族类型的值
        /// </summary>
        /// <param name="familyDoc"></param>
        /// <param name="instanceParams"></param>
        public static void UpdateFamilyAccordingtoInstanceSpecialParameter(ARDB.Document familyDoc, Dictionary<string, Tuple<string, string>> instanceParams)
        {
            // Expects the dictionary built by GetInstanceSpecialParameter and works only on the
            // current type's instance parameters that have a value. Only "Double" entries are
            // written through FamilyManager.Set, which needs an open transaction in the family
            // document.
            if(instanceParams.Count == 0)
                return;
            ARDB.FamilyManager fMag = familyDoc.FamilyManager;

            foreach(ARDB.FamilyType fType in fMag.Types)
            {
                if(fType.Name != fMag.CurrentType.Name)
                    continue;
                foreach(ARDB.FamilyParameter fPara in fMag.Parameters)
                {
                    if(fType.HasValue(fPara))
                    {
                        if(fPara.IsInstance)
                        {
                            foreach(string sParaName in instanceParams.Keys)
                            {
                                if(fPara.Definition.Name == sParaName)
                                {
                                    switch(instanceParams[sParaName].Item2)
                                    {
                                        case "Double":
                                            // Lengths, areas and volumes are converted back from
                                            // mm, mm² and mm³, reversing GetParameterValueAsString.
                                            // Example: a length of "3048" is set as 10.
                                            if(ARDB.ParameterType.Length == fPara.Definition.ParameterType)
                                            {
                                                fMag.Set(fPara, Utility.mmToFeet(Convert.ToDouble(instanceParams[sParaName].Item1)));
                                            }
                                            else if(ARDB.ParameterType.Area == fPara.Definition.ParameterType)
                                            {
                                                fMag.Set(fPara, Utility.mmToFeet(Utility.mmToFeet(Convert.ToDouble(instanceParams[sParaName].Item1))));
                                            }
                                            else if(ARDB.ParameterType.Volume == fPara.Definition.ParameterType)
                                            {
                                                fMag.Set(fPara, Utility.mmToFeet(Utility.mmToFeet(Utility.mmToFeet(Convert.ToDouble(instanceParams[sParaName].Item1)))));
                                            }
                                            else
                                            {
                                                // Other double parameters, such as angles, are set
                                                // with the number as stored, since they were written
                                                // out without conversion.
                                                fMag.Set(fPara, Convert.ToDouble(instanceParams[sParaName].Item1));
                                            }
                                            break;
                                        case "Integer":
                                            //这个好像不支持，设置会抛异常
                                            break;
                                        case "String":
                                            //这个好像不支持，设置会抛异常
                                            break;
                                        case "ElementId":
                                            break;//这个不支持，设置会崩溃
                                        default:
                                            break;
                                    }
                                    // Dictionary keys are unique, so the search stops at the first
                                    // matching name.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion 族实例的特殊参数获取

        /// <summary>
        /// 记录族的基本类型(族名和类型),还有family的实例ID（记录无序实例ID和族文件名称对应的关系）,记录修改过的名称
        /// </summary>
        /// <returns></returns> 
        public static XmlElement WriteBasicInfo(XmlDocument xmlDoc, XmlNode parentNode, ARDB.Family family, ARDB.FamilyType fType, int fileNamePostfix)
        {
            // Appends a FamilyTypeAlias element under parentNode with the family name, the type
            // name and newfname, which is the family name followed by the postfix: "Door" and 3
            // give "Door3". The new element is returned so the caller can add more to it.
            XmlElement xeleInstance;
            /* 该类型在FromGBMP中含有其实例ID,在FromRevit中无，因为这个ID在目标数据中标记为属性的uniqueId（在实际的模型中没有唯一的ID但是能够确定该值）*/
            xeleInstance = xmlDoc.CreateElement("FamilyTypeAlias");
            XmlAttribute xmlAtt;
            xmlAtt = xmlDoc.CreateAttribute("fname");
            xmlAtt.Value = family.Name;
            xeleInstance.Attributes.Append(xmlAtt);

            xmlAtt = xmlDoc.CreateAttribute("type");
            xmlAtt.Value = fType.Name;
            xeleInstance.Attributes.Append(xmlAtt);

            //记录改变后的族名，主要用于二次转换时赋予族实例添加族类型正确的检索值
            xmlAtt = xmlDoc.CreateAttribute("newfname");
            xmlAtt.Value = family.Name + fileNamePostfix.ToString();
            xeleInstance.Attributes.Append(xmlAtt);

            parentNode.AppendChild(xeleInstance);
            return xeleInstance;
        }

        /// <summary>
        /// 写入道具的特殊参数和非图形数据
        /// </summary>
        /// <param name="rvtDoc">为了在实例材料形式标记成材料ID的时候找到材料名称</param>
        /// <param name="xmlDoc"></param>
        /// <param name="ele"></param>
        /// <param name="xeleInstance"></param>
        /// <param name="bHasGGPString"></param>
        public static void WriteGGPStrings(ARDB.Document rvtDoc, XmlDocument xmlDoc, ARDB.Element ele, XmlElement xeleInstance, out bool bHasGGPString)
        {
            bHasGGPString = false;
        }

        /// <summary>
        /// 根据Curve的Bound创建SketchPlane(穿过线段的平面)
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static ARDB.SketchPlane CreateSketchPlanePassLine(ARAS.Application rvtApp, ARDB.Document rvtDoc, ARDB.Line line)
        {
            // The plane's normal is one of the world axes. X is used when the two end points share
            // X within DOUBLE_EPS, then Y when they share Y, otherwise Z; the plane passes through
            // the start point. Example: (0,0,0) to (0,5,3) gives normal X, the plane x=0, which
            // holds the line; (1,2,0) to (4,6,0) gives normal Z.
            ARDB.XYZ ptStart = line.GetEndPoint(0);
            ARDB.XYZ ptEnd = line.GetEndPoint(1);
            ARDB.XYZ norm;

            if(Math.Abs(ptStart.X - ptEnd.X) < DOUBLE_EPS)
            {
                norm = ARDB.XYZ.BasisX;
            }
            else if(Math.Abs(ptStart.Y - ptEnd.Y) < DOUBLE_EPS)
            {
                norm = ARDB.XYZ.BasisY;
            }
            else
            {
                norm = ARDB.XYZ.BasisZ;
            }

            ARDB.Plane plane = NewPlane(rvtApp, norm, ptStart);
            return ARDB.SketchPlane.Create(rvtDoc, plane);
        }

        /// <summary>
        /// 根据Curve的Bound创建SketchPlane(穿过弧线的平面)
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="arc"></param>
        /// <returns></returns>
        public static ARDB.SketchPlane CreateSketchPlanePassArc(ARAS.Application rvtApp, ARDB.Document rvtDoc, ARDB.Arc arc)
        {
            // The plane uses the arc's own normal through its centre, so it holds the whole arc.
            // Creating the sketch plane needs an open transaction.
            ARDB.Plane plane = NewPlane(rvtApp, arc.Normal, arc.Center);
            return ARDB.SketchPlane.Create(rvtDoc, plane);
        }

        public static ARDB.GridType GetGridType(ARDB.Document rvtDoc, ARDB.Grid grid)
        {
            // A null grid returns null, and so does a type id that does not resolve to a GridType.
            if(null == grid)
                return null;
            ARDB.GridType gridType = rvtDoc.GetElement(grid.GetTypeId()) as ARDB.GridType;
            return gridType;
        }

        public static string CheckTypeName(ARDB.FamilyManager familyMgr, string sTypeName)
        {

            // The name is trimmed, and an empty result is returned without being recorded. Invalid
            // characters are replaced first. If the family already has types, "_2", "_3" and so on
            // are added one after another while the name clashes, ignoring case: with "A" and
            // "A_2" taken, "A" becomes "A_2_3". The trimmed name and its result are recorded in
            // CreateFamily.DataHelper.TypeName.
            sTypeName = sTypeName.Trim();
            if(string.IsNullOrEmpty(sTypeName))
                return sTypeName;

            string sNewName;
            //最简替换
            sNewName = ReplaceInvalidCharacter(sTypeName);
            //若非空检查是否重复名称
            if(familyMgr.Types.IsEmpty)
            {
                CreateFamily.DataHelper.GetInstance().TypeName.Add(sTypeName, sNewName);
            }
            else
            {
                int i = 2;
                while(IsTypeExist(familyMgr, sNewName))
                {
                    sNewName = sNewName + "_" + i;
                    i++;
                }
                CreateFamily.DataHelper.GetInstance().TypeName.Add(sTypeName, sNewName);
            }
            return sNewName;
        }

        /// <summary>
        /// 判断一个族的类型是否已经存在
        /// </summary>
        /// <param name="familyMgr"></param>
        /// <param name="sTypeName"></param>
        /// <returns></returns>
        public static bool IsTypeExist(ARDB.FamilyManager familyMgr, string sTypeName)
        {
            // Compares names after ToUpper, so matching ignores case. It checks every type without
            // stopping early and returns whether any matched.
            if(familyMgr.Types.IsEmpty)
                return false;
            bool retVal = false;
            foreach(ARDB.FamilyType type in familyMgr.Types)
            {
                if(type.Name.ToUpper() == sTypeName.ToUpper())
                {
                    retVal = true;
                }
            }
            return retVal;
        }
        /// <summary>
        /// 改名
        ///：/ \ { } [ ] | ; < > ? ~ '
        /// </summary>
        /// <param name="sStr"></param>
        /// <returns></returns>
        public static string ReplaceInvalidCharacter(string sStr)
        {
            // Replaces each of fourteen characters with '-': backslash, colon, both braces, both
            // brackets, pipe, semicolon, both angle brackets, question mark, backtick, tilde and
            // apostrophe. Example: "A:B<1>" becomes "A-B-1-". A '/' is left as it is.
            string strNewLevelName = sStr;
            strNewLevelName = strNewLevelName.Replace("\\", "-");
            strNewLevelName = strNewLevelName.Replace(":", "-");
            strNewLevelName = strNewLevelName.Replace("{", "-");
            strNewLevelName = strNewLevelName.Replace("}", "-");
            strNewLevelName = strNewLevelName.Replace("[", "-");
            strNewLevelName = strNewLevelName.Replace("]", "-");
            strNewLevelName = strNewLevelName.Replace("|", "-");
            strNewLevelName = strNewLevelName.Replace(";", "-");
            strNewLevelName = strNewLevelName.Replace("<", "-");
            strNewLevelName = strNewLevelName.Replace(">", "-");
            strNewLevelName = strNewLevelName.Replace("?", "-");
            strNewLevelName = strNewLevelName.Replace("`", "-");
            strNewLevelName = strNewLevelName.Replace("~", "-");
            strNewLevelName = strNewLevelName.Replace("'", "-");//撇号
            return strNewLevelName;
        }


        public static string GetWallFamilyName(ARDB.Wall wall)
        {
            // A null wall gives an empty string; otherwise the result is the family name reported
            // by the wall's type.
            string wallFamilyName = "";
            if(null == wall)
            {
                return wallFamilyName;
            }
            //获取墙的WallType
            ARDB.WallType rvtWallType = wall.WallType;
            wallFamilyName = rvtWallType.FamilyName;

            return wallFamilyName;
        }


        public static string CheckTypeName(Dictionary<string, string> dicTypeName, IList<ARDB.Element> lsType, string sTypeName)
        {

            // The name is trimmed, and an empty result is returned without being recorded. A name
            // already in dicTypeName returns its earlier result, so the same input always maps to
            // the same output.
            sTypeName = sTypeName.Trim();
            if(string.IsNullOrEmpty(sTypeName))
                return sTypeName;

            //已经存在的修改名字在这里取

            string sNewName = string.Empty;
            if(dicTypeName.TryGetValue(sTypeName, out sNewName))
            {
                return sNewName;
            }
            //最简替换
            sNewName = ReplaceInvalidCharacter(sTypeName);
            //非重复原名则直接添加
            bool isOccurred = false;
            // Only the dictionary's values are checked at this point; lsType is used only in the
            // renaming loop below.
            foreach(KeyValuePair<string, string> item in dicTypeName)
            {
                if(item.Value.ToUpper() == sNewName.ToUpper())
                {
                    isOccurred = true;
                    break;
                }
            }
            if(!isOccurred)
            {
                dicTypeName.Add(sTypeName, sNewName);
            }
            //若发生重名现象则增加后缀
            else
            {
                // Suffixes are added one after another while the name matches, ignoring case, an
                // element in lsType or a value already in the dictionary. Example: with "A-1"
                // already a value, "A;1" cleans to "A-1" and becomes "A-1_2".
                int i = 2;
                while(IsTypeExist(dicTypeName, lsType, sNewName))
                {
                    sNewName = sNewName + "_" + i;
                    i++;
                }
                dicTypeName.Add(sTypeName, sNewName);
            }
            return sNewName;
        }

        public static bool IsTypeExist(Dictionary<string, string> dicTypeName, IList<ARDB.Element> lsType, string sTypeName)
        {
            // Names match ignoring case. Null entries in lsType are skipped, and the dictionary
            // values are checked only when no element matched.
            bool isOccurred = false;
            foreach(ARDB.Element element in lsType)
            {
                if(null == element)
                    continue;
                if(element.Name.ToUpper() == sTypeName.ToUpper())
                {
                    isOccurred = true;
                }
            }
            if(!isOccurred)
            {
                foreach(KeyValuePair<string, string> item in dicTypeName)
                {
                    if(item.Value.ToUpper() == sTypeName.ToUpper())
                    {
                        isOccurred = true;
                        break;
                    }
                }
            }

            return isOccurred;
        }

        /// <summary>
        /// 通过给定的名字获取已经加载的族文件中的类型
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="sFamilyName"></param>
        /// <param name="sType"></param>
        /// <returns></returns>
        public static ARDB.FamilySymbol GetFamilySymbolByName(ARDB.Document rvtDoc
            , string sFamilyName
            , string sType)
        {
            //去文档中找是否已经添加过
            ARDB.Element element = Utility.FindElement(rvtDoc, typeof(ARDB.Family), sFamilyName);
            // The family is found through FindElement, so its name must match exactly and
            // case-sensitively; the first such family is used.
            if(null == element)
                return null;

            ARDB.Family family = element as ARDB.Family;
            if(null == family)
                return null;

            return GetSymbolFromFamilyByTypeName(family, sType);
        }

        public static ARDB.FamilySymbol GetSymbolFromFamilyByTypeName(ARDB.Family family, string sType)
        {
            //通过类型名获取族类型
            ARDB.Document rvtDoc = family.Document;
            ARDB.FamilySymbol rvtFS = null;
            foreach(ARDB.ElementId item in Utility.GetFamilySymbolIds(family))
            {
                rvtFS = rvtDoc.GetElement(item) as ARDB.FamilySymbol;
                if(sType == rvtFS.Name)
                {
                    break;
                }
            }
            // After the loop rvtFS holds the last symbol looked at. This check returns null when
            // no type matched and when the family has no types at all.
            if(null == rvtFS || rvtFS.Name != sType)
                return null;

            return rvtFS;
        }
    }
}
#endregion
