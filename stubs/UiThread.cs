// A plain stand-in for the frame's UI thread, to which a plug-in's window control marshals its
// calls of the kernel: one dedicated thread that runs queued delegates in order.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Frame
{
    public class UiThread : ISynchronizeInvoke
    {
        BlockingCollection<Task<object>> mQueue = new BlockingCollection<Task<object>>();
        Thread mThread;

        public UiThread()
        {
            mThread = new Thread( Run ) { IsBackground = true };
            mThread.Start();
        }

        void Run()
        {
            foreach ( Task<object> call in mQueue.GetConsumingEnumerable() ) {
                call.RunSynchronously();
            }
        }

        public bool InvokeRequired {
            get { return Thread.CurrentThread != mThread; }
        }

        public IAsyncResult BeginInvoke( Delegate method, object[] args )
        {
            Task<object> call = new Task<object>(
                () => method.Method.Invoke( method.Target, BindingFlags.DoNotWrapExceptions, null, args, null ) );
            mQueue.Add( call );
            return call;
        }

        /// <summary>
        /// Blocks until the call has run, and returns its result or throws its exception.
        /// </summary>
        public object EndInvoke( IAsyncResult result )
        {
            return ((Task<object>)result).GetAwaiter().GetResult();
        }

        public object Invoke( Delegate method, object[] args )
        {
            return EndInvoke( BeginInvoke( method, args ) );
        }
    }
}
