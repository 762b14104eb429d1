// Stand-in for the ZoomEngine animation library (ZoomEngine.Animation): timing shared by every animation.
using System;

namespace ZoomEngine.Animation
{
    /// <summary>
    /// An animation timed on a <see cref="ClockManager"/>: after <see cref="BeginOffset"/> seconds it
    /// runs its progress from 0 to 1 over <see cref="Duration"/> seconds (and back to 0 when
    /// <see cref="AutoReverse"/> is set), <see cref="RepeatCount"/> times, then raises
    /// <see cref="Complete"/>.
    /// </summary>
    public abstract class Animation
    {
        #region Fields
        private readonly ClockManager m_clock;
        private double m_start_time;
        private bool m_running;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a stopped animation on the given clock: one run, one second, no delay, linear progress.
        /// </summary>
        protected Animation(ClockManager a_clock)
        {
            m_clock = a_clock;
            Duration = 1.0;
            RepeatCount = 1;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Seconds of one run from 0 to 1 (a reversed run takes as long again).
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Seconds between <see cref="Start"/> and the first step; nothing is applied meanwhile.
        /// </summary>
        public double BeginOffset { get; set; }

        /// <summary>
        /// When set, each run goes back from 1 to 0 after reaching 1.
        /// </summary>
        public bool AutoReverse { get; set; }

        /// <summary>
        /// Number of runs (a run includes its way back when <see cref="AutoReverse"/> is set); values below 1 play once.
        /// </summary>
        public int RepeatCount { get; set; }

        /// <summary>
        /// Maps the linear progress (0 to 1) to the progress used for the value; null is linear.
        /// See <see cref="ProgressTransforms"/>.
        /// </summary>
        public Func<float, float> ProgressTransform { get; set; }

        /// <summary>
        /// True from <see cref="Start"/> until the animation ends or is stopped.
        /// </summary>
        internal bool IsRunning
        {
            get { return m_running; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised once when the last run ends (not on <see cref="Stop"/>), after the final value is applied.
        /// </summary>
        public event EventHandler Complete;
        #endregion

        #region Methods
        /// <summary>
        /// Starts (or restarts) the animation from the clock's current time.
        /// </summary>
        public void Start()
        {
            m_start_time = m_clock.Time;
            m_running = true;
            m_clock.Add(this);
        }

        /// <summary>
        /// Stops the animation where it is, without applying a value or raising <see cref="Complete"/>.
        /// </summary>
        public void Stop()
        {
            m_running = false;
            m_clock.Remove(this);
        }

        /// <summary>
        /// Applies the value for the clock time given; ends the animation after its last run.
        /// </summary>
        internal void Step(double a_time)
        {
            double elapsed = a_time - m_start_time - BeginOffset;
            if (elapsed < 0.0)
            {
                return;
            }
            double run_length = AutoReverse ? 2.0 * Duration : Duration;
            double total = run_length * Math.Max(RepeatCount, 1);
            if (run_length <= 0.0 || elapsed >= total)
            {
                Stop();
                ApplyProgress(AutoReverse ? 0.0f : 1.0f);
                if (Complete != null)
                {
                    Complete(this, EventArgs.Empty);
                }
                return;
            }
            double in_run = elapsed % run_length;
            double progress = in_run < Duration ? in_run / Duration : 2.0 - in_run / Duration;
            ApplyProgress((float)progress);
        }

        /// <summary>
        /// Transforms the linear progress and applies the value for it.
        /// </summary>
        private void ApplyProgress(float a_progress)
        {
            ApplyValue(ProgressTransform != null ? ProgressTransform(a_progress) : a_progress);
        }

        /// <summary>
        /// Applies the value for the transformed progress (0 = from, 1 = to).
        /// </summary>
        protected abstract void ApplyValue(float a_amount);
        #endregion
    }
}
