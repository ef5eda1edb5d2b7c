using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;

namespace InterOpVALMEVIOHelper
{
    /// <summary>
    /// Converts an exchange file in a process of its own, so a crash of the native converter can't
    /// take Revit down, and sends the result to the add-in through the pipe "InterOpVALMEVIOPipe".
    /// Arguments: the file; or the file, the output folder and the comma-separated ids to convert
    /// by geometry.
    /// </summary>
    class Program
    {
        [DllImport("BmInterOpRevitProject.dll", EntryPoint = "ConvertToRevit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConvertToRevit(string sPath, bool bInitVALMEVIO);

        [DllImport("BmInterOpRevitProject.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern IntPtr ConvertToRevitByGeometry(string sPath, string sOutputPath, string sIds, bool bInitVALMEVIO);

        static void Main(string[] args)
        {
            string sResult = string.Empty;
            try
            {
                if (args.Length >= 3)
                    sResult = Marshal.PtrToStringUni(ConvertToRevitByGeometry(args[0], args[1], args[2], true));
                else
                    sResult = Marshal.PtrToStringUni(ConvertToRevit(args[0], true));
            }
            catch (Exception ex)
            {
                // The same answer as the add-in's in-process path; the pipe is written in any case,
                // since the add-in waits for it.
                if (ex.ToString().Contains("BmInterOpRevitProject.dll"))
                    sResult = "DllNotFoundException";
            }

            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "InterOpVALMEVIOPipe", PipeDirection.InOut))
            {
                pipe.Connect();
                StreamWriter sw = new StreamWriter(pipe);
                // NamedPipeServer.Read stops at "<END>" after a blank line and drops the two line
                // breaks before it.
                sw.Write(sResult + Environment.NewLine + Environment.NewLine + "<END>" + Environment.NewLine);
                sw.Flush();
                // Only Windows shares named semaphores between processes: there the add-in releases it
                // once it has read the pipe.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    new Semaphore(0, 1, "InterOpVALMEVIOReadCompletion").WaitOne();
            }
        }
    }
}
