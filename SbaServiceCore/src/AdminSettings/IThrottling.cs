namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// Interface representing Throttling Manager Entity
    /// Provides ability to check and set throttling value
    /// </summary>
    public interface IThrottling
    {
        /// <summary>
        /// Knows if Throttling is active
        /// </summary>
        bool CurrentlyThrottled { get; }

        /// <summary>
        /// Triggers Increment of the invalid-response counter
        /// </summary>
        void IncrementInvalidCount();

        /// <summary>
        /// Resets the throttling counter
        /// </summary>
        void ResetAttemptCount();
    }
}
