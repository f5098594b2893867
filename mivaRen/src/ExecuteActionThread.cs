using System;

namespace mivaRen
{
    /// <summary>
    /// Runs the program launches queued by ExecuteAction.
    /// </summary>
    public class ExecuteActionThread : ActionQueueThread
    {
        public ExecuteActionThread(ExecuteAction iExecuteAction)
            : base("ExecuteActionThread", iExecuteAction.DoAction)
        {
        }
    }
}
