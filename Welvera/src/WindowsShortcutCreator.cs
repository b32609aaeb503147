using System;
using System.Windows.Forms;
using IWshRuntimeLibrary;

namespace Welvera
{
	abstract class WindowsShortcutCreator
	{
		/// <summary>
		/// Create a shortcut that starts this executable with the given arguments.
		/// </summary>
		/// <param name="arguments">Target arguments</param>
		/// <param name="targetPathForShortcut">Shortcut path</param>
		/// <returns>True if the shortcut was saved.</returns>
		public static bool Create(string arguments, String targetPathForShortcut)
		{
			// Any failure, including COM errors, is reported only as false.
			try
			{
				WshShell wshShell = new WshShell();

				IWshRuntimeLibrary.IWshShortcut shortcut;
				// The path should end in .lnk. A .url path makes a URL shortcut, so the cast gives
				// null and the catch below returns false.
				shortcut = wshShell.CreateShortcut(targetPathForShortcut) as IWshRuntimeLibrary.IWshShortcut;
				shortcut.TargetPath = Application.ExecutablePath;
				shortcut.Arguments = arguments;
				shortcut.IconLocation = Application.ExecutablePath;
				shortcut.Save();

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
