/*
 * Uploads a file to the phone over FTP on a worker thread and reports its progress and its end
 * through two events. Upload first forwards local TCP ports 2121 and 2122 to the phone through
 * ADB. It then streams the file in 2048-byte chunks to an FTP server reached at the loopback
 * address, raising SendRomUpdataEvent with the percentage after each chunk. SendRomCompleteEvent
 * is raised after the transfer ends, and the Error field then tells success from failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

using PelsaVia.mySystem;

namespace PelsaVia.thread 
{
    class SendRomThread : MyThread
    {
        private SendRomCompleteHandler completeHandler;
        /// <summary>
        /// Subscribing combines the delegates and swaps the result in with CompareExchange,
        /// retrying when another thread changed the field in between, so concurrent adds are not
        /// lost and no lock is needed.
        /// </summary>
        public event SendRomCompleteHandler SendRomCompleteEvent
        {
            add
            {
                SendRomCompleteHandler current = this.completeHandler;
                SendRomCompleteHandler previous;
                do
                {
                    previous = current;
                    SendRomCompleteHandler result = (SendRomCompleteHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<SendRomCompleteHandler>(ref this.completeHandler, result, previous);
                }
                while (current != previous);
            }
            // Same retry loop as add, using Delegate.Remove; removing a delegate that is not
            // subscribed leaves the field unchanged.
            remove
            {
                SendRomCompleteHandler current = this.completeHandler;
                SendRomCompleteHandler previous;
                do
                {
                    previous = current;
                    SendRomCompleteHandler result = (SendRomCompleteHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<SendRomCompleteHandler>(ref this.completeHandler, result, previous);
                }
                while (current != previous);
            }
        }

        private SendRomUpdataHandler updataHandler;
        /// <summary>
        /// Same lock-free add and remove pattern as SendRomCompleteEvent, used here for the
        /// progress handler.
        /// </summary>
        public event SendRomUpdataHandler SendRomUpdataEvent
        {
            add
            {
                SendRomUpdataHandler current = this.updataHandler;
                SendRomUpdataHandler previous;
                do
                {
                    previous = current;
                    SendRomUpdataHandler result = (SendRomUpdataHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<SendRomUpdataHandler>(ref this.updataHandler, result, previous);
                }
                while (current != previous);
            }
            remove
            {
                SendRomUpdataHandler current = this.updataHandler;
                SendRomUpdataHandler previous;
                do
                {
                    previous = current;
                    SendRomUpdataHandler result = (SendRomUpdataHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<SendRomUpdataHandler>(ref this.updataHandler, result, previous);
                }
                while (current != previous);
            }
        }


        private string fileName;
        /// <summary>
        /// Set when the upload failed or was stopped before the whole file was sent; read it when
        /// SendRomCompleteEvent fires.
        /// </summary>
        public bool Error = false;
        /// <summary>
        /// Only stores the path; nothing is read or sent until run.
        /// </summary>
        public SendRomThread(string fName)
        {
            fileName = fName;
        }
        /// <summary>
        /// Runs the whole upload synchronously on whichever thread calls run, and the event
        /// handlers are raised on that thread.
        /// </summary>
        public override void run()
        {
            Upload(fileName);
        }
        private void Upload(string filename)
        {
            string sFtp = "127.0.0.1:2121/mnt/sdcard/";
            string sUsername = "abc";
            string sPsw = "123";

            int iLeng = 0;


            FileInfo fileInfo = new FileInfo(filename);
            string uri = "ftp://" + sFtp + "/" + fileInfo.Name;

            FtpWebRequest reqFTP;
            
            //先转发端口
            string ADBResault = DosCommandOutput.ADBExec("forward tcp:2121 tcp:2121");
            // The forwards must exist before the FTP request connects to the loopback address on
            // port 2121; their output is not checked.
            ADBResault = DosCommandOutput.ADBExec("forward tcp:2122 tcp:2122");

            // Get the object used to communicate with the server.
            //初始化ftp对象
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + sFtp + "/" + fileInfo.Name));

            // If required by the server, set the credentials.
            reqFTP.UsePassive = true;
            reqFTP.Credentials = new NetworkCredential(sUsername, sPsw);
            reqFTP.KeepAlive = false;
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
            reqFTP.UseBinary = true;

            reqFTP.ContentLength = fileInfo.Length;



            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            // OpenRead sits outside the try, so a file that cannot be opened throws out of Upload
            // without setting Error and without raising the complete handler.
            FileStream fs = fileInfo.OpenRead();
            Stream strm = null;
            try
            {
                strm = reqFTP.GetRequestStream();

                contentLen = fs.Read(buff, 0, buffLength);
                Debug.WriteLine(contentLen.ToString());
                // Read returns 0 only at end of file, so the loop sends every chunk unless it is
                // stopped or an exception occurs.
                while (contentLen != 0)
                {
                    // A stop request ends the loop early; the complete handler below still runs,
                    // with Error set.
                    if (GlobalVariableClass.IsStop) break;
                    strm.Write(buff, 0, contentLen);
                    iLeng += contentLen;
                    
                    if (updataHandler != null) 
                    {
                        // The multiplication is done in long so large files do not overflow:
                        // 1,048,576 bytes sent of 4,194,304 reports 25.
                        updataHandler((int)(iLeng * 100L / fileInfo.Length));
 
                       Debug.WriteLine( "@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@" + (int)(iLeng * 100 / fileInfo.Length) + "(----------------)"
                           + iLeng + "(---------------)"
                           + fileInfo.Length + "(-----------)" + iLeng * 100 / fileInfo.Length);
                        
                    }

                    contentLen = fs.Read(buff, 0, buffLength);
                    Debug.WriteLine(iLeng.ToString());
                }
                

                // The upload is whole only once the stream is closed and the server has answered.
                strm.Close();
                reqFTP.GetResponse().Close();
                // Error stays set when a stop ended the loop early, because fewer bytes than the
                // file length were sent.
                Error = iLeng < fileInfo.Length;
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetRequestStream or GetResponse, counts as an
                // error.
                Error = true;
                Debug.WriteLine(ex.ToString());
            }
            finally
            {
                // On the success path the stream was already closed above, and the Stream contract
                // allows Close to be called again.
                if (strm != null) strm.Close();
                fs.Close();
            }
            // Completion fires once the transfer has ended, whether or not it failed.
            if (completeHandler != null) completeHandler();
        }
    }
}
