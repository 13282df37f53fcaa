namespace SBMessages
{
    /// <summary>
    /// The unit's globals.
    /// </summary>
    public class __Global
    {
        internal static int FTickCounter = 0;

        /// <summary>
        /// Counts the operations made without a registered copy.
        /// </summary>
        public static void TickCounter()
        {
            System.Threading.Interlocked.Increment(ref FTickCounter);
        }
    }
}
