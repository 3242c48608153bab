/*
 * Runs queued Task objects one at a time on a single background worker thread. Any thread can push
 * tasks into a list guarded by an event used as a lock, and ThreadProc pops them in order and runs
 * each. stop() places null at the front of the queue as a stop signal and then joins the worker.
 * Tasks still queued at that point run only if cancelable() returns false. start() must come
 * before stop(), because Join on an unstarted thread throws.
 */
using System.Threading;
using System;
using System.Collections.Generic;

namespace bookutility
{
    public class ThreadTask
    {
        private Thread m_thread;

        private sealed class ThreadTaskQueue<T>
        {
            private List<T> m_list = new List<T>();
            /// <summary>
            /// Starts signalled, so it acts as a lock: WaitOne takes it and Set releases it for one
            /// waiter.
            /// </summary>
            AutoResetEvent m_mutex = new AutoResetEvent(true);
            /// <summary>
            /// Tells a blocked pop that an item may have arrived.
            /// </summary>
            ManualResetEvent m_waiter = new ManualResetEvent(false);

            public void push(T t)
            {
                m_mutex.WaitOne();
                m_list.Add(t);
                m_mutex.Set();
                m_waiter.Set();
            }

            public void pushTop(T t)
            {
                m_mutex.WaitOne();
                m_list.Insert(0, t);
                m_mutex.Set();
                m_waiter.Set();
            }

            public List<T> popAll()
            {
                List<T> l = new List<T>();

                m_mutex.WaitOne();
                l.AddRange(m_list);
                m_list.Clear();
                m_mutex.Set();
                return l;
            }

            public T pop()
            {
                while (true)
                {
                    // Reset comes before the count check, so a push that lands after the check
                    // leaves the event set and the wait returns rather than missing it.
                    m_waiter.Reset();
                    m_mutex.WaitOne();
                    if (0 == m_list.Count)
                    {
                        m_mutex.Set();
                        m_waiter.WaitOne();
                        continue;
                    }
                    T t = m_list[0];
                    m_list.RemoveAt(0);
                    m_mutex.Set();
                    return t;
                }
            }
        }

        private ThreadTaskQueue<Task> m_queue = new ThreadTaskQueue<Task>();

        public ThreadTask() 
        {
            m_thread = new Thread(ThreadProc);
            m_thread.IsBackground = true;
        }

        public void start()
        {
            m_thread.Start();
        }

        public void stop() 
        {
            // Putting null at the front makes the worker stop after its current task, ahead of any
            // pending ones.
            m_queue.pushTop(null);
            m_thread.Join();
        }

        public void pushTask(Task t)
        {
            m_queue.push(t);
        }

        protected virtual void ThreadStartRun()
        {
        }

        public void ThreadProc(object param)
        {
            ThreadStartRun();
            while (true)
            {
                Task t = m_queue.pop();
                if (null == t)
                {
                    break;
                }

                t.runTask();
            }

            // Drains whatever was queued behind the stop signal.
            List<Task> l = m_queue.popAll();
            foreach (Task t in l)
            {
                if (!t.cancelable())
                {
                    t.runTask();
                }
            }
        }
    }

}
