/*
 * Tests for Editor that drive its form the way a user would. WriteNotes puts a known notes file at
 * _fileName, an Editor is opened on it, Edit changes the first corner's severity in the grid, and
 * the file is then read back through ReadNotes to check what was saved and what was kept. Each
 * test must write the file before building its Editor, and each deletes the file when it is done.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace Codriver.Tests
{
    public class EditorTests
    {
        private const string Track = "editortrack";
        private const string Configuration = "editorconfiguration";
        private readonly string _fileName = new DataDirectory().GetTracks() + Track + Configuration + ".xml";

        /// <summary>
        /// Writes a notes file as Recce does: Start, two corners, Finish, and a track point.
        /// </summary>
        private void WriteNotes()
        {
            var notesDataset = new NotesDataset { TrackData = new TrackData(), NotesData = new NotesData() };
            notesDataset.TrackData.Add(new TrackData.TrackPoint { IsSet = true, ElapsedDistance = 10, Point = new Point(5, 6, 7), Heading = 90 });
            var lines = notesDataset.NotesData.NotesLines;
            lines.Add(new NotesLine { NoteType = NoteType.Start });
            lines.Add(new NotesLine { NoteType = NoteType.Corner, EntryElapsedDistance = 100, ExitElapsedDistance = 150, Direction = Direction.Left, Severity = Severity.Kay, CornerLength = CornerLength.Long, CornerProfile = CornerProfile.Tightens });
            lines.Add(new NotesLine { NoteType = NoteType.Corner, EntryElapsedDistance = 300, ExitElapsedDistance = 320, Direction = Direction.Right, Severity = Severity.Fast, CommentsAfter = new Comments { Comment = new[] { "caution" } } });
            lines.Add(new NotesLine { NoteType = NoteType.Finish, EntryElapsedDistance = 500 });
            // The writer is closed before any Editor is built, so the file is complete and
            // released when the form opens it.
            var writer = new XmlTextWriter(new FileStream(_fileName, FileMode.Create), System.Text.Encoding.Unicode);
            new XmlSerializer(typeof(NotesDataset)).Serialize(writer, notesDataset);
            writer.Close();
        }

        private NotesDataset ReadNotes()
        {
            using (var stream = new FileStream(_fileName, FileMode.Open))
            {
                return (NotesDataset)new XmlSerializer(typeof(NotesDataset)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Picks a severity for the first corner in the grid's combo box, as a user does.
        /// </summary>
        private static void Edit(Editor editor, string severity)
        {
            var grid = (DataGridView)editor.Controls["dataGridView1"];
            // Row 1 is the first corner because row 0 holds the Start note.
            grid.CurrentCell = grid.Rows[1].Cells["columnSeverity"];
            grid.BeginEdit(true);
            ((ComboBox)grid.EditingControl).SelectedItem = severity;
        }

        [Fact]
        public void EditedSeverityIsSavedAndTheRestKept()
        {
            WriteNotes();
            var editor = new Editor(Track, Configuration, new AppSettings(), 150);
            editor.Show();
            // After opening with 150, the grid is expected to start with row 2 as the current row.
            Assert.Equal(2, ((DataGridView)editor.Controls["dataGridView1"]).CurrentCell.RowIndex);
            Edit(editor, "Hairpin");
            ((Button)editor.Controls["buttonSave"]).PerformClick();
            editor.Close();

            var notes = ReadNotes();
            File.Delete(_fileName);
            var lines = notes.NotesData.NotesLines;
            Assert.Equal(new[] { NoteType.Start, NoteType.Corner, NoteType.Corner, NoteType.Finish }, lines.Select(line => line.NoteType).ToArray());
            Assert.Equal(Severity.Hairpin, lines[1].Severity);
            Assert.Equal(new[] { 100, 150 }, new[] { lines[1].EntryElapsedDistance, lines[1].ExitElapsedDistance });
            Assert.Equal(CornerProfile.Tightens, lines[1].CornerProfile);
            Assert.Equal(Severity.Fast, lines[2].Severity);
            Assert.Equal(new[] { "caution" }, lines[2].CommentsAfter.Comment);
            // The point added in WriteNotes is expected back at index 1 of TrackPoints, with each
            // value unchanged.
            Assert.Equal(new[] { 5, 6, 7, 90 }, new[] { notes.TrackData.TrackPoints[1].x, notes.TrackData.TrackPoints[1].y, notes.TrackData.TrackPoints[1].z, notes.TrackData.TrackPoints[1].Heading });
        }

        /// <summary>
        /// Closing with an unsaved edit asks through MessageBoxAC: Cancel keeps the file, OK saves.
        /// </summary>
        [Fact]
        public void UnsavedEditIsConfirmedOnClose()
        {
            WriteNotes();
            // Cancel (button2) has to run first. The file then still holds Kay, and the OK pass
            // afterwards writes Flat. In the reverse order, Flat would already be saved before the
            // Cancel check.
            foreach (var answer in new[] { "button2", "button1" })
            {
                var editor = new Editor(Track, Configuration, new AppSettings(), 0);
                editor.Show();
                Edit(editor, "Flat");
                // This is the Windows Forms timer, so it ticks on the UI thread while the
                // confirmation box runs its modal loop inside editor.Close. It polls every 100 ms
                // until a MessageBoxAC is open.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    var messageBox = Application.OpenForms.OfType<MessageBoxAC>().FirstOrDefault();
                    if (messageBox == null) return;
                    // The timer is stopped before the click so that a later tick cannot click a
                    // second box.
                    timer.Stop();
                    ((Button)messageBox.Controls[answer]).PerformClick();
                };
                timer.Start();
                editor.Close();
                timer.Dispose();
                // OK must have saved Flat, while Cancel must leave the Kay written by WriteNotes.
                Assert.Equal(answer == "button1" ? Severity.Flat : Severity.Kay, ReadNotes().NotesData.NotesLines[1].Severity);
            }
            File.Delete(_fileName);
        }
    }
}
