using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
	/// <summary>
	/// The shell object that makes shortcuts. There is no COM here, so this class does the work
	/// itself: CreateShortcut returns a shortcut whose Save writes a Shell Link (.lnk) file.
	/// </summary>
	public class WshShell : IWshShell
	{
		public object CreateShortcut(string PathLink)
		{
			return new WshShortcut(PathLink);
		}
	}

	/// <summary>
	/// A shortcut file in the Shell Link format: the 76-byte header followed by the relative path
	/// (the target), the arguments and the icon location as Unicode strings.
	/// </summary>
	public class WshShortcut : IWshShortcut
	{
		private const int HasRelativePath = 0x08, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;
		private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

		private readonly string pathLink;

		public WshShortcut(string pathLink)
		{
			this.pathLink = pathLink;
		}

		public string Arguments { get; set; }
		public string IconLocation { get; set; }
		public string TargetPath { get; set; }

		public void Save()
		{
			// Windows has every profile folder a shortcut goes to; Mono's may not exist yet.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pathLink)));
			using (BinaryWriter writer = new BinaryWriter(File.Create(pathLink)))
			{
				int flags = IsUnicode | HasRelativePath;
				if (!String.IsNullOrEmpty(Arguments)) flags |= HasArguments;
				if (!String.IsNullOrEmpty(IconLocation)) flags |= HasIconLocation;

				writer.Write(0x4C);                       // HeaderSize
				writer.Write(LinkClsid.ToByteArray());
				writer.Write(flags);
				writer.Write(0);                          // FileAttributes
				writer.Write(new byte[24]);               // creation, access and write times
				writer.Write(0);                          // FileSize
				writer.Write(0);                          // IconIndex
				writer.Write(1);                          // ShowCommand: normal window
				writer.Write((short)0);                   // HotKey
				writer.Write(new byte[10]);               // reserved

				WriteString(writer, TargetPath ?? "");
				if ((flags & HasArguments) != 0) WriteString(writer, Arguments);
				if ((flags & HasIconLocation) != 0) WriteString(writer, IconLocation);
				writer.Write(0);                          // terminal block
			}
		}

		private static void WriteString(BinaryWriter writer, string value)
		{
			writer.Write((short)value.Length);
			writer.Write(Encoding.Unicode.GetBytes(value));
		}
	}
}
