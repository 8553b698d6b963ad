using System.Collections.Generic;
using System.IO;

namespace PackageStore
{
	internal class PackageReader
	{
		private List<PackageEntry> entries;

		private object packageStream;

		/// <summary>
		/// Reads entries one after another until ToEntry returns null, so the stream is consumed up
		/// to that point; the same stream is kept for OpenEntry to read entry data later.
		/// </summary>
		internal PackageReader(FileStream fileStream)
		{
			this.entries = new List<PackageEntry>();
			this.packageStream = fileStream;
			PackageEntry entry = (PackageEntry)PackageReader.ToEntry(fileStream);
			while (entry != null)
			{
				this.entries.Add(entry);
				entry = (PackageEntry)PackageReader.ToEntry(fileStream);
			}
		}

		/// <summary>
		/// Returns the first listed entry whose path equals the name ignoring case, opened over the
		/// stored stream, or null when nothing matches.
		/// </summary>
		internal Stream OpenEntry(string PackageFullName)
		{
			using (List<PackageEntry>.Enumerator enumerator = this.entries.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PackageEntry entry = enumerator.Current;
					if (PackageReader.CompareNames(PackageReader.GetEntryName(entry), PackageFullName, true) == 0)
					{
						return (Stream)PackageReader.OpenFromStream(entry, this.packageStream);
					}
				}
			}
			return null;
		}

		internal static object ToEntry(object obj)
		{
			return PackageEntry.CreateNode((Stream)obj);
		}

		internal static object GetEntryName(object obj)
		{
			return ((PackageEntry)obj).GetFilePath();
		}

		internal static int CompareNames(object left, object right, bool ignoreCase)
		{
			// Result 0 means equal, so with ignoreCase "Data/A.xml" matches "data/a.xml".
			return string.Compare((string)left, (string)right, ignoreCase);
		}

		internal static object OpenFromStream(object entry, object stream)
		{
			return ((PackageEntry)entry).Open((Stream)stream);
		}
	}
}
