/*
 * Handler signature taking a sender and an InternetSyncEventArgs.ProgramUpdateFileRecieveEventArgs
 * payload.
 */
using JalvaTor.Framework.events;

namespace JalvaTor.Framework.manager
{
    public delegate void AfterStepExecuteRecieveUpdateFileEventHandler(object sender, InternetSyncEventArgs.ProgramUpdateFileRecieveEventArgs e);
}
