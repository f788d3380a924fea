/*
 * Reads spectra from disk into a float matrix. Row 0 holds the X axis and rows 1 onward each hold
 * one spectrum's Y values. loadSPC parses a binary SPC file. A header read through SPC_Constants
 * decides whether X values are stored or generated, and then each subfile's subheader and data
 * block are read in turn from the same stream. loadCSV builds the same layout from a
 * comma-separated text file. Both report any failure in a message box and return null instead of
 * throwing.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace USBCam
{
    class CreateSPCFile
    {
        /// <summary>
        /// The header must be read first: fnpts sets the width of every row, and the header's flags
        /// and exponent byte decide how the rest of the stream is decoded. Files whose version byte
        /// is not 0x4B are rejected.
        /// </summary>
        public float[,] loadSPC(string SPCFileName)
        {
            FileStream inFile = null;
            try
            {
                inFile = File.OpenRead(SPCFileName);
                SPCHDR hdr = SPC_Constants.readSPCHDR(inFile);
                if ((hdr.fversn != 0X4B))
                {
                    throw new Exception("Unsupported SPC version.");
                }
                // One extra row is reserved at index 0 for X, so fnsub 3 and fnpts 1024 give a 4 x
                // 1024 array.
                float[,] spectra = new float[hdr.fnsub + 1, hdr.fnpts];

                #region read x columns
                // One buffer sized for fnpts 4-byte values is reused for the X block and for every
                // subfile's Y block.
                byte[] blockBytes = new byte[hdr.fnpts * 4];
                // Stored X values follow the header directly as fnpts 32-bit floats. A file that
                // flags a separate X array per subfile is rejected instead.
                if ((hdr.ftflgs & SPC_Constants.TXVALS) != 0)
                {
                    if ((hdr.ftflgs & SPC_Constants.TXYXYS) != 0)
                    {
                        throw new Exception("Unique X Arrays not supported for SPC read in.");
                    }
                    else
                    {
                        inFile.Read(blockBytes, 0, blockBytes.Length);
                        for (int j = 0; j < spectra.GetLength(1); j++)
                        {
                            spectra[0, j] = BitConverter.ToSingle(blockBytes, j * 4);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < spectra.GetLength(1); j++)
                    {
                        // Without stored X values, X is spaced evenly from ffirst to flast. With
                        // ffirst 400, flast 700 and fnpts 301 the step is 1, so column 10 gets
                        // 410.
                        spectra[0, j] = (float)(hdr.ffirst + j * (hdr.flast - hdr.ffirst) / (hdr.fnpts - 1));
                    }
                }
                #endregion

                SUBHDR sub;
                // An exponent byte of 0x80 makes Y values read as raw 32-bit floats. In every
                // branch each subfile's subheader is consumed before its data so the stream stays
                // aligned.
                if (hdr.fexp == 0x80)
                {
                    for (int i = 0; i < hdr.fnsub; i++)
                    {
                        sub = SPC_Constants.readSUBHDR(inFile);
                        inFile.Read(blockBytes, 0, blockBytes.Length);
                        for (int j = 0; j < spectra.GetLength(1); j++)
                        {
                            spectra[i + 1, j] = BitConverter.ToSingle(blockBytes, j * 4);
                        }
                    }
                }
                else if ((hdr.ftflgs & SPC_Constants.TSPREC) != 0)
                {
                    for (int i = 0; i < hdr.fnsub; i++)
                    {
                        sub = SPC_Constants.readSUBHDR(inFile);
                        // With the 16-bit flag only half the buffer is filled, with fnpts 2-byte
                        // values, each scaled by 2^subexp / 2^16. A subexp of 16 leaves a stored
                        // 100 as 100.
                        inFile.Read(blockBytes, 0, blockBytes.Length / 2);
                        for (int j = 0; j < spectra.GetLength(1); j++)
                        {
                            spectra[i + 1, j] = (float)(Math.Pow(2, sub.subexp) * BitConverter.ToInt16(blockBytes, j * 2) / Math.Pow(2, 16));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < hdr.fnsub; i++)
                    {
                        sub = SPC_Constants.readSUBHDR(inFile);
                        inFile.Read(blockBytes, 0, blockBytes.Length);
                        for (int j = 0; j < spectra.GetLength(1); j++)
                        {
                            // In the default case, 32-bit integers are scaled by 2^subexp / 2^32,
                            // so a subexp of 1 turns 2^31 into 1.
                            spectra[i + 1, j] = (float)(Math.Pow(2, sub.subexp) * BitConverter.ToInt32(blockBytes, j * 4) / Math.Pow(2, 32));
                        }
                    }
                }
                inFile.Close();
                inFile.Dispose();
                return spectra;
            }
            catch (Exception e)
            {
                // Any failure, including the version and X-array checks above, ends here, so
                // callers must handle a null result.
                MessageBox.Show("Error loading SPC file: " + e.Message);
                return null;
            }
            finally
            {
                // The file is released on every path, a failed read included.
                if (inFile != null)
                    inFile.Dispose();
            }
        }

        public float[,] loadCSV(string CSVFileName)
        {
            try
            {
                // The whole file is read into memory. The line at index 8 is taken as the X row,
                // so the file needs at least nine lines.
                string[] csvLines = File.ReadAllLines(CSVFileName);
                string[] csvFields = csvLines[8].Split(",".ToCharArray());
                // startIndex lands on the line after the first empty line, so an empty line at
                // index 10 makes data start at 11. With no empty line it equals the line count and
                // only the X row is filled.
                int startIndex = 0;
                for (; startIndex < csvLines.Length; startIndex++)
                {
                    if (csvLines[startIndex].Length == 0)
                    {
                        startIndex++;
                        break;
                    }
                }
                // There is one X row plus one row per line from startIndex to the end, and the
                // column count comes from the field count of the X row.
                float[,] spectra = new float[csvLines.Length - startIndex + 1, csvFields.Length];
                for (int i = 0; i < csvFields.Length; i++)
                {
                    spectra[0, i] = float.Parse(csvFields[i]);
                }
                for (int i = startIndex; i < csvLines.Length; i++)
                {
                    csvFields = csvLines[i].Split(",".ToCharArray());
                    // Each data line's fields fill columns from 0 up to its field count minus one.
                    // Parsing follows the current culture.
                    for (int j = 0; j < csvFields.Length - 1; j++)
                    {
                        spectra[i - startIndex + 1, j] = float.Parse(csvFields[j]);
                    }
                }
                return spectra;
            }
            catch(Exception e)
            {
                MessageBox.Show("Error loading CSV file: " + e);
                return null;
            }
        }
    }
}
