using System.IO;
using System.IO.Compression;
using System.Text;

namespace PackageStore
{
	/// <summary>
	/// One entry of a package, a ZIP file, read from its local file header.
	/// </summary>
	internal class PackageEntry
	{
		private const uint LocalFileHeaderSignature = 0x04034b50;
		private const ushort MethodStored = 0;
		private const ushort MethodDeflated = 8;

		private string filePath;
		private ushort method;
		private long compressedSize;
		private long dataOffset;

		/// <summary>
		/// Reads the entry header at the stream's position and leaves the position after the
		/// entry's data; null at the central directory or at the end of the stream.
		/// </summary>
		internal static PackageEntry CreateNode(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (stream.Length - stream.Position < 30 || reader.ReadUInt32() != LocalFileHeaderSignature)
			{
				return null;
			}
			PackageEntry entry = new PackageEntry();
			reader.ReadUInt16(); // version needed to extract
			reader.ReadUInt16(); // general purpose flags
			entry.method = reader.ReadUInt16();
			reader.ReadUInt32(); // modification time and date
			reader.ReadUInt32(); // CRC-32
			entry.compressedSize = reader.ReadUInt32();
			reader.ReadUInt32(); // uncompressed size
			ushort nameLength = reader.ReadUInt16();
			ushort extraLength = reader.ReadUInt16();
			entry.filePath = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
			entry.dataOffset = stream.Position + extraLength;
			stream.Position = entry.dataOffset + entry.compressedSize;
			return entry;
		}

		internal string GetFilePath()
		{
			return this.filePath;
		}

		/// <summary>
		/// A readable stream of the entry's uncompressed bytes, read from the package stream.
		/// </summary>
		internal Stream Open(Stream packageStream)
		{
			packageStream.Position = this.dataOffset;
			byte[] data = new BinaryReader(packageStream).ReadBytes((int)this.compressedSize);
			Stream stored = new MemoryStream(data);
			switch (this.method)
			{
				case MethodStored:
					return stored;
				case MethodDeflated:
					return new DeflateStream(stored, CompressionMode.Decompress);
				default:
					throw new InvalidDataException("Unsupported compression method " + this.method + " for " + this.filePath);
			}
		}
	}
}
