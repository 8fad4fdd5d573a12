namespace Codriver
{
    partial class Editor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.columnNoteType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnEntry = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnExit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDirection = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnSeverity = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnCornerLength = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnCornerProfile = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnOpenBracket = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnCloseBracket = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnCommentsBefore = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCommentsAfter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonSave = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.DimGray;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnNoteType,
            this.columnEntry,
            this.columnExit,
            this.columnDirection,
            this.columnSeverity,
            this.columnCornerLength,
            this.columnCornerProfile,
            this.columnOpenBracket,
            this.columnCloseBracket,
            this.columnCommentsBefore,
            this.columnCommentsAfter});
            this.dataGridView1.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(1076, 440);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            // 
            // columnNoteType
            // 
            this.columnNoteType.HeaderText = "Type";
            this.columnNoteType.Name = "columnNoteType";
            this.columnNoteType.Width = 80;
            // 
            // columnEntry
            // 
            this.columnEntry.HeaderText = "Entry";
            this.columnEntry.Name = "columnEntry";
            this.columnEntry.ValueType = typeof(int);
            this.columnEntry.Width = 60;
            // 
            // columnExit
            // 
            this.columnExit.HeaderText = "Exit";
            this.columnExit.Name = "columnExit";
            this.columnExit.ValueType = typeof(int);
            this.columnExit.Width = 60;
            // 
            // columnDirection
            // 
            this.columnDirection.HeaderText = "Direction";
            this.columnDirection.Name = "columnDirection";
            this.columnDirection.Width = 80;
            // 
            // columnSeverity
            // 
            this.columnSeverity.HeaderText = "Severity";
            this.columnSeverity.Name = "columnSeverity";
            this.columnSeverity.Width = 120;
            // 
            // columnCornerLength
            // 
            this.columnCornerLength.HeaderText = "Length";
            this.columnCornerLength.Name = "columnCornerLength";
            this.columnCornerLength.Width = 90;
            // 
            // columnCornerProfile
            // 
            this.columnCornerProfile.HeaderText = "Profile";
            this.columnCornerProfile.Name = "columnCornerProfile";
            this.columnCornerProfile.Width = 130;
            // 
            // columnOpenBracket
            // 
            this.columnOpenBracket.HeaderText = "(";
            this.columnOpenBracket.Name = "columnOpenBracket";
            this.columnOpenBracket.Width = 30;
            // 
            // columnCloseBracket
            // 
            this.columnCloseBracket.HeaderText = ")";
            this.columnCloseBracket.Name = "columnCloseBracket";
            this.columnCloseBracket.Width = 30;
            // 
            // columnCommentsBefore
            // 
            this.columnCommentsBefore.HeaderText = "Comments before";
            this.columnCommentsBefore.Name = "columnCommentsBefore";
            this.columnCommentsBefore.Width = 180;
            // 
            // columnCommentsAfter
            // 
            this.columnCommentsAfter.HeaderText = "Comments after";
            this.columnCommentsAfter.Name = "columnCommentsAfter";
            this.columnCommentsAfter.Width = 180;
            // 
            // buttonSave
            // 
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSave.Location = new System.Drawing.Point(1006, 464);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(82, 35);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // Editor
            // 
            this.BackColor = System.Drawing.Color.DimGray;
            this.ClientSize = new System.Drawing.Size(1100, 511);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.dataGridView1);
            this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Editor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Codriver for A.C - Notes";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Editor_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Editor_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Editor_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnNoteType;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnEntry;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnExit;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnDirection;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnSeverity;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnCornerLength;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnCornerProfile;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnOpenBracket;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnCloseBracket;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnCommentsBefore;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnCommentsAfter;
        private System.Windows.Forms.Button buttonSave;
    }
}
