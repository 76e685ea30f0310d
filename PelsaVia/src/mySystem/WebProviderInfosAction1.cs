/*
 * Refreshes phone data from the web: Init allows it only when PhoneInfos.IsCheckVid is set, and
 * Execute refreshes the APK group and hide list only if netupdate returns true, turning exceptions
 * into Error.
 */
using System;

namespace PelsaVia.mySystem
{
    public class WebProviderInfosAction1 : ProgressItem
    {
        public override bool Init()
        {

            if (PhoneInfos.IsCheckVid)
                return true;
            else
                return false;



        }
        public override void Execute()
        {
            try
            {
                if (PhoneInfos.netupdate())
                {
                    PhoneInfos.netupdateapkgroup();
                    PhoneInfos.netupdateapkhidelist();
                }
            }
            catch (Exception ex)
            {
                this.Error = true;
                this.ErrorMessage = ex.Message;

                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
            }

        }


    }
}
