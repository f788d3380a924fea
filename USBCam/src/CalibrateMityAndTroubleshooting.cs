/*
 * Captures one full frame from a camera through the Mity calls on the given handle and returns its
 * 2048 × 256 = 524,288 pixel values as doubles.
 */
using System;
using System.Windows;

namespace USBCam
{
    class CalibrateMityAndTroubleshooting
    {
		private int CameraHandle;
        private int Rows = 256;
        private int column = 2048;

        public double[] GetFullImage(ZoomReset mainWindow, int cameraHandle)
        {
		
            int RetVal;
            ushort[] rawData = new ushort[column * Rows];
            double[] doubleData = new Double[column * Rows];
            RetVal = Mity.CLSetExposure(cameraHandle, 5);
            RetVal = Mity.CLClearCCD(cameraHandle, 1, 0);
            RetVal = Mity.CLReadCCDArea(cameraHandle, rawData, 1, 1);
			// The calls run in order: exposure, clear, area read, then a wait. The wait bound is
			// the window's exposureGlobal plus 9000, so the read can finish before the pixels are
			// copied out.
			RetVal = Mity.CLWaitCompletion(cameraHandle, mainWindow.exposureGlobal + 9000);
       
            for (int i = 0; i < rawData.Length; i++) { doubleData[i] = rawData[i]; }
            return doubleData;
        }
		
    }

}
