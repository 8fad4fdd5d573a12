/*
 * Pairs a track's TrackData with its NotesData in one XML document.
 */
namespace Codriver {
    using System.Xml.Serialization;

    public class NotesDataset {
        public TrackData TrackData;
        public NotesData NotesData;
    }
}
