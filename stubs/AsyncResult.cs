// Stands in for the finished IAsyncResult objects that XNA's Guide and storage Begin* calls hand
// back (XNA's own async result types). Shared by stubs/Storage.cs and stubs/GamerServices.cs.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An asynchronous call that has already completed when it is returned: its wait handle is
    /// signalled at once and it carries the call's result for the matching End* call.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        public CompletedAsyncResult(object result, object asyncState)
        {
            Result = result;
            AsyncState = asyncState;
        }

        /// <summary>
        /// What the End* call returns.
        /// </summary>
        public object Result { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the result of a call begun by one of the stubs, or throws if the object came from
        /// anywhere else.
        /// </summary>
        public static object End(IAsyncResult result)
        {
            CompletedAsyncResult done = result as CompletedAsyncResult;
            if (done == null)
                throw new ArgumentException("The IAsyncResult was not returned by a matching Begin call.", "result");
            return done.Result;
        }
    }
}
