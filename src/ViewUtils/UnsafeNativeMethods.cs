/*
 * Declares kernel32 calls to open a named event and release its handle.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaController.ViewUtils
{
	/// <summary>
	/// Win32 Utility Functions.
	/// </summary>
	public static class UnsafeNativeMethods
	{
		[DllImport("kernel32")]
		public static extern IntPtr OpenEvent(
			OpenEventFlags flags,
			bool fInherit,
			string name);

		/// <summary>
		/// Handles returned by OpenEvent are released here.
		/// </summary>
		[DllImport("kernel32")]
		public static extern bool CloseHandle(
			IntPtr h);
	}
}
