/*
 * Handler signature taking a sender and an InternetSyncEventArgs.ConnectionEventArgs payload.
 */
using JalvaTor.Framework.events;

namespace JalvaTor.Framework.manager
{
    public delegate void BeforeStepExecuteEventHandler(object sender, InternetSyncEventArgs.ConnectionEventArgs e);
}
