/*
 * Holds two delegates, one that produces a file location and one that reports whether it can, and
 * invokes them on every call without caching. SideCarInfo, in the same file, is an immutable pair
 * of a display name and a file string.
 */
using System;

namespace ALLATO.Core
{
	internal class FileLocationDelegateGetter
	{
		private readonly Func<IFileLocationInfo> mGetFunc;
		private readonly Func<Boolean> mCanGetFunc;

		public FileLocationDelegateGetter(Func<IFileLocationInfo> getFunction, Func<Boolean> canGetFunction)
		{
			mGetFunc = getFunction;
			mCanGetFunc = canGetFunction;
		}

		public IFileLocationInfo GetLocation()
		{
			return mGetFunc.Invoke();
		}

		public Boolean CanGetLocation()
		{
			return mCanGetFunc.Invoke();
		}
	}

	public class SideCarInfo
	{
		public readonly string DisplayName;
		public readonly string File;

		internal SideCarInfo(string displayName, string file)
		{
			DisplayName = displayName;
			File = file;
		}
	}
}
