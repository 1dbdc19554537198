using System;
using Microsoft.Win32;

namespace ALLATO.Framework.NativeInterop
{
	/// <summary>IRegistry over Microsoft.Win32.Registry; every failure is reported as false.</summary>
	public class RegistryService : IRegistry
	{
		public bool ContainsKey(RegistryRoot argRoot, string argRegistryPath, string argRegistryKey)
		{
			try
			{
				using (var key = RootKey(argRoot).OpenSubKey(argRegistryPath))
				{
					return key?.GetValue(argRegistryKey) != null;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool TryGetValue<TValue>(RegistryRoot argRoot, string argRegistryPath, string argRegistryKey, out TValue argRegistryValue)
		{
			argRegistryValue = default(TValue);
			try
			{
				using (var key = RootKey(argRoot).OpenSubKey(argRegistryPath))
				{
					var value = key?.GetValue(argRegistryKey);
					if (value == null)
					{
						return false;
					}

					argRegistryValue = value is TValue typedValue ? typedValue : (TValue)Convert.ChangeType(value, typeof(TValue));
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool TrySetValueString<TValue>(RegistryRoot argRoot, string argRegistryPath, string argRegistryKey, TValue argRegistryValue, RegistryEntryType argEntryType)
		{
			try
			{
				using (var key = RootKey(argRoot).CreateSubKey(argRegistryPath))
				{
					if (argEntryType == RegistryEntryType.DWord)
					{
						key.SetValue(argRegistryKey, Convert.ToInt32(argRegistryValue), RegistryValueKind.DWord);
					}
					else
					{
						key.SetValue(argRegistryKey, Convert.ToString(argRegistryValue), RegistryValueKind.String);
					}

					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool TryDeleteValue(RegistryRoot argRoot, string argRegistryPath, string argRegistryKey)
		{
			try
			{
				using (var key = RootKey(argRoot).OpenSubKey(argRegistryPath, true))
				{
					if (key == null)
					{
						return false;
					}

					key.DeleteValue(argRegistryKey, false);
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static RegistryKey RootKey(RegistryRoot argRoot)
		{
			switch (argRoot)
			{
				case RegistryRoot.ClassesRoot:
					return Registry.ClassesRoot;
				case RegistryRoot.LocalMachine:
					return Registry.LocalMachine;
				default:
					return Registry.CurrentUser;
			}
		}
	}
}
