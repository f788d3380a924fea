/*
 * Finds peaks, valleys and flat turning points in a one-dimensional signal. findPeaks smooths the
 * input with a running average and takes its central-difference derivative. It locates the
 * derivative's zero crossings at fractional positions and samples the signal and both derivatives
 * there by linear interpolation. It then keeps the crossings whose curvature and height fit the
 * requested types and thresholds, and thins out pairs that lie closer than a minimum spacing. The
 * helpers hold no state and can be used alone.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;

namespace USBCam
{
	public class PeakFinding
	{
	
		public enum PeakTypes {additive=1, subtractive=2, saddle=4};
	
		/// <summary>
		/// Uses central differences inside the array and one-sided differences at both ends, so the
		/// output has the input's length. For example, {1, 4, 9} gives {3, 4, 5}. Null input, or
		/// input with fewer than two samples, yields the single value {0}.
		/// </summary>
		public static double[] derivative(double[] input) {
			if (input == null || input.Length < 2) return new double[]{0};
			double[] d = new double[input.Length];
			d[0] = input[1] - input[0];
			for(int i=1;i<d.Length-1;i++) {
				d[i] = (input[i+1]-input[i-1])/2;
			}
			d[d.Length-1] = input[input.Length-1]-input[input.Length-2];
			return d;
		}
	
	
		public static double[] getZeroCrossings(double[] input) {
			List<double> zc = new List<double>();
			if (input[0] == 0) zc.Add(0);
			for(int i=1;i<input.Length;i++) {
				if (input[i] == 0) {
					zc.Add(i);
					continue;
				}
			
				// Example: 2 at index 3 and -1 at index 4 give 4*2/3 + 3*1/3 = 3.667. A zero before
				// this sample was reported at its own index already.
				if (Math.Sign(input[i]) == -Math.Sign(input[i-1])) {
					//linear interpolation for zero crossing
					zc.Add( (i)*Math.Abs(input[i-1])/(Math.Abs(input[i])+Math.Abs(input[i-1]))
					       +(i-1)*Math.Abs(input[i])/(Math.Abs(input[i])+Math.Abs(input[i-1])) );
				}				
			}
			return zc.ToArray();
		}
	
		/// <summary>
		/// Samples the spectrum at fractional positions by linear interpolation. For example,
		/// position 2.25 gives 0.75*spectrum[2] + 0.25*spectrum[3].
		/// </summary>
		public static double[] getVals(double[] spectrum, double[] samples) {
			double[] output = new double[samples.Length];
			for(int i=0;i<samples.Length;i++) {
				double floor = Math.Floor(samples[i]);
				double diff = samples[i]-floor;
				int ind = (int) floor;
				// The last index has no right neighbour, so its value is returned as is. Positions
				// past it, and negative positions, read as 0.
				if (ind == spectrum.Length-1) {
					output[i] = spectrum[ind];
					continue;
				}
				if (ind>=spectrum.Length-1) {
					output[i] = 0;
					continue;
				}
				if (ind < 0) {
					output[i] = 0;
					continue;
				}
				output[i] =  (1-diff)*spectrum[ind] + (diff)*spectrum[ind+1];
			}
			return output;
		}
	
		/// <summary>
		/// Differentiates the spectrum twice and then interpolates that curve at the sample
		/// positions, in the same way getVals does.
		/// </summary>
		public static double[] getSecondDeriv(double[] spectrum, double[] samples) {
			double[] d = derivative(derivative(spectrum));
			double[] output = new double[samples.Length];
			for(int i=0;i<samples.Length;i++) {
				double floor = Math.Floor(samples[i]);
				double diff = samples[i]-floor;
				int ind = (int) floor;
				// Near the end there is no right neighbour to interpolate with, so the nearest
				// lower value is used.
				if (ind > d.Length-2) {
					output[i] = d[ind];
					continue;
				}
				output[i] =  (1-diff)*d[ind] + (diff)*d[ind+1];	
			}
			return output;			
		}
	
		//computes running average
		public static double[] smooth(double[] input, int window) {
			if (input == null) return null;
			double[] output = new double[input.Length];
			if (window <= 1) { input.CopyTo(output,0); return output; }
			for(int i=0;i<input.Length;i++) {
				int min = i-window/2;
				int max = i+window/2;
				if (min<0) min = 0;
				if (max >= input.Length) max = input.Length-1;
				double current = 0;
				for(int n=min;n<=max;n++) {
					current += input[n];
				}
				output[i] = current/(max-min+1);
			}
			return output;
		}
	
		/// <summary>
		/// types is a bit mask of PeakTypes. thresh is a fraction of the range of the values found
		/// at the crossings. Curvature above typeThresh marks a minimum, below -typeThresh a
		/// maximum, and a magnitude under typeThresh a saddle. The returned positions are
		/// fractional or snapped indices.
		/// </summary>
		public static double[] findPeaks(double[] input, int nSmooth, double thresh, int types, double typeThresh, double minSpacing) {
			List<double> samples = new List<double>();
			List<double> vals = new List<double>();
			List<double> valsd1 = new List<double>();
			List<double> valsd2 = new List<double>();
			double[] sm = smooth(input, nSmooth);
			double[] df = derivative(sm);
			double[] zeroes = getZeroCrossings(df);
			// Values come from the raw input, but the crossing positions and second derivative
			// come from the smoothed signal.
			double[] zvals = getVals(input,zeroes);
			double[] zvalsd1 = getVals(df,zeroes);
			double[] zvalsd2 = getSecondDeriv(sm,zeroes);
			double max = double.NegativeInfinity;
			double min = double.PositiveInfinity;
			for(int i=0;i<zeroes.Length;i++) {
				if (zvals[i] > max) max = zvals[i];
				if (zvals[i] < min) min = zvals[i];
			}
			for(int i=0;i<zeroes.Length;i++) {
				if ( (types & (int)PeakTypes.additive) != 0 && zvalsd2[i] < -typeThresh ) {
					// For example, with crossing values spanning 10 to 110 and thresh 0.2, a
					// maximum must reach at least 30. In the subtractive branch a minimum must be
					// at most 90.
					if (zvals[i] >= (max-min)*thresh + min) {
						//snap to local maximum
						int ind = (int) Math.Round(zeroes[i]);
						double newSample = zeroes[i];
						double newVal = zvals[i];
						double newD1 = zvalsd1[i];
						double newD2 = zvalsd2[i];
						// Looks within nSmooth samples of the rounded crossing in the raw input
						// for a higher sample. If one is found, the reported position becomes that
						// whole index. The derivative values are kept from the crossing.
						for(int n=-nSmooth;n<=nSmooth;n++) {
							if (ind+n < 0 || ind + n >= input.Length) continue;
							if (input[ind+n] > newVal) {
								newSample = ind+n;
								newVal = input[ind+n];
							}
						}
						samples.Add(newSample);
						vals.Add(newVal);
						valsd1.Add(newD1);
						valsd2.Add(newD2);
					}
				}
				if ((types & (int)PeakTypes.subtractive) != 0 && zvalsd2[i] > typeThresh) {
					if (zvals[i] <= max - (max-min)*thresh) {
						//snap to local minimum
						int ind = (int) Math.Round(zeroes[i]);
						double newSample = zeroes[i];
						double newVal = zvals[i];
						double newD1 = zvalsd1[i];
						double newD2 = zvalsd2[i];
						for(int n=-nSmooth;n<=nSmooth;n++) {
							if (ind+n < 0 || ind + n >= input.Length) continue;
							if (input[ind+n] < newVal) {
								newSample = ind+n;
								newVal = input[ind+n];
							}
						}
						samples.Add(newSample);
						vals.Add(newVal);
						valsd1.Add(newD1);
						valsd2.Add(newD2);
					}				
				}
				if ((types & (int)PeakTypes.saddle) != 0 && Math.Abs(zvalsd2[i]) < typeThresh ) {
					samples.Add(zeroes[i]);
					vals.Add(zvals[i]);
					valsd1.Add(zvalsd1[i]);
					valsd2.Add(zvalsd2[i]);
				}
			}
			//remove peaks that lie closer together than minSpacing
			for(int i=0; i<samples.Count; i++) {
				//find adjacent peaks
				int end;
				// The loop exits with end set to 2 only when samples i and i+1 are within
				// minSpacing, so at most one neighbour is examined per pass.
				for(end = 1; i+end < samples.Count; end++) {
					if (  Math.Abs(samples[i+end-1]-samples[i+end]) > minSpacing || end > 1)
						break;
				}
				if (end > 1) {
					//keep the more extreme peak of the pair
					if (Math.Sign(valsd2[i]) == Math.Sign(valsd2[i+1])) {
						if (valsd2[i] < 0 && vals[i] > vals[i+1]) {
							samples.RemoveRange(i+1,1);
							vals.RemoveRange(i+1,1);
							valsd1.RemoveRange(i+1,1);
							valsd2.RemoveRange(i+1,1);
						} else if (valsd2[i] > 0 && vals[i] < vals[i+1]) {
							samples.RemoveRange(i+1,1);
							vals.RemoveRange(i+1,1);
							valsd1.RemoveRange(i+1,1);
							valsd2.RemoveRange(i+1,1);
						} else {
							samples.RemoveRange(i,1);
							vals.RemoveRange(i,1);
							valsd1.RemoveRange(i,1);
							valsd2.RemoveRange(i,1);
						}
					} else {
						samples.RemoveRange(i+1,1);
						vals.RemoveRange(i+1,1);
						valsd1.RemoveRange(i+1,1);
						valsd2.RemoveRange(i+1,1);						
					}
					// Stepping back re-examines the survivor against its next neighbour, which
					// removes runs of close peaks one at a time.
					i--;
				}
			}
			return samples.ToArray();
		}
	
	}
}
