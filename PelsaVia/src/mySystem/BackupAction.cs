/*
 * Runs one external command as a progress step, turning a thrown exception into the step's error
 * text and marking it completed once the call returns or fails.
 */
using PelsaVia.bind;
using System;
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    class BackupAction : ProgressItem
    {
        public string Command = "";
        public string Param = "";

        public override void Execute()
        {
            // With either field empty the step returns at once and Completed stays unset.
            if (string.IsNullOrEmpty(Command) || string.IsNullOrEmpty(Param)) return;
            try
            {
                DosCommandOutput.ExecuteWaitEvent(Command, Param, 1000, OnExit, true);
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                Completed = true;
            }
        }
        bool OnExit(Process Sender)
        {
            return !Completed;
        }
    }
}
