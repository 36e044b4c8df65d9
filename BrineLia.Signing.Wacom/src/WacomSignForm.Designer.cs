namespace BrineLia.Signing.Wacom
{
    partial class WacomSignForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WacomSignForm));
            this.signatureCanvas = new System.Windows.Forms.PictureBox();
            this.outsideNotificationLabel = new System.Windows.Forms.Label();
            this.signingFormInfoPictureBox = new System.Windows.Forms.PictureBox();
            this.messageToDisplayLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.signatureCanvas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.signingFormInfoPictureBox)).BeginInit();
            this.SuspendLayout();
            //
            // signatureCanvas
            //
            this.signatureCanvas.Location = new System.Drawing.Point(15, 29);
            this.signatureCanvas.Margin = new System.Windows.Forms.Padding(0);
            this.signatureCanvas.Name = "signatureCanvas";
            this.signatureCanvas.Size = new System.Drawing.Size(200, 115);
            this.signatureCanvas.TabIndex = 0;
            this.signatureCanvas.TabStop = false;
            this.signatureCanvas.Paint += new System.Windows.Forms.PaintEventHandler(this.signatureCanvas_Paint);
            //
            // outsideNotificationLabel
            //
            this.outsideNotificationLabel.AutoSize = true;
            this.outsideNotificationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.outsideNotificationLabel.ForeColor = System.Drawing.Color.Red;
            this.outsideNotificationLabel.Location = new System.Drawing.Point(8, 6);
            this.outsideNotificationLabel.Name = "outsideNotificationLabel";
            this.outsideNotificationLabel.Size = new System.Drawing.Size(0, 22);
            this.outsideNotificationLabel.TabIndex = 1;
            //
            // signingFormInfoPictureBox
            //
            this.signingFormInfoPictureBox.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.signingFormInfoPictureBox.Location = new System.Drawing.Point(15, 150);
            this.signingFormInfoPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.signingFormInfoPictureBox.Name = "signingFormInfoPictureBox";
            this.signingFormInfoPictureBox.Size = new System.Drawing.Size(200, 48);
            this.signingFormInfoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.signingFormInfoPictureBox.TabIndex = 2;
            this.signingFormInfoPictureBox.TabStop = false;
            //
            // messageToDisplayLabel
            //
            this.messageToDisplayLabel.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageToDisplayLabel.Location = new System.Drawing.Point(12, 6);
            this.messageToDisplayLabel.Margin = new System.Windows.Forms.Padding(0);
            this.messageToDisplayLabel.Name = "messageToDisplayLabel";
            this.messageToDisplayLabel.Size = new System.Drawing.Size(203, 30);
            this.messageToDisplayLabel.TabIndex = 3;
            this.messageToDisplayLabel.Text = "MessageToDisplay";
            this.messageToDisplayLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // WacomSignForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(227, 226);
            this.Controls.Add(this.messageToDisplayLabel);
            this.Controls.Add(this.signingFormInfoPictureBox);
            this.Controls.Add(this.outsideNotificationLabel);
            this.Controls.Add(this.signatureCanvas);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WacomSignForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wacom Signer";
            ((System.ComponentModel.ISupportInitialize)(this.signatureCanvas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.signingFormInfoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox signatureCanvas;
        private System.Windows.Forms.Label outsideNotificationLabel;
        private System.Windows.Forms.PictureBox signingFormInfoPictureBox;
        private System.Windows.Forms.Label messageToDisplayLabel;
    }
}
