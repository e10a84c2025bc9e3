using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Program
{
    /// <summary>
    /// The main window: one formula, its atoms in a list, the selected atoms' properties beside it.
    /// </summary>
    class MainForm : Form
    {
        Formula formula = new Formula();
        /// <summary>
        /// Set while the list is rebuilt, so its selection events leave the atoms' Selected alone.
        /// </summary>
        bool fillingList = false;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem saveSelectionAsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem view3DToolStripMenuItem;
        private ListBox atomListBox;
        private PropertyGrid propertyGrid1;
        private Splitter splitter1;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;

        public MainForm()
        {
            InitializeComponent();
            ShowFormula(null);
        }

        public MainForm(string fileName)
        {
            InitializeComponent();
            // The file is loaded before ShowFormula so that the title and the list show its atoms.
            formula.LoadFromXml(fileName);
            ShowFormula(fileName);
        }

        void ShowFormula(string fileName)
        {
            this.Text = fileName == null ? "Program" : "Program - " + Path.GetFileName(fileName);
            // This is emptied on every load. Atoms that load with Selected set are highlighted in
            // the list, but the grid stays empty until the user changes the selection, because the
            // fill suppresses the handler.
            propertyGrid1.SelectedObjects = new object[0];
            FillAtomList();
        }

        void FillAtomList()
        {
            // SetSelected raises SelectedIndexChanged. Without the flag, the handler would call
            // GetSelected for atoms whose items are not added yet and throw.
            fillingList = true;
            atomListBox.BeginUpdate();
            atomListBox.Items.Clear();
            foreach (Atom a in formula.Atoms)
            {
                atomListBox.Items.Add(a.Element + " (" + a.X + ", " + a.Y + ")");
                // Each item's highlight is restored from its atom, so a rebuild keeps the
                // selection.
                atomListBox.SetSelected(atomListBox.Items.Count - 1, a.Selected);
            }
            atomListBox.EndUpdate();
            fillingList = false;
        }

        private void atomListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (fillingList) return;
            List<Atom> selected = new List<Atom>();
            // Item i stands for formula.Atoms[i], because FillAtomList adds one item per atom in
            // that order.
            for (int i = 0; i < formula.Atoms.Count; i++)
            {
                formula.Atoms[i].Selected = atomListBox.GetSelected(i);
                if (formula.Atoms[i].Selected) selected.Add(formula.Atoms[i]);
            }
            propertyGrid1.SelectedObjects = selected.ToArray();
        }

        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // The list is rebuilt so that its text shows the edited element and coordinates.
            FillAtomList();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                formula.LoadFromXml(openFileDialog1.FileName);
                ShowFormula(openFileDialog1.FileName);
            }
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                formula.SaveToXml(saveFileDialog1.FileName);
                this.Text = "Program - " + Path.GetFileName(saveFileDialog1.FileName);
            }
        }

        private void saveSelectionAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                // This writes through its own XmlWriter and leaves the window title unchanged,
                // unlike Save as.
                using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(saveFileDialog1.FileName))
                    formula.SaveToXml(w, true);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void view3DToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // View3D.Setup reads each atom's bound atoms for its angle constraints: the other end
            // of every bond, once per bond order.
            foreach (Atom a in formula.Atoms)
            {
                // The lists are cleared first so that opening the 3D view again does not add each
                // bond a second time.
                a.tmpBoundAtoms.Clear();
            }
            foreach (Connection c in formula.Connections)
            {
                for (int i = 0; i < c.Count; i++)
                {
                    c.A1.tmpBoundAtoms.Add(c.A2);
                    c.A2.tmpBoundAtoms.Add(c.A1);
                }
            }
            View3D.Create(formula);
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSelectionAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.view3DToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.atomListBox = new System.Windows.Forms.ListBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(784, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.saveSelectionAsToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Text = "Open ...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveAsToolStripMenuItem.Text = "Save as ...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // saveSelectionAsToolStripMenuItem
            // 
            this.saveSelectionAsToolStripMenuItem.Name = "saveSelectionAsToolStripMenuItem";
            this.saveSelectionAsToolStripMenuItem.Text = "Save selection as ...";
            this.saveSelectionAsToolStripMenuItem.Click += new System.EventHandler(this.saveSelectionAsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.view3DToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Text = "View";
            // 
            // view3DToolStripMenuItem
            // 
            this.view3DToolStripMenuItem.Name = "view3DToolStripMenuItem";
            this.view3DToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.view3DToolStripMenuItem.Text = "3D view";
            this.view3DToolStripMenuItem.Click += new System.EventHandler(this.view3DToolStripMenuItem_Click);
            // 
            // atomListBox
            // 
            this.atomListBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.atomListBox.IntegralHeight = false;
            this.atomListBox.Name = "atomListBox";
            this.atomListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.atomListBox.Size = new System.Drawing.Size(260, 537);
            this.atomListBox.TabIndex = 1;
            this.atomListBox.SelectedIndexChanged += new System.EventHandler(this.atomListBox_SelectedIndexChanged);
            // 
            // splitter1
            // 
            this.splitter1.Name = "splitter1";
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.TabIndex = 3;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Formula files|*.xml|All files|*.*";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "Formula files|*.xml|All files|*.*";
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.propertyGrid1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.atomListBox);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Program";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
