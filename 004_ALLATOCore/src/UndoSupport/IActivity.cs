namespace ALLATO.Core.UndoSupport
{
    /// <summary>
    /// Represents some unit activity that can be started, possibly cancelled, and reports its current step.
    /// </summary>
    public interface IActivity
    {
        /// <summary>
        /// Gets or sets the total number of steps of this activity.
        /// </summary>
        long TotalSteps { get; set; }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>
        double CurrentStep { get; set; }

        /// <summary>
        /// Gets whether this activity has been cancelled.
        /// </summary>
        bool IsCancelled { get; }

        /// <summary>
        /// Start this activity.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop this activity.
        /// </summary>
        void Stop();
    }
}
