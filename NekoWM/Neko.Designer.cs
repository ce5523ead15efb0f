namespace NekoWM {
    partial class Neko
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cursortimer = new System.Windows.Forms.Timer();
            this.animationtimer = new System.Windows.Forms.Timer();
            this.idletimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // cursortimer
            // 
            this.cursortimer.Interval = 50;
            // 
            // animationtimer
            // 
            this.animationtimer.Interval = 500;
            // 
            // idletimer
            // 
            this.idletimer.Interval = 1000;
            // 
            // Neko
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(200, 100);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "Neko";
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Timer cursortimer;
        private System.Windows.Forms.Timer animationtimer;
        private System.Windows.Forms.Timer idletimer;
    }
}
