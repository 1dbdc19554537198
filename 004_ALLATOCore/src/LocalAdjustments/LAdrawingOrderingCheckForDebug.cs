/*
 * Records, per mask handle, which path step ran last. A static list pairs each weakly held handle
 * with one checker; callers fetch it by handle, then BeginPath, Draw and EndPath each overwrite
 * the state under the checker's own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ALLATO.Core.LocalAdjustments
{
	class LAdrawingOrderingCheckForDebug
	{
		readonly object sync = new object();
		enum State { Uninitialized, BeginCalled, EndCalled, Drawing };
		State mState = State.Uninitialized;
		static readonly List<Tuple<WeakReference, LAdrawingOrderingCheckForDebug>> CheckPerHandle = new List<Tuple<WeakReference, LAdrawingOrderingCheckForDebug>>();
		public static LAdrawingOrderingCheckForDebug GetInstanceByMask(ImgCore.LocalAdjustmentsMaskHandle handle)
		{
			lock(CheckPerHandle)
			{
				// The object cast makes this a reference-identity match; when nothing matches, a
				// new checker is created and added.
				var ret = CheckPerHandle.FirstOrDefault(c => c.Item1.Target == (object)handle);
				if(ret == null)
				{
					ret = new Tuple<WeakReference, LAdrawingOrderingCheckForDebug>(new WeakReference(handle), new LAdrawingOrderingCheckForDebug());
					CheckPerHandle.Add(ret);
				}
				return ret.Item2;
			}
		}
		public void BeginPath()
		{
			lock(this.sync)
			{
				this.mState = State.BeginCalled;

			}

		}
		public void Draw()
		{
			lock(this.sync)
			{
				this.mState = State.Drawing;
			}

		}
		public void EndPath()
		{
			lock(this.sync)
			{
				this.mState = State.EndCalled;
			}
		}
	}
}
