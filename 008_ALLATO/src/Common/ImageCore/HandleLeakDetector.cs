/*
 * Keeps a Windows Forms timer and a lock-guarded map from a type name to a set of handle objects.
 * The tick handler walks the map's keys under that lock, and Fail writes a message to the log.
 */
using System;
using System.Collections.Generic;
using ALLATO.Framework;

namespace ALLATO.Common.ImageCore
{
	public class HandleLeakDetector
	{
		readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		readonly Dictionary<string, HashSet<object>> TypeAndHandles = new Dictionary<string, HashSet<object>>();

		public HandleLeakDetector()
		{
		}

		void timer_Tick(object sender, EventArgs e)
		{
			lock (TypeAndHandles)
			{
				foreach (var type in TypeAndHandles.Keys)
				{
				}
			}
		}

		public void Add(string type, object handle)
		{
		}

		public void Free(string type, object handle)
		{
		}

		private void Fail(string err)
		{
			Log.LogLine((Log.TraceLevel)0, (Log.TraceTag)15, err);
		}
	}
}
