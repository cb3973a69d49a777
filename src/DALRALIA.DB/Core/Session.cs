/*
 * Holds one value of type T under a Guid and raises OnTimeout once no Refresh has happened for
 * longer than Timeout. Start records the time and starts a one-second System.Timers.Timer whose
 * ticks, on a pool thread, compare the elapsed time with Timeout; Refresh resets the recorded time
 * under the same lock. The timer keeps ticking after a timeout, so OnTimeout repeats about every
 * second until Dispose stops it.
 */
using System;
using System.Timers;

namespace DALRALIA.DB
{
    /// <summary>
    /// session类，
    /// 提供存储任意对象，并自动失效
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Session<T>
    {
        private Guid _id;
        public Guid ID { get { return _id; } set { _id = value; } }

        public TimeSpan Timeout { get; set; }
        /// <summary>
        /// Only the private startTime drives the timeout; StartTime and LastAccessTime are stored
        /// for callers and are not read here.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime LastAccessTime { get; set; }

        public T Content { get; set; }
        [NonSerialized]
        private DateTime startTime;
        public event EventHandler OnTimeout;
        private int TimerInterval = 1000;
        private Timer timer;
        private bool _disposed = false;
        public bool Disposed
        {
            get
            {
                return _disposed;
            }
        }

        /// <summary>
        /// 初始化对象
        /// </summary>
        public Session()
        {

        }
        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="id">分配的ID</param>
        public Session(Guid id)
        {
            ID = id;
        }
        /// <summary>
        /// 开始Session计时
        /// </summary>
        public void Start()
        {
            this.startTime = DateTime.Now;

            this.timer = new Timer(TimerInterval);
            this.timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            this.timer.Start();
        }

        /// <summary>
        /// 刷新session
        /// </summary>
        public void Refresh()
        {
            lock (this)
            {
                this.startTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Session定时器函数
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool timedOut;
            lock (this)
            {
                // Strictly greater: with Timeout 30 s and a refresh at t=0, a tick at t=30 does
                // not fire, and the next one near t=31 does.
                timedOut = (DateTime.Now - this.startTime) > Timeout;
            }
            //在锁外触发, 以免与SessionCollection的锁顺序相反而死锁
            if (timedOut && OnTimeout != null)
                OnTimeout(this, new EventArgs());
        }
        /// <summary>
        /// 销毁资源
        /// </summary>
        public void Dispose()
        {
            lock (this.timer)
            {
                this.timer.Stop();
                try
                {
                    this.timer.Dispose();
                }
                catch 
                {
                }
            }
            this._disposed = true;
        }
    }
}
