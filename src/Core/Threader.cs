/*
 * Runs callbacks off the main thread, either queued onto one shared background worker or each on
 * its own background thread. The worker is created when the first callback is queued, and it polls
 * a locked list, draining it in batches. Clear aborts the worker and every tracked thread, so a
 * later call starts fresh.
 */
using System.Collections.Generic;
using System.Threading;

namespace Core
{
    /// <summary>
    /// 连接线程
    /// </summary>
    public class Threader
    {
        private static int _theaderNum;
        private static Threader _threader;
        private Thread _thread;
        /// <summary>
        /// Milliseconds the worker sleeps after running a batch; the next field is the sleep while
        /// the queue is empty.
        /// </summary>
        public static int theadSleepFunc = 10;
        public static int theadSleepStep = 200;
        private List<ThreadStart> _funcs = new List<ThreadStart>();

        /// <summary>
        /// 启动线程
        /// </summary>
        public Threader()
        {
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private static List<Thread> _allthread = new List<Thread>();
        /// <summary>
        /// Only records the thread so that Clear will abort it; the thread is not started here.
        /// </summary>
        public static void RunFunc(Thread th)
        {
            if (_allthread == null)
            {
                _allthread = new List<Thread>();
            }
            _allthread.Add(th);
        }

        public static ThreadStart RunFunc(ThreadStart cb)
        {
            if (_threader == null)
            {
                // The shared worker's constructor starts its thread at once.
                _threader = new Threader();
            }
            _threader.Add(cb);
            return cb;
        }

        public static void Clear()
        {
            if (_threader != null)
            {
                _threader.Destroy();
                _threader = null;
            }
            // Threads recorded by RunFunc(Thread) and threads made with aloneThread are aborted
            // and forgotten.
            for (int i = 0; i < _allthread.Count; i++)
            {
                _allthread[i].Abort();
            }
            _allthread.Clear();
            for (int i = _threads.Count - 1; i >= 0; i--)
			{
                _threads[i].Abort();
			}
			_threads.Clear();
        }

        static List<Thread> _threads = new List<Thread>();
        /// <summary>
        /// With aloneThread true, the callback gets a dedicated background thread that Clear
        /// tracks. Otherwise it joins the shared queue.
        /// </summary>
        public static void RunFunc(ThreadStart run, bool aloneThread)
		{
            if (aloneThread)
            {
                Thread thread = new Thread(run);
                thread.IsBackground = true;
                thread.Start();
                _threads.Add(thread);
            }
            else
            {
                RunFunc(run);
            }
		}

        public void Add(ThreadStart func)
        {
            lock (_funcs)
            {
                _funcs.Add(func);
            }
        }

        public void Run()
        {
            while (true)
            {
                // The unlocked count is only a quick check. Taking the snapshot under the lock
                // lets Add keep queuing while this batch runs.
                if (_funcs.Count > 0)
                {
                    List<ThreadStart> funcs;
                    lock (_funcs)
                    {
                        funcs = new List<ThreadStart>(_funcs);
                        _funcs.Clear();
                    }
                    for (int i = 0, max = funcs.Count; i < max; i++)
                    {
                        // Callbacks run one after another on this thread, in the order they were
                        // queued.
                        funcs[i]();
                    }
                    Thread.Sleep(theadSleepFunc);
                }
                else
                {
                    Thread.Sleep(theadSleepStep);
                }
            }
        }



        public void Destroy()
        {
            lock (_funcs)
            {
                _funcs.Clear();
            }
            _thread.Abort();
        }
    }
}
