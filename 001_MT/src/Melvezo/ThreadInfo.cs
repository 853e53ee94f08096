/*
 * Stores a per-thread record of type and name in a named data slot. Initialize sets the record
 * once per thread, and the static getters read the calling thread's record. Threads that were
 * never initialized report Unknown and an empty name.
 */
using System;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Melvezo
{
	public class ThreadInfo
	{
		public ThreadType ThreadType = ThreadType.Unknown;

		public string Name;
		const string DATASLOT_NAME = "ThreadInfo";
		static LocalDataStoreSlot slot = Thread.GetNamedDataSlot(DATASLOT_NAME);
		
		public static ThreadInfo Current
		{
			get { return Thread.GetData(slot) as ThreadInfo; }
		}
		
		/// <summary>
		/// Returns true only on the first call on a thread. Later calls keep the existing record
		/// and return false, and they log an error if the type or name differs.
		/// </summary>
		public static bool Initialize(ThreadType type, string name = null)
		{
			var info = Thread.GetData(slot) as ThreadInfo;
			if (info != null)
			{
				if (info.ThreadType != type || info.Name != name)
					Debug.LogError("ThreadInfo.Initialize(): Can't change thread type.");
				return false;
			}
			else
			{
				info = new ThreadInfo();
				info.ThreadType = type;
				info.Name = name;
				Thread.SetData(slot, info);
				return true;
			}
		}
		
		public static ThreadType GetThreadType()
		{
			var info = Current;
			if (info == null)
				return ThreadType.Unknown;
			else
				return info.ThreadType;
		}
		
		public static bool IsMain()
		{
			return (GetThreadType() == ThreadType.Main);
		}
		
		/// <summary>
		/// A thread initialized without a name returns null here, not an empty string.
		/// </summary>
		public static string GetName()
		{
			var info = Current;
			if (info == null)
				return string.Empty;
			else
				return info.Name;
		}
		
		public static int GetId()
		{
			return Thread.CurrentThread.ManagedThreadId;
		}
	}
}
