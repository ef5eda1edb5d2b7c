using System;  
using System.IO.Pipes;  
using System.IO; 
using System.Diagnostics;

namespace InterOpVALMEVIO
{
    public class NamedPipeServer
    {
        private string m_sPipName = "";

        public NamedPipeServer(string pipName)
        {
            m_sPipName = pipName;
        }

        /// <summary>
        /// Stops waiting for a connection once the helper process has exited without connecting.
        /// </summary>
        public string Read(Process helper = null)
        {
            string fmlbody = string.Empty;
            NamedPipeServerStream pipeRead = null;
            try
            {
                // Create the named pipe
                //在服务端，用NamedPipeServerStream声明一个管道
                pipeRead = new NamedPipeServerStream(m_sPipName, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                // Wait for connection to the pipe
                //等待客户端用NamePipeClientStream进行连接
                // The pipe is asynchronous so that closing it ends a wait that is given up here.
                IAsyncResult connecting = pipeRead.BeginWaitForConnection(null, null);
                while (!connecting.AsyncWaitHandle.WaitOne(1000))
                {
                    if (null != helper && helper.HasExited && !connecting.AsyncWaitHandle.WaitOne(1000))
                        return fmlbody;
                }
                pipeRead.EndWaitForConnection(connecting);

                using (StreamReader sr = new StreamReader(pipeRead))
                {
                    string strTmpLine = null;
                    //在服务端，用StreamReader.ReadLine读取管道里的信息

                    System.Text.StringBuilder stb = new System.Text.StringBuilder();
                    // Blank lines are kept as line breaks (Environment.NewLine, "\r\n" on Windows), so
                    // a body can only end in two of them if the sender put a blank line right before
                    // "<END>".
                    while (pipeRead.CanRead && (strTmpLine = sr.ReadLine()) != null)
                    {
                        // An "<END>" marker ends reading only when the text so far ends in a blank
                        // line; otherwise reading goes on and a later marker is checked again.
                        if (strTmpLine == "<END>")
                        {
                            fmlbody = stb.ToString();
                            if (fmlbody.EndsWith(Environment.NewLine + Environment.NewLine))
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (strTmpLine == "")
                                stb.AppendLine();
                            else
                                stb.AppendLine(strTmpLine);
                        }
                    }
                    // Drops the two line breaks checked above, those of the last line and of the blank
                    // line; for example "abc\r\n\r\n" gives "abc". A shorter body makes Substring
                    // throw, which the catch logs, and an empty string is returned.
                    fmlbody = fmlbody.Substring(0, fmlbody.Length - (Environment.NewLine + Environment.NewLine).Length);
                }
            }
            catch (System.Exception ex)
            {
                Utility.WriteToLog("Error: " + ex.Message);
            }
            finally
            {
                if (pipeRead != null)
                {
                    pipeRead.Close();
                }
            }
            return fmlbody;
        }
    }
}
