/*
 * Carries the selecting object, the chosen folder and whether the folder must be made visible when
 * the selected directory changes.
 */
using System;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
	public class SelectedDirectoryChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Internal, so only this assembly can create it. The properties are set only here.
		/// </summary>
		internal SelectedDirectoryChangedEventArgs(object selector, IDirectoryInfo folder, bool ensureVisibility)
		{
			Selector = selector;
			Folder = folder;
			Ensurevisibility = ensureVisibility;
		}

		public object Selector { get; private set; }

		public IDirectoryInfo Folder { get; private set; }

		public bool Ensurevisibility { get; private set; }
	}
}
