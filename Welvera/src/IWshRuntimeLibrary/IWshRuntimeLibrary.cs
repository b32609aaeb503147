/*
 * COM interop declarations for the Windows Script Host shell objects, called through IDispatch
 * with the listed DispIds. CreateShortcut returns an IDispatch object that can be cast to
 * IWshShortcut. TargetPath, Arguments and IconLocation are then set as BSTR strings, and nothing
 * is written to the shortcut file until Save is called.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	[ComImport]
	[TypeIdentifier]
	[DefaultMember("FullName")]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{
		string Arguments
		{
			[DispId(1000)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1000)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string IconLocation
		{
			[DispId(1003)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1003)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string TargetPath
		{
			[DispId(1005)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1005)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(2001)]
		void Save();
	}


	[Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
	[ComImport]
	[TypeIdentifier]
	public interface IWshShell
	{
		[DispId(1002)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object CreateShortcut([In][MarshalAs(UnmanagedType.BStr)] string PathLink);
	}
}
