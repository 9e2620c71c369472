/*
 * Holds a fixed array of sampling clusters, each with a sample count and an interval count, given
 * IDs from 1 upward at construction. Values packs the clusters three bytes each: sample count high
 * byte, sample count low byte, then interval count. It pads the result with zeros to a multiple of
 * 16. Its setter unpacks the same layout back into the existing clusters. Three checks validate
 * each row's pairing, the order of zero rows and the sample total, and Equals compares the packed
 * bytes.
 */
using System;

namespace DiverOffice.BL
{
	public class SamplingMethodClusterCollection
	{
		public static readonly int MinimumNumberOfSamples = 0;
		public static readonly int MaximumNumberOfSamples = 48000;

		#region MemberVariables
		private SamplingMethodCluster[] clusters;
		#endregion

		#region Public Methods
		public SamplingMethodClusterCollection(int nCount)
		{
			clusters = new SamplingMethodCluster[nCount];

			for (int i = 0; i < nCount; i++)
			{
				SamplingMethodCluster smCluster = new SamplingMethodCluster();
				smCluster.ID = i + 1;
				clusters[i] = smCluster;
			}
		}

		public int Count
		{
			get
			{
				return clusters.GetLength(0);
			}
		}

		public byte[] Values
		{
			get
			{
				// ファームデータ準備 16byte単位
				// e.g. "nSamples, nScan" タプルの繰り返し
				int len = this.Count * 3;
				if (len % 16 > 0)
				{
					// Rounds up to whole 16-byte blocks; for example, 5 clusters need 15 bytes and
					// get 16, and 6 clusters need 18 and get 32.
					len = ((len / 16) + 1) * 16;
				}
				byte[] data = new byte[len];

				byte low;
				byte high;
				for (int i = 0; i < this.Count; i++)
				{
					// Splits the count into two bytes; for example, 48000 packs as high 187 and
					// low 128.
					high = (byte)(clusters[i].NumberOfSamples / 256);
					data[i * 3] = high;

					low = (byte)(clusters[i].NumberOfSamples % 256);
					data[(i * 3) + 1] = low;

					// The interval count takes a single byte.
					data[(i * 3) + 2] = (byte)(clusters[i].NumberOfIntervals);
				}
				return data;
			}
			set
			{
				if (value == null)
				{
					return;
				}

				if (this.Count == 0)
				{
					return;
				}

				for (int i = 0; i < this.Count; i++)
				{
					// Reads only the first Count times three bytes of value, so trailing padding
					// is ignored and Count never changes here.
					clusters[i].NumberOfSamples = value[i * 3] * 256 + value[(i * 3) + 1];
					clusters[i].NumberOfIntervals = value[(i * 3) + 2];
				}
			}
		}

		/// <summary>
		/// 各行のNumberOfSamplesとNumberOfIntervalsが、両方0か両方0以外のときに、trueを返します。
		/// </summary>
		/// <returns></returns>
		public bool IsValidClustersEveryRow()
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (clusters[i].NumberOfSamples == 0 || clusters[i].NumberOfIntervals == 0)
				{
					// Reached when either value is zero, and the sum is nonzero only if the other
					// is not; for example, samples 0 with intervals 5 fails.
					if (clusters[i].NumberOfIntervals + clusters[i].NumberOfSamples != 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// NumberOfSamplesが0の行より後の行のNumberOfSamplesが、すべて0のときに、trueを返します。
		/// </summary>
		/// <returns></returns>
		public bool IsValidClustersAllRows()
		{
			bool bFillZeroAfter = false;

			for (int i = 0; i < this.Count; i++)
			{
				if (bFillZeroAfter && clusters[i].NumberOfSamples != 0)
				{
					return false;
				}

				// After the first row with zero samples, every later row must also have zero; for
				// example, rows 10, 0, 5 fail at the third row.
				if (!bFillZeroAfter && clusters[i].NumberOfSamples == 0)
				{
					bFillZeroAfter = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Clustersに入っているNumberOfSamplesの総和が、MaximumNumberOfSamplesと等しいときにtrueを返します。
		/// </summary>
		/// <returns></returns>
		public bool IsValidClustersSummary()
		{
			int total = 0;
			for (int i = 0; i < this.Count; i++)
			{
				total += clusters[i].NumberOfSamples;
			}

			if (total != MaximumNumberOfSamples)
			{
				return false;
			}

			return true;
		}

		public SamplingMethodCluster this[int nIndex]
		{
			get
			{
				return clusters[nIndex];
			}
			set
			{
				clusters[nIndex] = value;
			}
		}

		public bool Equals(SamplingMethodClusterCollection smcc)
		{
			bool bResult = true;

			if (smcc != null)
			{
				byte[] smccValues = smcc.Values;
				byte[] myValues = this.Values;

				// Compares as many bytes as this collection packs, and stops early by moving i
				// past the end on the first difference.
				for (int i = 0; i < this.Values.Length; i++)
				{
					if (myValues[i] != smccValues[i])
					{
						//When one item is not equal, return false
						bResult = false;
						i = this.Values.Length;
					}
				}
			}
			else
			{
				bResult = false;
			}

			return bResult;
		}
		#endregion

		/// <summary>
		/// Used for converting string to bytes.
		/// </summary>
		/// <param name="strNumberOfSamples"></param>
		/// <returns>True : Valid Number. Not True : Invalid data or Not integer</returns>
		public static bool IsValidNumberOfSamples(string strNumberOfSamples)
		{
			if (!Utility.IsInteger(strNumberOfSamples))
			{
				return false;
			}

			// Runs only after IsInteger accepts the text, and checks the parsed number against the
			// minimum and maximum sample counts.
			if (!Utility.IsInRange(Convert.ToInt32(strNumberOfSamples), MinimumNumberOfSamples, MaximumNumberOfSamples))
			{
				return false;
			}

			return true;
		}
	}
}
