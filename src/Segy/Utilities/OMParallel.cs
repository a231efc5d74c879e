/*
 * Interleaved parallel loops: Run starts ProcessorCount threads, and thread t of n takes the
 * indexes t, t + n, t + 2n, ... of the work, as the task's start and increment tell it.
 * WaitComplete joins them and throws the first error that any of them threw.
 */
namespace Ixritra.Segy.Utilities.OMParallel
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using System.Threading;

    public class MPBase<T>
    {
        private static int processorCount = Environment.ProcessorCount;
        private readonly List<Thread> threads = new List<Thread>();
        private Exception error;

        /// <summary>
        /// Threads that each Run starts; at least one.
        /// </summary>
        public static int ProcessorCount
        {
            get { return processorCount; }
            set { processorCount = Math.Max(1, value); }
        }

        public void WaitComplete()
        {
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
            threads.Clear();
            if (error != null)
            {
                Exception first = error;
                error = null;
                ExceptionDispatchInfo.Capture(first).Throw();
            }
        }

        protected void Start(int count, Action<int> body)
        {
            for (int t = 0; t < count; t++)
            {
                int threadID = t;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        body(threadID);
                    }
                    catch (Exception e)
                    {
                        Interlocked.CompareExchange(ref error, e, null);
                    }
                });
                thread.IsBackground = true;
                threads.Add(thread);
                thread.Start();
            }
        }
    }

    public class For<T> : MPBase<T>
    {
        public delegate void InterleavedTask(int start, int end, int increment, object[] arguments);

        public delegate void InterleavedTaskRequringThreadID(int start, int end, int increment, int threadID, object[] arguments);

        /// <summary>
        /// Thread t gets (start + t, end, ProcessorCount, t, arguments).
        /// </summary>
        public void Run(int start, int end, object[] arguments, InterleavedTaskRequringThreadID task)
        {
            int count = ProcessorCount;
            Start(count, t => task(start + t, end, count, t, arguments));
        }

        /// <summary>
        /// Thread t gets (t, array.Length, ProcessorCount, t, arguments).
        /// </summary>
        public void Run(T[] array, object[] arguments, InterleavedTaskRequringThreadID task)
        {
            int count = ProcessorCount;
            Start(count, t => task(t, array.Length, count, t, arguments));
        }

        /// <summary>
        /// Thread t gets (t, array.Length, ProcessorCount, arguments).
        /// </summary>
        public void Run(T[] array, object[] arguments, InterleavedTask task)
        {
            int count = ProcessorCount;
            Start(count, t => task(t, array.Length, count, arguments));
        }
    }
}
