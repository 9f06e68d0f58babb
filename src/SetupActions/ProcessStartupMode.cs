namespace SetupActions
{
    /// <summary>
    /// The various startup types that SetupActions supports.
    /// </summary>
    public enum ProcessStartupMode
    {
        /// <summary>
        /// Manual startup mode.
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Automatic startup mode.
        /// </summary>
        Automatic = 1,

        /// <summary>
        /// Disabled startup mode.
        /// </summary>
        Disabled = 2
    }
}
