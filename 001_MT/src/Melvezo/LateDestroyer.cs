/*
 * Delays OnLateDestroyed calls by one Update. Each Update processes the older list and then swaps
 * the two lists, so objects registered now are handled on the second Update after registration.
 * Initialize flushes both lists at once.
 */
using System.Collections.Generic;


namespace Melvezo
{
	public class LateDestroyer
	{
		public bool IsInitialized { get; private set; }

		private List<ILateDestroyed> curFrameList = new List<ILateDestroyed>();
		private List<ILateDestroyed> prevFrameList = new List<ILateDestroyed>();

		public void Initialize()
		{
			if (IsInitialized)
			{
				return;
			}

			ProcessList(prevFrameList);
			ProcessList(curFrameList);

			IsInitialized = true;
		}

		public void Cleanup()
		{
			if (!IsInitialized)
			{
				return;
			}

			IsInitialized = false;
		}

		public void Update()
		{
			ProcessList(prevFrameList);
			// After the swap, the new registrations wait in prevFrameList, and the just-cleared
			// list collects further ones.
			Util.Swap(ref curFrameList, ref prevFrameList);
		}

		public void Register(ILateDestroyed obj)
		{
			curFrameList.Add(obj);
		}

		private void ProcessList(List<ILateDestroyed> list)
		{
			foreach (ILateDestroyed obj in list)
			{
				obj.OnLateDestroyed();
			}

			list.Clear();
		}
	}
}
