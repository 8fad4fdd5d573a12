using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Codriver
{
    /// <summary>
    /// Notes editor: shows the notes lines of a track in a grid and saves them back to the notes
    /// file in the format Recce writes. TrackData and the fields not shown are kept as read.
    /// </summary>
    public partial class Editor : Form
    {
        private readonly DataDirectory _directory = new DataDirectory();
        private readonly string _fileName;
        private readonly NotesDataset _notesDataset;
        private readonly int _firstLine;
        private bool _isChanged;

        public Editor(string track, string trackConfiguration, AppSettings appSettings, double elapsedDistance)
        {
            InitializeComponent();
            // Made before the rows: Mono makes it on the first edit of a combo-box cell, and the
            // grid it rebinds then drops that edit and moves to the first cell.
            BindingContext = new BindingContext();
            columnNoteType.Items.AddRange(Names(typeof(NoteType)));
            columnDirection.Items.AddRange(Names(typeof(Direction)));
            columnSeverity.Items.AddRange(Names(typeof(Severity)));
            columnCornerLength.Items.AddRange(Names(typeof(CornerLength)));
            columnCornerProfile.Items.AddRange(Names(typeof(CornerProfile)));

            _fileName = _directory.GetTracks() + track + trackConfiguration + ".xml";
            var x = new XmlSerializer(typeof(NotesDataset));
            using (Stream fs = new FileStream(_fileName, FileMode.Open))
            {
                _notesDataset = (NotesDataset)x.Deserialize(fs);
            }

            foreach (var line in _notesDataset.NotesData.NotesLines)
            {
                dataGridView1.Rows.Add(line.NoteType.ToString(), line.EntryElapsedDistance, line.ExitElapsedDistance,
                    line.Direction.ToString(), line.Severity.ToString(), line.CornerLength.ToString(),
                    line.CornerProfile.ToString(), line.IsOpenBracket, line.IsCloseBracket,
                    string.Join(" ", line.CommentsBefore.Comment), string.Join(" ", line.CommentsAfter.Comment));
            }

            _firstLine = _notesDataset.NotesData.NotesLines.FindIndex(line => line.EntryElapsedDistance >= elapsedDistance);
            // Mono raises CellValueChanged for the rows added above.
            _isChanged = false;
        }

        /// <summary>
        /// Selects the first line at or past the distance given, once the grid is shown.
        /// </summary>
        private void Editor_Load(object sender, EventArgs e)
        {
            if (_firstLine >= 0)
            {
                dataGridView1.CurrentCell = dataGridView1.Rows[_firstLine].Cells[0];
            }
        }

        /// <summary>
        /// The values of an enum that can be chosen, without its End marker.
        /// </summary>
        private static object[] Names(Type type)
        {
            return Enum.GetNames(type).Where(name => name != "End").ToArray<object>();
        }

        /// <summary>
        /// Comments are edited as words separated by spaces or commas.
        /// </summary>
        private static string[] Split(object text)
        {
            return Convert.ToString(text).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Copies the grid back into the notes lines and rewrites the whole notes file.
        /// </summary>
        private void Save()
        {
            dataGridView1.EndEdit();
            for (var i = 0; i < dataGridView1.Rows.Count; i++)
            {
                var cells = dataGridView1.Rows[i].Cells;
                var line = _notesDataset.NotesData.NotesLines[i];
                line.NoteType = (NoteType)Enum.Parse(typeof(NoteType), (string)cells[columnNoteType.Index].Value);
                line.EntryElapsedDistance = Convert.ToInt32(cells[columnEntry.Index].Value);
                line.ExitElapsedDistance = Convert.ToInt32(cells[columnExit.Index].Value);
                line.Direction = (Direction)Enum.Parse(typeof(Direction), (string)cells[columnDirection.Index].Value);
                line.Severity = (Severity)Enum.Parse(typeof(Severity), (string)cells[columnSeverity.Index].Value);
                line.CornerLength = (CornerLength)Enum.Parse(typeof(CornerLength), (string)cells[columnCornerLength.Index].Value);
                line.CornerProfile = (CornerProfile)Enum.Parse(typeof(CornerProfile), (string)cells[columnCornerProfile.Index].Value);
                line.IsOpenBracket = Convert.ToBoolean(cells[columnOpenBracket.Index].Value);
                line.IsCloseBracket = Convert.ToBoolean(cells[columnCloseBracket.Index].Value);
                line.CommentsBefore.Comment = Split(cells[columnCommentsBefore.Index].Value);
                line.CommentsAfter.Comment = Split(cells[columnCommentsAfter.Index].Value);
            }

            var x = new XmlSerializer(typeof(NotesDataset));
            Stream fs = new FileStream(_fileName, FileMode.Create);
            var writer = new XmlTextWriter(fs, System.Text.Encoding.Unicode);
            x.Serialize(writer, _notesDataset);
            writer.Close();
            _isChanged = false;
        }

        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            _isChanged = true;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Unsaved edits are saved on OK; Cancel closes and leaves the file as it was.
        /// </summary>
        private void Editor_FormClosing(object sender, FormClosingEventArgs e)
        {
            dataGridView1.EndEdit();
            if (!_isChanged) return;
            var messageBox = new MessageBoxAC("The notes have been changed.\nSave them ?", true);
            messageBox.ShowDialog();
            if (messageBox.Return)
            {
                Save();
            }
        }

        /// <summary>
        /// Hides the window before it is destroyed: under Mono the destroy reaches the X server
        /// only with a later call on the display, which the program's threads may never make.
        /// </summary>
        private void Editor_FormClosed(object sender, FormClosedEventArgs e)
        {
            Hide();
        }
    }
}
