// Stands in for Encog's SerializeObject: reads an object saved with the framework's BinaryFormatter.
namespace Encog.Util
{
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Object files.
    /// </summary>
    public class SerializeObject
    {
        /// <summary>
        /// Loads the object saved in a file.
        /// </summary>
        /// <param name="filename">File name.</param>
        /// <returns>Object.</returns>
        public static object Load(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
