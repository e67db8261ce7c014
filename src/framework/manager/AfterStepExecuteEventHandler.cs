/*
 * Handler signature taking a sender and an InternetSyncEventArgs.ContentEventArgs payload.
 */
using JalvaTor.Framework.events;

namespace JalvaTor.Framework.manager
{
    public delegate void AfterStepExecuteEventHandler(object sender, InternetSyncEventArgs.ContentEventArgs e);
}
