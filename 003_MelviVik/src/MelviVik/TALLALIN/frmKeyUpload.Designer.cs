namespace MelviVik.TALLALIN
{
    partial class frmKeyUpload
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmKeyUpload));
            this.btn_Custom = new System.Windows.Forms.RadioButton();
            this.btn_USB = new System.Windows.Forms.RadioButton();
            this.lbl_progress = new System.Windows.Forms.Label();
            this.txt_UploadIP = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.btn_UploadKey = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_Custom
            // 
            resources.ApplyResources(this.btn_Custom, "btn_Custom");
            this.btn_Custom.Name = "btn_Custom";
            this.btn_Custom.UseVisualStyleBackColor = true;
            // 
            // btn_USB
            // 
            resources.ApplyResources(this.btn_USB, "btn_USB");
            this.btn_USB.Checked = true;
            this.btn_USB.Name = "btn_USB";
            this.btn_USB.TabStop = true;
            this.btn_USB.UseVisualStyleBackColor = true;
            // 
            // lbl_progress
            // 
            resources.ApplyResources(this.lbl_progress, "lbl_progress");
            this.lbl_progress.Name = "lbl_progress";
            // 
            // txt_UploadIP
            // 
            resources.ApplyResources(this.txt_UploadIP, "txt_UploadIP");
            this.txt_UploadIP.Name = "txt_UploadIP";
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // btn_UploadKey
            // 
            resources.ApplyResources(this.btn_UploadKey, "btn_UploadKey");
            this.btn_UploadKey.Name = "btn_UploadKey";
            this.btn_UploadKey.UseVisualStyleBackColor = true;
            this.btn_UploadKey.Click += new System.EventHandler(this.btn_UploadKey_Click);
            // 
            // frmKeyUpload
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_Custom);
            this.Controls.Add(this.btn_USB);
            this.Controls.Add(this.lbl_progress);
            this.Controls.Add(this.txt_UploadIP);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btn_UploadKey);
            this.Name = "frmKeyUpload";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton btn_Custom;
        private System.Windows.Forms.RadioButton btn_USB;
        private System.Windows.Forms.Label lbl_progress;
        private System.Windows.Forms.TextBox txt_UploadIP;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btn_UploadKey;
    }
}
