namespace NormeDex.TALLALIN
{
    partial class OnlineMode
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_UpdateDevice = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_UpdateDevice
            // 
            this.btn_UpdateDevice.Location = new System.Drawing.Point(71, 51);
            this.btn_UpdateDevice.Name = "btn_UpdateDevice";
            this.btn_UpdateDevice.Size = new System.Drawing.Size(157, 23);
            this.btn_UpdateDevice.TabIndex = 0;
            this.btn_UpdateDevice.Text = "Update Device";
            this.btn_UpdateDevice.UseVisualStyleBackColor = true;
            this.btn_UpdateDevice.Click += new System.EventHandler(this.btn_UpdateDevice_Click);
            // 
            // OnlineMode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.btn_UpdateDevice);
            this.Name = "OnlineMode";
            this.Size = new System.Drawing.Size(300, 150);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btn_UpdateDevice;
    }
}
