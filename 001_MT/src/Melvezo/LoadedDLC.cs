/*
 * Holds one DLC's definition, parsed list, source web path, total size and load state. IsLoaded
 * accepts both loaded states, while IsUpToDate accepts only LoadedUpToDate.
 */
using UnityEngine;

namespace Melvezo
{
	public class LoadedDLC
	{
		public enum LoadState
		{
			Failed,
			Loading,
			Loaded,
			LoadedUpToDate,
		}


		public DLCDef Def;
		public DLCMetaFile Meta;
		public LoadState State;
		public string SourceWebPath;
		public int TotalSize;


		public bool IsLoaded
		{
			get { return State == LoadState.Loaded || State == LoadState.LoadedUpToDate; }
		}

		public bool IsUpToDate
		{
			get { return State == LoadState.LoadedUpToDate; }
		}
	}
}
