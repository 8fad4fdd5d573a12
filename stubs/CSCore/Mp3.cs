// Stands in for CSCore's MP3 codec namespace, which Voice names but does not use.
namespace CSCore.Codecs.MP3
{
    /// <summary>
    /// Holds the namespace; nothing more
    /// </summary>
    internal static class Mp3
    {
    }
}
