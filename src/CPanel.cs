/*
 * Defines a borderless, 90%-opaque black strip with one orange label, kept off the taskbar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace onyx {
    public class CPanel : Form {

        public Label label2;

        public CPanel() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.label2 = new Label();
            this.SuspendLayout();

            this.label2.AutoSize = true;
            this.label2.Location = new Point(5, 6);
            this.label2.Name = "label2";
            this.label2.Text = "onyx";

            this.AutoScaleDimensions = new SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(400, 25);
            this.Controls.Add(this.label2);
            this.Font = new Font("Verdana", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = Color.Orange;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "CPanel";
            this.Opacity = 0.9D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "onyx control panel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
