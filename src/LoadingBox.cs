using System.Windows.Forms;

namespace Program
{
    /// <summary>
    /// The splash window shown while the program starts.
    /// </summary>
    class LoadingBox : Form
    {
        private Label label1;

        /// <summary>
        /// Borderless and kept out of the taskbar, so only the centred label shows.
        /// </summary>
        public LoadingBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Arial", 14F);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Loading ...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LoadingBox
            // 
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(320, 120);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LoadingBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Program";
            this.ResumeLayout(false);
        }
    }
}
