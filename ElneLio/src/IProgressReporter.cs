namespace ElneLio
{
    /// <summary>
    /// Provides logic of informing about current progress state of specific opeartion.
    /// </summary>
    public interface IProgressReporter
    {
        /// <summary>
        /// Notifies about current progress state (without percentage).
        /// </summary>
        void Notify(string message);

        /// <summary>
        /// Notifies about current progress state (without message).
        /// </summary>
        void Notify(int percentage);
        
        /// <summary>
        /// Notifies about current progress state.
        /// </summary>
        void Notify(int percentage, string message);

        /// <summary>
        /// Progress as a position in a count, e.g. item 3 of 10.
        /// </summary>
        void Notify(int itemId, int numberOfItems);
    }
}
