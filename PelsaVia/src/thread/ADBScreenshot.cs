/*
 * Background task that grabs one screen frame from the connected phone through adb, converts it
 * into the shared texture buffer and hands the result to OnRefresh on the UI dispatcher.
 */
using System;
using System.Windows.Threading;

namespace PelsaVia.thread
{
    class ADBScreenshot : MyThread
    {
        private  Dispatcher disp;
        private byte[] texture_buffer;
        

        public ADBScreenshot(Dispatcher dispatcher, ref byte[] cache_buffer)
        {
            disp = dispatcher;
            texture_buffer = cache_buffer;
        }
        public override void run()
        {
            try
            {
                if (PelsaVia.mySystem.GlobalVariableClass.IsStop)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(PelsaVia.mySystem.PhoneInfos.PhoneNum))
                {
                    // The serial is queried only when none is cached in PhoneInfos; the trim
                    // removes the line break that ends the command output.
                    PelsaVia.mySystem.PhoneInfos.PhoneNum = PelsaVia.mySystem.DosCommandOutput.ADBExec("get-serialno", 0, true).Trim('\n', '\r');
                }
                var phone_num = PelsaVia.mySystem.PhoneInfos.PhoneNum;
                // A serial starting with "un" ends the run without a capture.
                if (phone_num.StartsWith("un")) return;

                var stream = new System.IO.MemoryStream(4*1024*1024);
                
                PelsaVia.mySystem.Screenshot screenshot = new mySystem.ADBPort(phone_num, "5037");
                screenshot.Save(stream);
                // Conversion is skipped when no handler is attached. Invoke blocks this thread
                // until the UI handler finishes at idle priority, so the handler reads the
                // converter before run returns.
                if (OnRefresh != null)
                {
                    var converter = new PelsaVia.mySystem.ADBFramebuffer(stream, ref texture_buffer);
                    converter.DoTranslate();
                    disp.Invoke(DispatcherPriority.SystemIdle, OnRefresh, converter);
                }
            }
            catch (Exception e)
            {
            	
                 System.Diagnostics.Debug.WriteLine("异常----------ADBScreenshot："+ e.ToString());
            }
        }
        public event PelsaVia.mySystem.RefreshHandler OnRefresh;
    }
}
