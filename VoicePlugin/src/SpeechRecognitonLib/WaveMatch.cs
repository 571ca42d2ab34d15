/*
 * Turns 16-bit WAV recordings into compact spectral patterns and scores how alike two patterns
 * are. Audio is read in 8192-byte frames, and frames with no positive sample are trimmed from both
 * ends. Each frame is then divided by its RMS, run through an in-place radix-2 FFT, trimmed and
 * averaged down to numberOfRegionsWith bands. CompareData turns two such frame lists into an
 * inaccuracy between 0 and 1; StartCalibration uses it over every pair of loaded files to search
 * for a similarity threshold, and IsDetected uses it to decide a match. The public static region
 * fields and lastDetectionTime are shared by every caller, and the rest of the class converts
 * samples back to PCM or WAV bytes and saves frame lists in a small binary format.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NAudio.Wave;
using VoicePatterWrapper = DorviVio.ZScript.VoicePatterWrapper;
using ZReducedPattern = DorviVio.ZScript.ScriptEnginePlaceholder.ZVoicePatternCommand.ZPattern.ZReducedPattern;
using ISSPlugin;

namespace SpeechRecognitonLib
{		
	// As too much prep work is involved in recognition, the code is static to avoid
	// unnecessary creation of classes (GC overhead, JIT overhead)
	public static class WaveMatch
	{
		public const string searchPattern = "*.wav";
		/// <summary>
		/// Matches the names that MakeDebugRecordingFileName produces.
		/// </summary>
		public const string searchPattern2 = "*.wav.rec";
		/// <summary>
		/// Each frame is 8192 bytes, which LoadWavData turns into 4096 16-bit samples; that
		/// power-of-two length is what FFT needs, and LoadData also walks its start offsets up to
		/// this size.
		/// </summary>
		public const int DefaultBytesPerFrame = 1024*8;
		public const int NumberOfDetectionsPerFrame = 8;
		public const double DefaultNoiseThreashold = 1.4;
		/// <summary>
		/// Frames with no value above this are trimmed from both ends by NormalizeAndRemoveNoise,
		/// and it is also the low end of the calibration threshold search.
		/// </summary>
		public const double AbsoluteNoiseValue = 0.0;
		public const int minFramesForNonNoise = 6;
		public const int maxPatternLenght = 100;
		private const int minTranformedDataLenght = 1;

		/// <summary>
		/// With the next two fields this sets ReduceFrame's band layout: with 10, 307 and 32, each
		/// band averages 9 spectrum values taken from positions 10 to 297. The fields are public
		/// and mutable, and changing them changes the length or meaning of every later reduced
		/// frame, so patterns made with other values no longer line up.
		/// </summary>
		public static int regionWidhtFrom = 10;
		public static int regionWidhtTo = 307;
		public static int numberOfRegionsWith = 32;
		/// <summary>
		/// Stays DateTime.MinValue until IsDetected first reports a match, and is shared by all
		/// callers because the class is static.
		/// </summary>
		private static DateTime lastDetectionTime = DateTime.MinValue;

		private const double levelComparedToRms = 3000;

		/// <summary>
		/// Scores every ordered pair of loaded files, each file against itself included, as 1 minus
		/// the smallest inaccuracy between any of their reduced patterns, so a similarity of 1
		/// means an exact match. It then bisects for a threshold between AbsoluteNoiseValue and 1,
		/// prints the share of pairs that threshold classifies correctly and returns the threshold.
		/// </summary>
		public static double StartCalibration(Dictionary<string,List<VoicePatterWrapper.FFTFile>> fileContents)
		{
			Dictionary<VoicePatterWrapper.Pair,double> comparisons = new Dictionary<VoicePatterWrapper.Pair,double>();
			int count = 0;
			foreach (string firstKey in fileContents.Keys) {
				foreach (VoicePatterWrapper.FFTFile file1 in fileContents[firstKey]) {
					foreach (string secondKey in fileContents.Keys) {
						foreach (VoicePatterWrapper.FFTFile file2 in fileContents[secondKey]) {
							// Starts at the worst score, so a pair where either file has no
							// patterns ends with similarity 0.
							double bestMatchPercent = 1;

							foreach (ZReducedPattern pattern1 in file1.ReducedContents) {
								foreach (ZReducedPattern pattern2 in file2.ReducedContents) {
									double inaccuracy = CompareData (pattern1.Item, pattern2.Item);
									if (inaccuracy < bestMatchPercent) {
										bestMatchPercent = inaccuracy;
									}
								}
							}
							comparisons.Add (new VoicePatterWrapper.Pair (new KeyValuePair<VoicePatterWrapper.FFTFile, VoicePatterWrapper.FFTFile> (file1, file2)), 1 - bestMatchPercent);
							Math.Pow (fileContents.Keys.Count * fileContents [firstKey].Count, 2);
							count++;
						}
					}
				}
			}
			double resultThreashold = FindThreashold(comparisons, AbsoluteNoiseValue, 1);

			int errors = CalculateNumberOfErrors(comparisons, resultThreashold);
			// With no files, count is 0 and (double)0 / 0 is NaN, which is what gets printed.
			double resultPercent = 1 - ((double)errors / count);
			Console.WriteLine ("Percentages good after calibration {0}", resultPercent*100);
			return resultThreashold;
		}

		/// <summary>
		/// Bisects the interval for a similarity cut-off, scoring only its two ends: if the lower
		/// end misclassifies more pairs the next call keeps the upper half, otherwise the lower
		/// half, and the upper end of the final interval is returned. Starting from 0 and 1, fewer
		/// errors at 1 than at 0 moves the next call to [0.5, 1].
		/// </summary>
		private static double FindThreashold(Dictionary<VoicePatterWrapper.Pair, double> comparisons,
		                                     double threasholdMin, 
		                                     double threasholdMax)
		{
			// The interval halves on every call, so this ends after at most about a thousand steps,
			// once no double lies strictly between the two ends.
			if (threasholdMax - threasholdMin < double.Epsilon) {
				return threasholdMax;
			}

			double resultThreashold = (threasholdMin + threasholdMax) / 2;
			// Once the midpoint rounds onto one of the ends, the interval cannot shrink any
			// further, so the search stops here.
			if (resultThreashold <= threasholdMin || resultThreashold >= threasholdMax) {
				return threasholdMax;
			}
			double errorsMin = CalculateNumberOfErrors(comparisons, threasholdMin);
			double errorsMax = CalculateNumberOfErrors(comparisons, threasholdMax);

			if (errorsMin > errorsMax) {
				return FindThreashold(comparisons, resultThreashold, threasholdMax);
			}
			return FindThreashold(comparisons, threasholdMin, resultThreashold);
		}


		/// <summary>
		/// Counts the pairs the threshold gets wrong: files with equal Folder values whose
		/// similarity is below it, or files with different Folder values whose similarity is above
		/// it. A similarity exactly equal to the threshold is never an error.
		/// </summary>
		private static int CalculateNumberOfErrors(Dictionary<VoicePatterWrapper.Pair, double> comparisons, double threasholdCheck)
		{
			int errorsWhenEqual = 0;
			int errorsWhenDifferent = 0;

			foreach (VoicePatterWrapper.Pair pair  in comparisons.Keys) {
				KeyValuePair<VoicePatterWrapper.FFTFile,VoicePatterWrapper.FFTFile> files = pair.Pair1;
				if (files.Key.Folder == pair.Pair1.Value.Folder) {
					double rezultPercentSame = comparisons [pair];
					if (rezultPercentSame < threasholdCheck) {
						errorsWhenEqual++;
					}
				} else {
					double resultPercentDifferent = comparisons [pair];
					if (resultPercentDifferent > threasholdCheck) {
						errorsWhenDifferent++;
					}					
				}
			}
			return errorsWhenEqual + errorsWhenDifferent;
		}

		/// <summary>
		/// Builds eight versions of the same recording, each starting 1024 bytes (512 samples)
		/// later than the one before, at offsets 0 to 7168, so frame boundaries fall at different
		/// points in the sound. The stream is rewound before each pass, so it must be seekable.
		/// </summary>
		public static List<ZReducedPattern> LoadData(Stream stream) {
			int minimumBytes = 1024;
			List<ZReducedPattern> reducedPatterns = new List<ZReducedPattern>();

			bool isComparing = false;
			if (isComparing) {
				stream.Seek (0, SeekOrigin.Begin);
				LoadSingleReducedPattern(stream, reducedPatterns, 0);
			} else {
				for (int i = 0; i < DefaultBytesPerFrame; i += minimumBytes) {
					stream.Seek (0, SeekOrigin.Begin);
					LoadSingleReducedPattern (stream, reducedPatterns, i);
				}
			}
			return reducedPatterns;
		}

		/// <summary>
		/// Each version is trimmed of silent end frames before being wrapped, but not transformed;
		/// LoadAndTransform does that afterwards.
		/// </summary>
		private static void LoadSingleReducedPattern(Stream stream, List<ZReducedPattern> reducedPatterns, int skip)
		{
			List<double[]> contents = LoadWavData (stream, skip);
			contents = NormalizeAndRemoveNoise(contents);
			ZReducedPattern reducedPattern = new ZReducedPattern (contents);
			reducedPatterns.Add(reducedPattern);
		}

		private static List<double> FindAllRMS(List<double[]> data)
		{
			List<double> rms = new List<double> ();
			foreach (double[] frame in data) {
				rms.Add(CalculateFrameRMS(frame));
			}
			return rms;
		}

		public static string MakeDebugRecordingFileName(string p)
		{
			const string debugFilenameExtension = ".rec";
			return p + debugFilenameExtension;
		}

		/// <summary>
		/// Each immediate subfolder of startFolder becomes a key holding its files that match
		/// pattern. Files lying directly in startFolder are not read, and a subfolder with no
		/// matches still gets an empty list. The number handed to each file counts up across all
		/// folders, so it is unique within one call.
		/// </summary>
		public static Dictionary<string,List<VoicePatterWrapper.FFTFile>> FindAllFiles(string startFolder, string pattern)
		{
			Dictionary<string,List<VoicePatterWrapper.FFTFile>> fileContents = new Dictionary<string, List<VoicePatterWrapper.FFTFile>> ();
			int fftNumber = 0;
			foreach (string folder in Directory.GetDirectories(startFolder)) {
				List<VoicePatterWrapper.FFTFile> contents = new List<VoicePatterWrapper.FFTFile> ();
				foreach (string file in Directory.GetFiles (folder, pattern)) {
					VoicePatterWrapper.FFTFile fft = NewFFT(fftNumber, folder, file);
					fftNumber++;
					contents.Add (fft);

				}
				fileContents.Add(folder,contents);
			}
			return fileContents;
		}


		/// <summary>
		/// Reads the file twice through one stream: once as trimmed raw sample frames, and once,
		/// via LoadAndTransform, as eight shifted and reduced spectral patterns. LoadData seeks
		/// back to the start before each pass, so the position left by the first read does not
		/// matter.
		/// </summary>
		public static VoicePatterWrapper.FFTFile NewFFT(int nr, string folder, string file)
		{
			VoicePatterWrapper.FFTFile fft = null;
			using (Stream fileStream = new FileStream (file, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				List<double[]> contents = LoadWavData (fileStream,0);
				contents = NormalizeAndRemoveNoise(contents);
				fft = new  VoicePatterWrapper.FFTFile(file, contents, LoadAndTransform (fileStream), folder, nr);
				Console.WriteLine ("Loaded {0}",fft.GetShortFolderFile());
			}
			return fft;
		}

		public static void FindMaxFrame(double[] freq, string name)
		{
		}

		public static void FindMax(List<double[]> contents, string name)
		{
			for (int i = 0; i < contents.Count; i++) {
				double[] frame = contents [i];
				FindMaxFrame (frame, name);
			}
		}

		/// <summary>
		/// Parses the WAV header, discards skipBytes bytes of audio, then converts 8192-byte blocks
		/// until a read comes back short. skipBytes must not exceed the 8192-byte buffer, and if
		/// the skip read returns fewer bytes the result is empty. Every block, the final short one
		/// included, is converted from the whole buffer, so each frame has 4096 values.
		/// </summary>
		public static List<double[]> LoadWavData(Stream fileStream, int skipBytes)
		{
			using (WaveFileReader reader = new WaveFileReader(fileStream)) {
				List<double[]> result = new List<double[]>();
				byte[] bytes = new byte[DefaultBytesPerFrame];
				int frame = bytes.Length;
				if (reader.Read (bytes, 0, skipBytes) != skipBytes) {
					return result;
				}
				do {
					frame = reader.Read(bytes, 0, (int)bytes.Length);
					result.Add (ConvertWave (bytes));
				} while (frame == bytes.Length);
				return result;
			}
		}

		/// <summary>
		/// Yields one pattern per LoadData start offset, each a list of reduced rows of
		/// numberOfRegionsWith values.
		/// </summary>
		public static List<ZReducedPattern> LoadAndTransform(Stream fileStream)
		{
			List<ZReducedPattern> reducedPatterns = LoadData (fileStream);
			List<ZReducedPattern> finalPatterns = new List<ZReducedPattern> ();
			foreach (ZReducedPattern pattern in reducedPatterns) {
				List<double[]> transformed = TransformData (pattern.Item);
				finalPatterns.Add(new ZReducedPattern(transformed));
			}

			return finalPatterns;
		}

		public static List<double[]> TransformData(List<double[]> data)
		{
			List<double[]> transformedData = new List<double[]>();
			foreach (double[] line in data) {
				double[] transformedLine = FullProcessFrame (line);
				transformedData.Add (transformedLine);
			}
			return transformedData;
		}

		/// <summary>
		/// Normalising keeps the frame length, so the FFT still receives 4096 samples, and
		/// ReduceFrame's positions refer to the trimmed magnitude array that FourierTransform
		/// returns.
		/// </summary>
		public static double[] FullProcessFrame(double[] frame)
		{
			double[] normalizedLine = FindLevelAndNormalize (frame);
			double[] transformLine = FourierTransform (normalizedLine);
			double[] reducedLine = ReduceFrame (transformLine);
			return reducedLine;
		}

		/// <summary>
		/// RemoveNoise hands back the same list, so the change here comes from TruncateData, which
		/// drops leading and trailing frames with no value above AbsoluteNoiseValue; silent frames
		/// inside the recording stay.
		/// </summary>
		public static List<double[]> NormalizeAndRemoveNoise(List<double[]> converted)
		{
			List<double[]> noiseRemovedData = RemoveNoise (converted, DefaultNoiseThreashold);
			List<double[]> truncatedData = TruncateData(noiseRemovedData, WaveMatch.AbsoluteNoiseValue);

			return truncatedData;
		}

		public static List<ZReducedPattern> LoadAndProcess(Stream fileStream)
		{
			return LoadAndTransform (fileStream);
		}

		/// <summary>
		/// Wraps raw PCM bytes in a WAV container of the given format. The writer is closed before
		/// the bytes are read out, so the header's length fields have already been written when the
		/// buffer is taken through GetMS.
		/// </summary>
		public static byte[] AddWaveHeader(byte[] outStream, WaveFormat wf)
		{
			using (NoCloseMS ms = new NoCloseMS ()) {
				using (WaveFileWriter wfw = new WaveFileWriter (ms, wf)) {
					wfw.WriteData (outStream, 0, outStream.Length);
					wfw.Close ();
				}
				return ms.GetMS ().ToArray ();
			}
		}

		public static List<double[]> RemoveNoise(List<double[]> pattern, double noiseThreashold)
		{
			return pattern;
		}

		/// <summary>
		/// Takes the mean of every value in all frames and pushes it upward by the threshold: with
		/// 1.4, a mean of 10 gives 14 and a mean of -10 gives about -7.14. With no values the mean
		/// is 0.0 / 0, which is NaN.
		/// </summary>
		public static double CalculateNoiseAbsoluteValue(List<double[]> pattern, double noiseThreashold)
		{
			double total = 0;
			int length = 0;
			foreach (double[] arr in pattern) {
				length += arr.Length;
				foreach (double value in arr) {
					total += value;
				}
			}
			double averageValue = total / length;
			if (averageValue < 0) {
				return averageValue * (1 / noiseThreashold);
			}
			return averageValue * (noiseThreashold);
		}

		/// <summary>
		/// Reverses LoadWavData's conversion: every value becomes two bytes of a clamped 16-bit
		/// sample, with frames written back to back.
		/// </summary>
		public static byte[] ConvertWave(List<double[]> frames)
		{
			MemoryStream ms = new MemoryStream ();
			foreach (double[] arr in frames) {
				WriteOutFrame(ms, arr);
			}
			return ms.ToArray();
		}

		private static void WriteOutFrame(MemoryStream stream, double[] arr)
		{
			foreach (double item in arr) {
				short iVal = ConvertInt16WithBounds (item);
				byte[] outBuff = BitConverter.GetBytes (iVal);
				stream.Write (outBuff, 0, outBuff.Length);
			}
		}
	 
		/// <summary>
		/// Values at or beyond the 16-bit range are clamped; others go through Convert.ToInt16,
		/// which rounds to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5 becomes
		/// 4. NaN fails both comparisons and reaches Convert.ToInt16, which throws.
		/// </summary>
		private static short ConvertInt16WithBounds (double val)
		{
			if (val >= 32767)
				return 32767;
			if (val < -32768)
				return -32768;
			return Convert.ToInt16 (val);
		}

		/// <summary>
		/// Reads the buffer as consecutive 16-bit samples in the machine's byte order, one double
		/// per two bytes. The length must be even: with an odd length the last read needs a byte
		/// past the end and throws.
		/// </summary>
		public static double[] ConvertWave(byte[] buff)
		{
			byte[] wavBuffer = buff;
			int intValue = 0;
			double[] outBuff = new double[wavBuffer.Length / 2];
			for(int i = 0; i < wavBuffer.Length; i += 2){
				outBuff[intValue] = BitConverter.ToInt16(wavBuffer, i);
				intValue++;
			}
			return outBuff;
		}

		/// <summary>
		/// Direct O(n²) transform evaluated at data.Length frequencies, starting at lowF and
		/// stepping by (highF - lowF) / data.Length, in cycles per sample, with sample index zero
		/// as the time origin. Real, imaginary and magnitude outputs are divided by the length, and
		/// angles are in degrees.
		/// </summary>
		public static void DFT(double[] data, out double[] realOut, out double[] imagOut,
			out double[] angleOut, out double[] magnitude, int zero, double lowF, double highF)
		{
			double pi = Math.PI;
			int length = data.Length;
			magnitude = new double[length];
			realOut = new double[length];
			imagOut = new double[length];
			angleOut = new double[length];
			double freqInterval = (highF - lowF) / data.Length;
			int returnCount = length;
			for (int rFreq = 0; rFreq < returnCount; rFreq++)
			{
				double freq = lowF + rFreq * freqInterval;
				double resultR = 0;
				double resultI = 0;
				double angle;
				for (int i = 0; i < length; i++)
				{
					resultR += data[i] * Math.Cos(2.0 * pi * freq * (i - zero));
					resultI += data[i] * Math.Sin(2.0 * pi * freq * (i - zero));
				}
				realOut[rFreq] = resultR / length;
				imagOut[rFreq] = resultI / length;
				magnitude[rFreq] = Math.Sqrt(resultR * resultR + resultI * resultI) / length;

				if (resultI == 0 && resultR == 0)
				{
					angle = 0;
				}
				else
				{
					angle = Math.Atan(resultI / resultR) * 180.0 / pi;
				}


				// Atan alone only covers -90 to 90 degrees, so results with a negative real part
				// are moved into the correct half-plane: real -1, imaginary 1 gives -45 + 180 =
				// 135, and real -1, imaginary -1 gives 45 - 180 = -135.
				if (resultR < 0 && resultI == 0)
				{
					angle = 180;
				}
				else if (resultR < 0 && resultI == -0) // let's hope this never happens
				{
					angle = -180;
				}
				else if (resultR < 0 && resultI > 0)
				{
					angle += 180;
				}
				else if (resultR < 0 && resultI < 0)
				{
					angle += -180;
				}


				angleOut[rFreq] = angle;
			}
		}

		/// <summary>
		/// Performs a FFT operation on the input array.
		/// </summary>
		/// <param name="data">Must be the length of power of two.</param>
		public static void FFT(double[] data, out double[] realOut, out double[] imagOut,
			out double[] angleOut, out double[] magnitude)
		{

			double pi = Math.PI;
			int length = data.Length;
			realOut = new double[length];
			imagOut = new double[length];
			angleOut = new double[length];
			magnitude = new double[length];

			// Only the real part is loaded; the imaginary array stays at its zero default, so the
			// input is treated as a real signal.
			Array.Copy(data, 0, realOut, 0, length);

			complexToComplexFFT(1, length, realOut, imagOut);

			for (int i = 0; i < length; i++)
			{


				// Only the magnitude is divided by length; realOut and imagOut keep the unscaled
				// transform.
				magnitude[i] = Math.Sqrt(realOut[i] * realOut[i] + imagOut[i] * imagOut[i]) / length;
				if (imagOut[i] == 0 && realOut[i] == 0)
				{
					angleOut[i] = 0;
				}
				else
				{
					angleOut[i] = Math.Atan(imagOut[i] / realOut[i]) * 180.0 / pi;

				}
				// Applies the same quadrant correction as DFT.
				if (realOut[i] < 0 && imagOut[i] == 0)
				{
					angleOut[i] = 180;
				}
				else
				{
					if (realOut[i] < 0 && imagOut[i] == -0) // let's hope this never happens
					{
						angleOut[i] = -180;
					}
					else
					{
						if (realOut[i] < 0 && imagOut[i] > 0)
						{
							angleOut[i] += 180;
						}
						else
						{
							if (realOut[i] < 0 && imagOut[i] < 0)
							{
								angleOut[i] += -180;
							}
						}
					}
				}
			}


		}

		/// <summary>
		/// Transforms len complex values held in real and imag in place. The first loop reorders
		/// them into bit-reversed index order. Each pass of the second loop then combines blocks of
		/// size mmax (1, 2, 4, ...) using the twiddle angle sign * pi * m / mmax. For real input
		/// the magnitudes are the same for either sign, and no scaling is applied.
		/// </summary>
		public static void complexToComplexFFT(int sign, int len, double[] real, double[] imag)
		{
			double scale = (sign > 0) ? 1 : 1;
			int i, j;
			for (i = j = 0; i < len; i++)
			{
				if (j >= i)
				{
					double tempr =   real[j]*scale   ;
					double tempi =  imag[j]*scale;
					real[j] = real[i] * scale;
					imag[j] = imag[i] * scale ;
					real[i] = tempr;
					imag[i] = tempi;
				}
				// Advances j to the bit-reversed successor of i by clearing set high bits from the
				// top, then setting the first clear one; for len 8, j runs 0, 4, 2, 6, 1, 5, 3, 7,
				// and each pair is swapped only once.
				int m = len >> 1;
				while (m >= 1 && j >= m)
				{
					j -= m;
					m >>= 1;
				}
				j += m;
			}
			for (int mmax = 1, istep = 2 * mmax; mmax < len; mmax = istep, istep = 2 * mmax)
			{
				double th = sign * Math.PI / mmax;
				for (int m = 0; m < mmax; m++)
				{
					double w = m * th;
					double wr = Math.Cos(w);
					double wi = Math.Sin(w);
					// In each butterfly, element j = i + mmax is rotated by the twiddle factor,
					// then subtracted from and added to element i.
					for (i = m, j = 0; i < len; i += istep)
					{
						j = i + mmax;
						double tempr = wr * real[j] - wi * imag[j];
						double tempi = wr * imag[j] + wi * real[j];
						real[j] = real[i] - tempr;
						imag[j] = imag[i] - tempi;
						real[i] += tempr;
						imag[i] += tempi;
					}
				}
			}
		}

		/// <summary>
		/// Keeps FFT magnitudes from bin 20 to bin length - 21, dropping 20 bins at each end, so a
		/// 4096-sample frame gives 4056 values. A frame shorter than 40 samples makes the array
		/// length negative, and the allocation throws.
		/// </summary>
		public static double[] FourierTransform(double[] _waveLeft)
		{
			double[] realOut, imagOut, angleOut, magnitude;
			FFT(_waveLeft, out realOut, out imagOut, out angleOut, out magnitude);
			double[] result = new double[magnitude.Length-40];
			System.Array.Copy (magnitude, 20, result, 0, result.Length);
			return result;
		}

		private static int Log2(int n)
		{
			int num = 0;
			while (n > 0)
			{
				num++;
				n = n >> 1;
			}
			return num;
		}

		public static List<double[]> ReduceData(List<double[]> recordedData, int fromIndexWidth, int toIndexWidth)
		{
			List<double[]> reducedData = new List<double[]>();
			int regionWith = toIndexWidth - fromIndexWidth;
			int encountert = (int)Math.Floor((float)regionWith / numberOfRegionsWith);
			toIndexWidth = fromIndexWidth + numberOfRegionsWith * encountert;
			regionWith = toIndexWidth - fromIndexWidth;
			for (int i = 0; i < recordedData.Count; i++)  
			{
				double[] reducedRegion = ReduceFrame(recordedData[i]);
				reducedData.Add(reducedRegion);
			}
			return reducedData;
		}

		/// <summary>
		/// With the defaults, the width is 297, and 297 / 32 floored gives 9 values per band; the
		/// adjusted end is 10 + 9 * 32 = 298, so positions 298 to 306 are never used. With more
		/// bands than positions, the result is 0 and the end equals regionWidhtFrom.
		/// </summary>
		private static int getNumberOfItemsInRegion(out int adjustedRegionWidhtTo)
		{
			int regionWith = regionWidhtTo - regionWidhtFrom;
			int itemsPerOneRegionWith = (int)Math.Floor((float)regionWith / numberOfRegionsWith);
			adjustedRegionWidhtTo = regionWidhtFrom + itemsPerOneRegionWith * numberOfRegionsWith;
			return itemsPerOneRegionWith;
		}

		/// <summary>
		/// Averages runs of itemsPerOneRegionWith consecutive values into bands. With the defaults,
		/// band 0 is positions 10 to 18 and band 31 is 289 to 297; on FourierTransform output,
		/// position 10 is FFT bin 30. Positions past the input's end count as 0 with the same
		/// divisor, and with 0 values per band the loop never runs and all bands stay 0.
		/// </summary>
		public static double[] ReduceFrame(double[] reduceWhat)
		{
			int adjustedRegionWidhtTo;
			int itemsPerOneRegionWith = getNumberOfItemsInRegion (out adjustedRegionWidhtTo);
			double[] reducedRegion = new double[numberOfRegionsWith];
			double cumulative = 0;
			for (int i = regionWidhtFrom; i <= adjustedRegionWidhtTo - 1; i++)
			{
				double val;
				if (i < reduceWhat.Length)  //default region distance lenght 307
				{
					val = reduceWhat[i];
					cumulative += val / itemsPerOneRegionWith;
				}
				int index = i - regionWidhtFrom;//(your index start)
				// A band closes on its last position: with 9 values per band this fires at index
				// 8, 17, 26 and so on, writing slot index / 9.
				if ((index + 1) % itemsPerOneRegionWith == 0)
				{
					int fl = (int)Math.Floor((float)index / itemsPerOneRegionWith);
					reducedRegion[fl] = cumulative;
					cumulative = 0;
				}
			}
			return reducedRegion;
		}

		/// <summary>
		/// Keeps frames from the first to the last one holding a value above minValue, and the kept
		/// rows are shared with the input. If no frame qualifies, or the input is empty, the start
		/// passes the end and GetRange returns an empty list.
		/// </summary>
		public static List<double[]> TruncateData(List<double[]> reducedData, double minValue)
		{
			int firstValidFrame = 0;
			int lastValidFrame = reducedData.Count - 1;
			while (firstValidFrame <= lastValidFrame && IsEmptyRow(reducedData [firstValidFrame], minValue)) {
				firstValidFrame ++;
			}
			while (firstValidFrame <= lastValidFrame && IsEmptyRow (reducedData [lastValidFrame], minValue)) {
				lastValidFrame --;
			}
			return reducedData.GetRange (firstValidFrame, lastValidFrame - firstValidFrame + 1);
		}

		/// <summary>
		/// An empty array, or one holding only NaN or values not above minValue, counts as empty.
		/// </summary>
		private static bool IsEmptyRow(double[] reducedData, double minValue)
		{
			for (int i = 0; i < reducedData.Length; i++)
			{
				if (reducedData[i] > minValue)
				{
					return false;
				}
			}
			return true;
		}

		public static DateTime LastDetectionTime
		{
			get
			{
				return lastDetectionTime;
			}
		}

		/// <summary>
		/// Reports a match only on the one frame equal to minimumFrame + frameDetection, and only
		/// if the accuracy strictly exceeds detectionPercent: a minInaccuracy of 0.15 gives 85,
		/// which passes 80 but not 85. A match records the local time in lastDetectionTime.
		/// </summary>
		public static bool IsDetected(int currentFrame, int minimumFrame, int frameDetection, double minInaccuracy, double detectionPercent)
		{
			if (currentFrame == minimumFrame + frameDetection)
			{
				if (InaccuracyToAccuracyPercent(minInaccuracy) > detectionPercent)
				{
					lastDetectionTime = DateTime.Now;
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Maps an inaccuracy of 0 to 100 and 1 to 0; CompareData results stay in that range.
		/// </summary>
		public static double InaccuracyToAccuracyPercent(double inaccuracy)
		{
			double toPercent = 1 - inaccuracy;
			double brackets = toPercent * 100;
			return brackets;
		}

		private static void AddAllValuesToReducedRegion(List<double[]> recordedData, int fromIndexWidth, int toIndexWidth, int itemsPerOneRegionWith, double[] reducedRegion, int i, double minValue)
		{
			double[] row = recordedData[i];
			double cumulativeSoFar = 0;
			for (int j = fromIndexWidth; j <= toIndexWidth - 1; j++)
			{
				double val;
				if (j < row.Length)  //default region distance lenght 307
				{
					val = RemoveNoise(row[j], minValue);
					if (val > cumulativeSoFar)
					{
						cumulativeSoFar = val;
					}
				}
				int index = j - fromIndexWidth;//(your index start)
				if ((index + 1) % itemsPerOneRegionWith == 0)
				{
					int destinationIndex = (int)Math.Floor((float)index / itemsPerOneRegionWith);
					reducedRegion[destinationIndex] = cumulativeSoFar;
					cumulativeSoFar = 0;
				}
			}
		}

		/// <summary>
		/// Clips values below minValue to 0; CompareData's two-argument form passes
		/// Double.MinValue, so finite values pass unchanged.
		/// </summary>
		private static double RemoveNoise(double p, double minValue)
		{
			if (p < minValue)
			{
				return 0;
			}
			return p;
		}

		public static double CompareData(List<double[]> reducedRecordedData, List<double[]> reducedRecognitionData)
		{
			return CompareData(reducedRecordedData, reducedRecognitionData, Double.MinValue);
		}

		/// <summary>
		/// Compares frame i of the shorter list with frame i of the longer one, position by
		/// position and without time alignment, ignoring the longer list's extra frames. Each row
		/// of the longer list must be at least as long as its counterpart, or indexing throws. The
		/// result is the sum of absolute differences over the sum of absolute values: [3, 1]
		/// against [1, 1] gives 2 / 6, about 0.33. If both sides are all zero or the shorter list
		/// is empty, the result is 1, the worst score.
		/// </summary>
		public static double CompareData(List<double[]> reducedRecordedData, List<double[]> reducedRecognitionData, double noiseLevel)
		{
			
			if (reducedRecognitionData.Count < reducedRecordedData.Count)
			{
				List<double[]> temp = reducedRecognitionData;
				reducedRecognitionData = reducedRecordedData;
				reducedRecordedData = temp;
			}
			double absoluteSum = 0;
			double inaccuracy = 0;

			for (int i = 0; i < reducedRecordedData.Count; i++)
			{
				double[] recordedDataLine = reducedRecordedData[i];
				for (int j = 0; j < recordedDataLine.Length; j++)
				{ 
					inaccuracy += FindMinimumInaccuracy(recordedDataLine, reducedRecognitionData, i, j, noiseLevel);
					absoluteSum += Math.Abs(recordedDataLine[j]) + Math.Abs(reducedRecognitionData[i][j]);
				}
			}
			if (absoluteSum <= 0)
				return 1;
			return inaccuracy / absoluteSum;
		}

		/// <summary>
		/// With a single candidate, this is just the clipped absolute difference of the two values;
		/// a NaN difference fails the comparison and leaves Double.MaxValue.
		/// </summary>
		private static double FindMinimumInaccuracy(double[] recordedDataLine, List<double[]> reducedRecognitionData, int i, int j, double noiseLevel)
		{
			double inaccuracy = Double.MaxValue;
			CheckInaccuracy(recordedDataLine[j], reducedRecognitionData[i][j], ref inaccuracy, noiseLevel);
			return inaccuracy;
		}

		private static void CheckInaccuracy(double value1, double value2, ref double inaccuracy, double noiseLevel)
		{
			double diff = Math.Abs(RemoveNoise(value1, noiseLevel) - RemoveNoise(value2, noiseLevel));
			if (diff < inaccuracy) {
				inaccuracy = diff;
			}
		}

		/// <summary>
		/// Reads SaveContents' format: an Int32 frame count, then for each frame an Int32 length
		/// followed by that many doubles. A negative count returns null and a negative length gives
		/// a null row, matching the -1 markers. A file that ends early makes BinaryReader throw
		/// EndOfStreamException.
		/// </summary>
		public static List<double[]> LoadContents(string file)
		{
			using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				int count = reader.ReadInt32();
				if (count < 0)
				{
					return null;
				}
				List<double[]> contents = new List<double[]>();
				for (int i = 0; i < count; i++)
				{
					int lineLength = reader.ReadInt32();
					double[] line = null;
					if (lineLength >= 0)
					{
						line = new double[lineLength];
						for (int j = 0; j < lineLength; j++)
						{
							line[j] = reader.ReadDouble();
						}
					}
					contents.Add(line);
				}
				return contents;
			}
		}

		/// <summary>
		/// Writes -1 as the count for a null list and as the length for a null row, so LoadContents
		/// restores both as null; FileMode.Create replaces any existing file.
		/// </summary>
		public static void SaveContents(string file, List<double[]> contents)
		{
			using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				if (contents == null)
				{
					writer.Write(-1);
					return;
				}
				writer.Write(contents.Count);
				foreach (double[] line in contents)
				{
					if (line == null)
					{
						writer.Write(-1);
						continue;
					}
					writer.Write(line.Length);
					foreach (double value in line)
					{
						writer.Write(value);
					}
				}
			}
		}

		/// <summary>
		/// True only when there are at least minTranformedDataLenght rows and some row holds a
		/// value above 0.
		/// </summary>
		internal static bool ContainsData(List<double[]> reducedTransformedData)
		{
			if (reducedTransformedData.Count < minTranformedDataLenght)
			{
				return false;
			}
			foreach (double[] lineTransformed in reducedTransformedData)
			{
				if (!IsEmptyRow(lineTransformed, 0))
				{
					return true;
				}
			}
			return false;
		}

		private static double[] NormalizeFrame(double level, double[] item)
		{
			double[] result = new double[item.Length];
			for (int i = 0; i < item.Length; i++) {
				result[i] = item[i] / level;
			}
			return result;
		}

		/// <summary>
		/// Computes the root mean square, dividing each square by the length as it is added, so [3,
		/// -3, 3, -3] gives sqrt(4 * 9 / 4) = 3. An empty frame skips the loop and gives 0.
		/// </summary>
		public static double CalculateFrameRMS(double[] frame)
		{
			double rms = 0;
			foreach (double val in frame) {
				double pow = Math.Pow(val, 2);
				double divided = pow / frame.Length;
				rms += divided;
			}

			return Math.Sqrt(rms);
		}

		/// <summary>
		/// Starts from 0, so an empty list, or one holding only negative values, returns 0.
		/// </summary>
		public static double FindMax(List<double> rms)
		{
			double max = 0;
			foreach (double val in rms) {
				if (val > max) {
					max = val;
				}
			}
			return max;
		}

		internal static double[] FindLevelAndNormalize(double[] p)
		{
			// Divides the frame by its own RMS, so loudness no longer matters; an all-zero frame
			// gives RMS 0 and is returned as an all-zero frame.
			double localMax = CalculateFrameRMS(p);
			if (localMax == 0) {
				return new double[p.Length];
			}
			// For example, [3, -3, 3, -3] has an RMS of 3 and becomes [1, -1, 1, -1].
			return NormalizeFrame(localMax, p);
		}

		/// <summary>
		/// Builds a new dictionary in which lists under the same key are concatenated, with
		/// fileContents' files before dictionary's. The result's lists are new, but the FFTFile
		/// objects are the same instances.
		/// </summary>
		public static Dictionary<string,List<VoicePatterWrapper.FFTFile>> MergeLists(Dictionary<string, List<VoicePatterWrapper.FFTFile>> fileContents, Dictionary<string, List<VoicePatterWrapper.FFTFile>> dictionary)
		{
			Dictionary<string,List<VoicePatterWrapper.FFTFile>> rez = new Dictionary<string, List<VoicePatterWrapper.FFTFile>>();
			AddAllITems(fileContents, rez);
			AddAllITems(dictionary, rez);
			return rez;
		}

		private static void AddAllITems(Dictionary<string, List<VoicePatterWrapper.FFTFile>> fileContents, Dictionary<string, List<VoicePatterWrapper.FFTFile>> rez)
		{
			foreach (string folder in fileContents.Keys) {
				if (!rez.ContainsKey (folder)) {
					rez.Add (folder, new List<VoicePatterWrapper.FFTFile> ());
				}
				rez [folder].AddRange (fileContents[folder]);
			}
		}

		/// <summary>
		/// Uses the same byte layout as one frame of ConvertWave(List&lt;double[]&gt;): two bytes
		/// of a clamped 16-bit sample per value.
		/// </summary>
		internal static byte[] DoubleToByte(double[] item)
		{
			MemoryStream stream = new MemoryStream ();
			WriteOutFrame (stream, item);
			return stream.ToArray ();
		}
	}
}
