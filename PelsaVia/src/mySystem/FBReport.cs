/*
 * Sends a usage report as an HTTP GET to the address in PhoneInfos.v2count, with the device VID
 * and PID, the GUID and COUNT from PelsaVia.ini, the opcode, extra info and a channel string. The
 * channel is read from the asid file in the working directory and cached in a static field. The
 * ini file is created on first use, and creating it sends an InstallSystem report too. Exceptions
 * are caught and only written to debug output, and nothing is sent while v2count is empty.
 */
using System;
using System.IO;
using System.Net;

namespace PelsaVia.mySystem
{
    class FBReport
    {
        private static String channel = "";
        private static String channelPath = Directory.GetCurrentDirectory() + "\\asid";
        public static void Send(String opcode, String opinfo)
        {
            try
            {

                // An empty or missing asid file leaves channel empty, so the read is tried again
                // on the next call.
                if (String.IsNullOrEmpty(channel))
                {
                    if (File.Exists(channelPath))
                    {
                        using (StreamReader sr = new StreamReader(channelPath))
                        {
                            channel = sr.ReadToEnd();
                        }
                    }

                }

                String configPath = MyPath.getCurrentPath() + "\\PelsaVia.ini";
                Guid myGuid = Guid.NewGuid();
                HttpWebRequest myReq = null;
                if (!File.Exists(configPath))
                {

                    INIClass ini = new INIClass(configPath);

                    ini.IniWriteValue("SYSTEM", "COUNT", "1");
                    ini.IniWriteValue("SYSTEM", "GUID", myGuid.ToString());
                    // The ini file now exists, so this nested call skips the branch and reports
                    // InstallSystem before the caller's own opcode.
                    Send("InstallSystem", "");

                }
                INIClass myini = new INIClass(configPath);
           

                if (!String.IsNullOrEmpty(PhoneInfos.v2count))
                {

                    String URL = PhoneInfos.v2count + "?vid=" + PhoneInfos.VID + "&pid=" + PhoneInfos.PID + "&guid=" + myini.IniReadValue("SYSTEM", "GUID") + "&count=" + myini.IniReadValue("SYSTEM", "COUNT") + "&opcode=" + opcode + "&addinfo=" + opinfo + "&channel=" + channel;

                    myReq = (HttpWebRequest)WebRequest.Create(URL);
                    myReq.Timeout = 1000;
                    myReq.ReadWriteTimeout = 10;
                    WebResponse myResp = myReq.GetResponse();
                    myResp.Close();

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("异常------------------FBReport.Send" + ex.Message);
            }

        }
    }
}
