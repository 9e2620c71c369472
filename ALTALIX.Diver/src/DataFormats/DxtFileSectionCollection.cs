using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using log4net;

using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.DataFormats
{
	/// <summary>
	/// The <see cref="DxtFileSectionCollection"/> is a collection of <see cref="DxtFileSection"/>
	/// </summary>
	public class DxtFileSectionCollection : ICollection<DxtFileSection>
	{
		/// <summary>
		/// Represents that the <see cref="DxtFileSectionCollection"/> is not missing any block to
		/// satisfy the EOF condition
		/// </summary>
		public const int NO_EOF_MISSING_BLOCK_NUMBER = -1;

		/// <summary>
		/// Logging
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private List<DxtFileSection> sections = new List<DxtFileSection>();

		private string serialNumber;

		private string mac;

		public string SerialNumber
		{
			get
			{
				if (this.serialNumber == null)
				{
					if (this.sections == null || this.sections.Count == 0)
					{
						return null;
					}

					return this.sections[0].SerialNumber;
				}

				return this.serialNumber;
			}
		}

		public bool IsEmpty
		{
			get { return this.Count == 0; }
		}

		public string Mac
		{
			get
			{
				string mac = null;
				var last = this.sections.LastOrDefault(section => section.BlockNumber == this.MaxBlockNumber);
				if (this.sections.Count > 0)
				{
					mac = last.MAC;
				}
				else if (this.mac != null)
				{
					mac = this.mac;
				}

				return mac;
			}
		}

		public DateTime? StartTime
		{
			get
			{
				var numberOfBytesInStartTime = 17;

				var numberOfChannels = this.NumberOfChannels;
				if (!numberOfChannels.HasValue)
				{
					return null;
				}

				var absoluteStart = 76 + (numberOfChannels.Value * 84);
				var absoluteStop = absoluteStart + numberOfBytesInStartTime;

				string bytesInTime = null;

				if (absoluteStart / 64 == absoluteStop / 64)
				{
					var section = this.sections.SingleOrDefault(s => s.BlockNumber == absoluteStart / 64);
					if (section.Equals(default(DxtFileSection)))
					{
						return null;
					}

					var blockStart = absoluteStart % 64;
					bytesInTime = Encoding.ASCII.GetString(section.Data, blockStart, numberOfBytesInStartTime);
				}
				else
				{
					var firstSection = this.sections.SingleOrDefault(s => s.BlockNumber == absoluteStart / 64);
					var secondSection = this.sections.SingleOrDefault(s => s.BlockNumber == absoluteStop / 64);
					if (firstSection.Equals(default(DxtFileSection)) || secondSection.Equals(default(DxtFileSection)))
					{
						return null;
					}

					var blockStart = absoluteStart % 64;
					bytesInTime = Encoding.ASCII.GetString(
							firstSection.Data,
							blockStart,
							64 - blockStart)
						+ Encoding.ASCII.GetString(
							secondSection.Data,
							0,
							numberOfBytesInStartTime - (64 - blockStart));
				}

				if (bytesInTime == null)
				{
					return null;
				}

				DateTime date;
				var parsed = DateTime.TryParseExact(bytesInTime, "ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out date);
				if (!parsed)
				{
					return null;
				}

				return date;
			}
		}

		public ushort? NumberOfChannels
		{
			get
			{
				var first = this.sections.SingleOrDefault(s => s.BlockNumber == 0);
				if (first.Equals(default(DxtFileSection)))
				{
					return null;
				}

				var cn = Encoding.ASCII.GetString(first.Data, 23, 16);
				return ByteHelper.BytesToDigit((byte)cn[11], (byte)cn[12]);
			}
		}

		public List<int> MissingBlocks
		{
			get { return this._missingBlocks; }
		}

		public ushort MaxBlockNumber
		{
			get
			{
				if (this.sections.Count == 0)
				{
					return 0;
				}
				else
				{
					return this.Max(section => section.BlockNumber);
				}
			}
		}

		public bool? IsBaro
		{
			get
			{
				var last = this.sections.SingleOrDefault(s => s.BlockNumber == 0);
				if (last.Equals(default(DxtFileSection)))
				{
					return null;
				}

				return (EndianBitConverter.Little.ToString(last.Data, 3, 4) == "DXT-");
			}
		}

		public bool WasChanged { get; private set; }

		public DxtFileSection this[int index]
		{
			get
			{
				if (this.sections.Count > index)
				{
					return this.sections[index];
				}
				else
				{
					return default(DxtFileSection);
				}
			}
		}

		/// <summary>
		/// Contains the block numbers that are missing to satisfy the EOF
		/// condition
		/// </summary>
		private List<int> _missingBlocks = new List<int> { NO_EOF_MISSING_BLOCK_NUMBER };

		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DxtFileSectionCollection"/> class
		/// </summary>
		/// <param name="serialNumber">Serial Number</param>
		/// <param name="macOfDxt">MAC</param>
		public DxtFileSectionCollection(string serialNumber, string macOfDxt)
		{
			if (string.IsNullOrEmpty(serialNumber))
			{
				throw new ArgumentException(string.Empty, "Serial Number");
			}

			if (string.IsNullOrEmpty(macOfDxt))
			{
				throw new ArgumentException(string.Empty, "MacOfDxt");
			}

			this.serialNumber = serialNumber;
			this.mac = macOfDxt;
		}

		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DxtFileSectionCollection"/> class
		/// </summary>
		public DxtFileSectionCollection() : this(new List<DxtFileSection>())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DxtFileSectionCollection"/> class
		/// </summary>
		/// <param name="section">
		/// Initial DXT section for initialization
		/// </param>
		public DxtFileSectionCollection(DxtFileSection section)
			: this(new List<DxtFileSection>() { section })
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DxtFileSectionCollection"/> class
		/// </summary>
		/// <param name="sections">
		/// Initial list of DXT sections for initialization
		/// </param>
		public DxtFileSectionCollection(List<DxtFileSection> sections)
		{
			if (sections == null)
			{
				throw new ArgumentException(string.Empty, "Sections");
			}

			this.Add(sections);
		}

		/// <summary>
		/// Appends the given item to <see cref="DxtFileSectionCollection"/>
		/// </summary>
		/// <param name="item"><see cref="DxtFileSection"/> to add</param>
		public void Add(DxtFileSection item)
		{
			this.Add(new List<DxtFileSection>() { item });
		}

		/// <summary>
		/// Adds the given items to <see cref="DxtFileSectionCollection"/> and sorts them
		/// </summary>
		/// <param name="items">
		/// <see cref="DxtFileSection"/> to add
		/// </param>
		public void Add(IEnumerable<DxtFileSection> items)
		{
			if (items.Count() <= 0)
			{
				return;
			}

			var currentMaxBlockNumber = this.MaxBlockNumber;
			var maxBlockNumberOfNewItems = items
				.Where(item =>
				{
					if (item.SerialNumber == null)
					{
						return false;
					}

					return !string.IsNullOrWhiteSpace(item.SerialNumber.Trim('\0', ' '));
				})
				.Select(item => item.BlockNumber)
				.DefaultIfEmpty()
				.Max();

			ushort newMaxBlockNumber = Math.Max(currentMaxBlockNumber, maxBlockNumberOfNewItems);

			string serialNumber = this.SerialNumber;
			if (string.IsNullOrWhiteSpace(serialNumber))
			{
				var first = items
					.FirstOrDefault(item =>
					{
						if (item.SerialNumber == null)
						{
							return false;
						}

						return !string.IsNullOrWhiteSpace(item.SerialNumber.Trim('\0', ' '));
					});
				if (!first.Equals(default(DxtFileSection)))
				{
					serialNumber = first.SerialNumber;
				}
			}

			items = items
				.Where(item =>
				{
					if (item.ContainsEOF && item.BlockNumber < newMaxBlockNumber)
					{
						return false;
					}

					if (!string.IsNullOrWhiteSpace(serialNumber) && item.SerialNumber != serialNumber)
					{
						return false;
					}

					return true;
				})
				.GroupBy(item => item.BlockNumber) // unique block number
				.SelectMany(group =>
				{
					// we found multiple occurances of a block in the incoming items
					var sections = group.ToList();
					var groupIndex = sections.Count - 1;

					// if multiple occurances found and the block is the max block
					if (sections.Count > 1 && group.Key == maxBlockNumberOfNewItems)
					{
						// find first the not eof containing section
						var nonEofOne = sections.FirstOrDefault(item => !item.ContainsEOF);
						if (!nonEofOne.Equals(default(DxtFileSection)))
						{
							// take this index
							groupIndex = sections.IndexOf(nonEofOne);
						}
						else
						{
							// since all are EOF we need to take the longest
							var longestEOF = -1;
							for (int i = 0; i < sections.Count; i++)
							{
								var section = sections[i];
								if (section.Data.IndexOf(253) > longestEOF)
								{
									longestEOF = section.Data.IndexOf(253);
									groupIndex = i;
								}
							}
						}
					}

					return new List<DxtFileSection>() { sections[groupIndex] };
				})
				.OrderBy(item => item.BlockNumber)
				.ToList();
			if (items.Count() <= 0)
			{
				return;
			}

			if (currentMaxBlockNumber < newMaxBlockNumber)
			{
				var atCurrentMaxBlockNumber = this.sections.SingleOrDefault(item => item.BlockNumber == currentMaxBlockNumber);
				if (atCurrentMaxBlockNumber.ContainsEOF)
				{
					this.sections.Remove(atCurrentMaxBlockNumber);
				}
			}

			var index = 0;
			foreach (var item in items)
			{
				var didFindPlaceToInsert = false;
				for (; index < this.sections.Count; index++)
				{
					var section = this.sections[index];
					if (section.BlockNumber == item.BlockNumber)
					{
						// this is the same item
						if (!section.ContainsEOF)
						{
							// we have a block already without an EOF
							// so keep it and skip the new one
							didFindPlaceToInsert = true;
							break;
						}
						else
						{
							// we have a block with EOF
							// since blocks are wrote in 64 bytes and a DXT file in 1600 bytes
							// we can get multiple EOF markers
							// we compare the EOF positions and keep the one with the
							// latest index, or the new one if it has no EOF
							var replaceDataAndBlock = false;
							if (!item.ContainsEOF)
							{
								replaceDataAndBlock = true;
							}
							else if (section.Data.IndexOf(253) < item.Data.IndexOf(253))
							{
								replaceDataAndBlock = true;
							}

							if (replaceDataAndBlock)
							{
								this.sections.Remove(section);
								this.sections.Insert(index, item);
								this.WasChanged = true;
							}

							// we need to stop any case
							didFindPlaceToInsert = true;
							break;
						}
					}
					else if (section.BlockNumber > item.BlockNumber)
					{
						// the item belongs before this section
						this.sections.Insert(index, item);
						didFindPlaceToInsert = true;
						this.WasChanged = true;
						break;
					}
				}

				if (!didFindPlaceToInsert)
				{
					// we are above biggest block number
					this.sections.Add(item);
					this.WasChanged = true;
				}
			}

			this.UpdateMissingBlocks();
		}

		/// <summary>
		/// Updates the block numbers that are missing in the current instance
		/// </summary>
		private void UpdateMissingBlocks()
		{
			var blockNums = this.sections
				.Select(section => (int)section.BlockNumber)
				.ToList();
			var missingBlocks = Enumerable.Range(0, this.MaxBlockNumber)
				.Except(blockNums)
				.ToList();

			var last = this.sections.LastOrDefault();
			if (!last.ContainsEOF)
			{
				missingBlocks.Add(NO_EOF_MISSING_BLOCK_NUMBER);
			}

			this._missingBlocks = missingBlocks;
		}

		/// <summary>
		/// Clear the instance to its initial state
		/// </summary>
		public void Clear()
		{
			this.WasChanged = true;
			this.sections.Clear();
			this._missingBlocks = new List<int> { NO_EOF_MISSING_BLOCK_NUMBER };
		}

		/// <summary>
		/// Returns whether the given item is contained in the current instance
		/// </summary>
		/// <param name="item">Item to look after</param>
		/// <returns>
		/// Whether the given item is contained in the current instance
		/// </returns>
		public bool Contains(DxtFileSection item)
		{
			return this.sections.Contains(item);
		}

		/// <summary>
		/// Copies the <see cref="DxtFileSectionCollection"/> to a given array at a given index
		/// </summary>
		/// <param name="array">Array to copy to</param>
		/// <param name="arrayIndex">Index of array</param>
		public void CopyTo(DxtFileSection[] array, int arrayIndex)
		{
			this.sections.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns the amount of <see cref="DxtFileSection"/> in the current instance
		/// </summary>
		public int Count
		{
			get { return this.sections.Count; }
		}

		/// <summary>
		/// Returns whether the current instance is read only
		/// </summary>
		/// <returns>Whether the current instance is read only</returns>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Removes a given <see cref="DxtFileSection"/> from the current instance
		/// </summary>
		/// <param name="item"><see cref="DxtFileSection"/> to remove</param>
		/// <returns>Whether the instance has been altered</returns>
		public bool Remove(DxtFileSection item)
		{
			this.WasChanged = true;
			var success = this.sections.Remove(item);

			this.UpdateMissingBlocks();

			return success;
		}

		/// <summary>
		/// Returns an enumerator of <see cref="DxtFileSection"/>
		/// </summary>
		/// <returns>Instance to the enumerator</returns>
		public IEnumerator<DxtFileSection> GetEnumerator()
		{
			return this.sections.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator of <see cref="DxtFileSection"/>
		/// </summary>
		/// <returns>Instance to the enumerator</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.sections.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator of <see cref="DxtFileSection"/>
		/// </summary>
		/// <returns>Instance to the enumerator</returns>
		IEnumerator<DxtFileSection> IEnumerable<DxtFileSection>.GetEnumerator()
		{
			return this.sections.GetEnumerator();
		}

		/// <summary>
		/// Creates a <see cref="DatFile"/> out of the current instance's data or
		/// null if no valid DXT
		/// </summary>
		/// <returns>
		/// Null if no valid DXT or a <see cref="DatFile"/>
		/// </returns>
		public DatFile CreateDatFile()
		{
			if (this.MissingBlocks.Count != 0)
			{
				// no viable DAT can be created if blocks are missing
				return null;
			}

			IEnumerable<byte> datBytes = null;
			foreach (var section in this.sections)
			{
				if (datBytes == null)
				{
					datBytes = section.Data;
					continue;
				}

				if (section.BlockNumber == this.sections[this.sections.Count - 1].BlockNumber)
				{
					for (int j = 0; j < section.Data.Length; j++)
					{
						if (section.Data[j] == 253)
						{
							// cut block at end of DAT
							var dataWithoutEOF = new byte[j + 1];
							Buffer.BlockCopy(section.Data, 0, dataWithoutEOF, 0, dataWithoutEOF.Length);

							datBytes = datBytes.Concat(dataWithoutEOF);
							break;
						}
					}
				}
				else
				{
					datBytes = datBytes.Concat(section.Data);
				}
			}

			return DatFile.Open(datBytes.ToArray());
		}

		/// <summary>
		/// Reads a <see cref="DxtFileSectionCollection"/> from a binary stream
		/// </summary>
		/// <param name="stream">Stream to read from</param>
		/// <returns>The read instance</returns>
		public static DxtFileSectionCollection FromStream(Stream stream)
		{
			stream.Position = 0;
			var buffer = new byte[stream.Length];
			int filled = 0, read;
			while (filled < buffer.Length && (read = stream.Read(buffer, filled, buffer.Length - filled)) > 0)
			{
				filled += read;
			}

			var sectionSize = Marshal.SizeOf(typeof(DxtFileSection));
			if (buffer.Length % sectionSize != 0)
			{
				_log.Warn(string.Format("DxtFileSectionCollection is not a multiple of {0} but {1}", sectionSize, buffer.Length));
			}

			var sectionCount = buffer.Length / sectionSize;
			var sections = new List<DxtFileSection>();
			for (int i = 0; i < sectionCount; i++)
			{
				var offset = i * sectionSize;
				var sectionBytes = new byte[sectionSize];
				Buffer.BlockCopy(buffer, offset, sectionBytes, 0, sectionBytes.Length);
				var section = SerializeHelper.BytesToStruct<DxtFileSection>(sectionBytes);
				sections.Add(section);
			}

			return new DxtFileSectionCollection(sections) { WasChanged = false };
		}

		/// <summary>
		/// Saves the current instance to a file
		/// </summary>
		/// <param name="path">Path of the file</param>
		/// <param name="overwrite">Whether an existing file is overwritten</param>
		public void SaveAsFile(string path, bool overwrite = true)
		{
			this.GetStream().SaveAsFile(path, overwrite);
		}

		/// <summary>
		/// Creates a binary stream of this current <see cref="DxtFileSectionCollection "/> instance
		/// </summary>
		/// <returns>Stream of this instance</returns>
		public Stream GetStream()
		{
			var stream = new MemoryStream();
			foreach (var section in this.sections)
			{
				byte[] bytes = SerializeHelper.StructToBytes(section);
				stream.Write(bytes, 0, bytes.Length);
			}

			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Reads a <see cref="DxtFileSectionCollection"/> from a file
		/// </summary>
		/// <param name="path">Path of the file</param>
		/// <returns>The read instance</returns>
		public static DxtFileSectionCollection FromFile(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(string.Empty, path);
			}

			using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
			{
				return FromStream(fs);
			}
		}
	}
}
