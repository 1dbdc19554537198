using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ALLATO.Framework.Native.Windows
{
	/// <summary>Win32 file association declarations (shlwapi AssocQueryString, shell32 FindExecutable).</summary>
	public static class Win32Association
	{
		public const uint S_OK = 0;

		[Flags]
		public enum AssocF : uint
		{
			None = 0x00000000,
			Init_ByExeName = 0x00000002,
			RemapRunDll = 0x00000080,
		}

		public enum AssocStr
		{
			Command = 1,
			Executable = 2,
			FriendlyAppName = 4,
		}

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		public static extern uint AssocQueryString(AssocF argFlags, AssocStr argString, string argAssociation, string argExtra, StringBuilder argOut, ref uint argOutLength);

		[DllImport("shell32.dll", CharSet = CharSet.Ansi)]
		public static extern long FindExecutableA(string argFile, string argDirectory, StringBuilder argResult);
	}
}
