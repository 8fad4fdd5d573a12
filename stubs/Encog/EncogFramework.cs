// Stands in for Encog's EncogFramework: the framework object whose Shutdown the program calls.
namespace Encog
{
    /// <summary>
    /// The framework.
    /// </summary>
    public class EncogFramework
    {
        /// <summary>
        /// The one framework instance.
        /// </summary>
        public static readonly EncogFramework Instance = new EncogFramework();

        /// <summary>
        /// Ends the framework. This replacement keeps no threads or shared state, so there is
        /// nothing to release.
        /// </summary>
        public void Shutdown()
        {
        }
    }
}
