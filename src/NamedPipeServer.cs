using System;  
using System.IO.Pipes;  
using System.IO; 

namespace InterOpVALMEVIO
{
    public class NamedPipeServer
    {
        private string m_sPipName = "";

        public NamedPipeServer(string pipName)
        {
            m_sPipName = pipName;
        }

        public string Read()
        {
            string fmlbody = string.Empty;
            NamedPipeServerStream pipeRead = null;
            try
            {
                // Create the named pipe
                //在服务端，用NamedPipeServerStream声明一个管道
                pipeRead = new NamedPipeServerStream(m_sPipName, PipeDirection.InOut, 10);

                // Wait for connection to the pipe
                //等待客户端用NamePipeClientStream进行连接
                pipeRead.WaitForConnection();

                using (StreamReader sr = new StreamReader(pipeRead))
                {
                    string strTmpLine = null;
                    //在服务端，用StreamReader.ReadLine读取管道里的信息

                    System.Text.StringBuilder stb = new System.Text.StringBuilder();
                    // Blank lines are kept as line breaks, so a body can only end in "\r\n\r\n" if
                    // the sender put blank lines right before "<END>".
                    while (pipeRead.CanRead && (strTmpLine = sr.ReadLine()) != null)
                    {
                        // An "<END>" marker ends reading only when the text so far ends in a blank
                        // line; otherwise reading goes on and a later marker is checked again.
                        if (strTmpLine == "<END>")
                        {
                            fmlbody = stb.ToString();
                            if (fmlbody.EndsWith("\r\n\r\n"))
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
                    // Drops six characters, three CRLF pairs, from the end; for example
                    // "abc\r\n\r\n\r\n" gives "abc". A shorter body makes Substring throw, which
                    // the catch logs, and an empty string is returned.
                    fmlbody = fmlbody.Substring(0, fmlbody.Length - ("\r\n\r\n\r\n").Length);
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
