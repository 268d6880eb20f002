using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Ngd4Xna.Tests
{
    /// <summary>
    /// MonoGame binds its window and GL context to the thread that made them: every test that
    /// touches graphics runs its body on this one thread.
    /// </summary>
    public static class UIThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static UIThread()
        {
            Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }
    }
}
