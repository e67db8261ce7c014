/*
 * Handler signature taking a sender and an InternetSyncEventArgs.ReferenceFileRecieveEventArgs
 * payload.
 */
using JalvaTor.Framework.events;

namespace JalvaTor.Framework.manager
{
    public delegate void AfterStepExecuteRecieveFileEventHandler(object sender, InternetSyncEventArgs.ReferenceFileRecieveEventArgs e);
}
