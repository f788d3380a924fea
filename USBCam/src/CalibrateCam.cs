/*
 * Shows one chart with one series and a legend in a Windows Forms window; the constructor builds
 * the chart, then sets the chart area's background image and X axis title.
 */
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
namespace USBCam
{
    /// <summary>
    /// Chart window with a Y axis fixed from 0 to 200 and pixel number along X.
    /// </summary>
    public class CalibrateCam : Form
    {

        private System.Windows.Forms.DataVisualization.Charting.Chart CalibrationChart;
        private System.ComponentModel.IContainer components = null;

        ZoomReset mainWindow;

        public CalibrateCam()
        {   
           // InitializeComponent must run first, because the lines below look up the chart area by
           // the name "ChartArea1" that it sets.
           InitializeComponent();
           // The background image is loaded by a relative file name, so it is looked up from the
           // working directory.
           CalibrationChart.ChartAreas["ChartArea1"].BackImage = "SuperTransparentLogo3.png";
            CalibrationChart.ChartAreas["ChartArea1"].AxisX.Title = "Pixel Number";
            
            CalibrationChart.ChartAreas["ChartArea1"].AxisX.IntervalOffset = 0;
            
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The axis settings made after ResumeLayout still apply, because chartArea1 is the same
        /// object already added to the chart.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.CalibrationChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.CalibrationChart)).BeginInit();
            this.SuspendLayout();
            // 
            // CalibrationChart
            // 
            this.CalibrationChart.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CalibrationChart.BackColor = System.Drawing.SystemColors.Window;
            this.CalibrationChart.BackImageAlignment = System.Windows.Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Center;
            this.CalibrationChart.BackImageTransparentColor = System.Drawing.Color.Transparent;
            this.CalibrationChart.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CalibrationChart.BackSecondaryColor = System.Drawing.Color.White;
            this.CalibrationChart.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.CalibrationChart.BorderlineWidth = 0;
            chartArea1.Name = "ChartArea1";
            this.CalibrationChart.ChartAreas.Add(chartArea1);
            this.CalibrationChart.Cursor = System.Windows.Forms.Cursors.Arrow;
            legend1.Name = "Legend1";
            this.CalibrationChart.Legends.Add(legend1);
            this.CalibrationChart.Location = new System.Drawing.Point(41, 24);
            this.CalibrationChart.Name = "CalibrationChart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.CalibrationChart.Series.Add(series1);
            this.CalibrationChart.Size = new System.Drawing.Size(694, 482);
            this.CalibrationChart.TabIndex = 0;
            this.CalibrationChart.Text = "CalibrationChart";
            // 
            // CalibrateCam
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(829, 550);
            this.Controls.Add(this.CalibrationChart);
            this.Name = "CalibrateCam";
            this.Text = "CalibrateCam";
            ((System.ComponentModel.ISupportInitialize)(this.CalibrationChart)).EndInit();
            this.ResumeLayout(false);

            this.CalibrationChart.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CalibrationChart.BackColor = System.Drawing.SystemColors.Window;
            this.CalibrationChart.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CalibrationChart.BackImageAlignment = System.Windows.Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Center;
            this.CalibrationChart.BackImageTransparentColor = System.Drawing.Color.Transparent;
            this.CalibrationChart.BackSecondaryColor = System.Drawing.Color.White;
            this.CalibrationChart.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.CalibrationChart.BorderlineWidth = 0;
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisX.LineColor = System.Drawing.SystemColors.WindowFrame;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.SystemColors.ControlDarkDark;
            chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.SystemColors.Control;
            chartArea1.AxisX.ScrollBar.IsPositionedInside = false;
            chartArea1.AxisX.ScrollBar.Size = 20D;
            chartArea1.AxisY.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisY.LineColor = System.Drawing.SystemColors.WindowFrame;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.SystemColors.ControlDarkDark;
            chartArea1.AxisY.Maximum = 200D;
            chartArea1.AxisY.Minimum = 0D;
            chartArea1.BackColor = System.Drawing.Color.WhiteSmoke;
            chartArea1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            chartArea1.BackImageAlignment = System.Windows.Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Center;
            chartArea1.BackImageWrapMode = System.Windows.Forms.DataVisualization.Charting.ChartImageWrapMode.Unscaled;
            chartArea1.BackSecondaryColor = System.Drawing.Color.White;
            chartArea1.BorderColor = System.Drawing.SystemColors.WindowFrame;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;

        }
    }
}
