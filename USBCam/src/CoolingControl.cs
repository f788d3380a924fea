/*
 * Lets the user edit the main window's cooling settings. The constructor copies the current target
 * temperature and enabled flag from the ZoomReset instance into the controls. Each control's
 * change handler then writes back to that same instance.
 */
using System;
using System.Windows.Forms;

namespace USBCam
{
    public class CoolingControl : Form
    {
        public ZoomReset MainWindow;

        public CoolingControl(ZoomReset mainWindow)
        {
            InitializeComponent();
            // MainWindow is assigned before the constructor reads it.
            MainWindow = mainWindow;
            // The value must lie in the control's -15 to 25 range, or NumericUpDown throws.
            // Setting it also raises ValueChanged, which writes the same value back.
            numericUpDownCooling.Value = MainWindow._globaltemp;
            // The designer starts the box checked, so it only needs clearing when cooling is off.
            // Clearing it raises CheckedChanged, which writes false back.
            if (!MainWindow._coolingEnabled) checkBoxCooling.Checked = false;
        }

        private System.ComponentModel.IContainer components = null;
       
        private System.Windows.Forms.CheckBox checkBoxCooling;
        private System.Windows.Forms.Label labelCooling;
        private System.Windows.Forms.NumericUpDown numericUpDownCooling;

        private void checkBoxCooling_CheckedChanged(object sender, EventArgs e)
        {
            // The cooling state and target are written to the main window straight away,
            // with no confirm step in this dialog.
            if (checkBoxCooling.Checked)     MainWindow._coolingEnabled = true;
            else  MainWindow._coolingEnabled = false;
        }

        private void numericUpDownCooling_ValueChanged(object sender, EventArgs e)
        {
            // The value is cast to int; the control's range, set in InitializeComponent, runs from
            // -15 to 25 °C.
            MainWindow._globaltemp = (int)numericUpDownCooling.Value;
        }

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
            this.checkBoxCooling = new System.Windows.Forms.CheckBox();
            this.labelCooling = new System.Windows.Forms.Label();
            this.numericUpDownCooling = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCooling)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxCooling
            // 
            this.checkBoxCooling.AutoSize = true;
            this.checkBoxCooling.Checked = true;
            this.checkBoxCooling.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCooling.Location = new System.Drawing.Point(22, 34);
            this.checkBoxCooling.Name = "checkBoxCooling";
            this.checkBoxCooling.Size = new System.Drawing.Size(77, 21);
            this.checkBoxCooling.TabIndex = 33;
            this.checkBoxCooling.Text = "Cooling";
            this.checkBoxCooling.UseVisualStyleBackColor = true;
            this.checkBoxCooling.CheckedChanged += new System.EventHandler(this.checkBoxCooling_CheckedChanged);
            // 
            // labelCooling
            // 
            this.labelCooling.AutoSize = true;
            this.labelCooling.Location = new System.Drawing.Point(216, 36);
            this.labelCooling.Name = "labelCooling";
            this.labelCooling.Size = new System.Drawing.Size(23, 17);
            this.labelCooling.TabIndex = 36;
            this.labelCooling.Text = "°C";
            // 
            // numericUpDownCooling
            // 
            this.numericUpDownCooling.Location = new System.Drawing.Point(138, 34);
            this.numericUpDownCooling.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.numericUpDownCooling.Minimum = new decimal(new int[] {
            15,
            0,
            0,
            -2147483648});
            this.numericUpDownCooling.Name = "numericUpDownCooling";
            this.numericUpDownCooling.Size = new System.Drawing.Size(70, 22);
            this.numericUpDownCooling.TabIndex = 35;
            this.numericUpDownCooling.Value = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
            this.numericUpDownCooling.ValueChanged += new System.EventHandler(this.numericUpDownCooling_ValueChanged);
            // 
            // CoolingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 115);
            this.Controls.Add(this.labelCooling);
            this.Controls.Add(this.numericUpDownCooling);
            this.Controls.Add(this.checkBoxCooling);
            this.Name = "CoolingControl";
            this.Text = "CoolingControl";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCooling)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
