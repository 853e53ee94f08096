/*
 * A logger output that keeps recent log entries in memory as value copies, in a Lines buffer sized
 * by the given capacity. Register returns the output already attached to GameSystem.Logger when
 * there is one, and otherwise adds a new one.
 */
using System;
using UnityEngine;
using Melvezo;

namespace Melvezo {

public class StorageLogOutput : Logger.IOutput
{
	public struct Entry
	{
		/// <summary>
		/// Copies each field, so the stored Entry doesn't change if the LogEntry object is changed
		/// later.
		/// </summary>
		public static Entry From(LogEntry l)
		{
			return new Entry
			{
				Kind      = l.Kind,
				Level     = l.Level,
				Source    = l.Source,
				Timestamp = l.Timestamp,
				Channel   = l.Channel,
				Message   = l.Message,
				Stacktrace = l.Stacktrace,
			};
		}

		public void CopyTo(LogEntry l)
		{
			l.Kind       = this.Kind;
			l.Level      = this.Level;
			l.Source     = this.Source;
			l.Timestamp  = this.Timestamp;
			l.Channel    = this.Channel;
			l.Message    = this.Message;
			l.Stacktrace = this.Stacktrace;
		}

		public LogKind  Kind;
		public LogSource  Source;
		public LogLevel  Level;
		public DateTime  Timestamp;
		public string  Channel;
		public string  Message;
		public string  Stacktrace;
	}

	public StorageLogOutput(int capacity_)
	{
		this.Capacity = capacity_;
		this.Entries = new Lines<Entry>(capacity_);
	}

	public LogLevel OutputLevel { get; set; }

	public ILogFormatter Formatter { get; set; }

	public static StorageLogOutput Register(int capacity = 200)
	{
		// When an output already exists, the capacity argument is ignored.
		return GameSystem.Logger.FindOutput<StorageLogOutput>()
			?? GameSystem.Logger.AddOutput(new StorageLogOutput(capacity));
	}

	public void Log(LogEntry l)
	{
		this.Entries.Append(Entry.From(l));
	}

	public void Cleanup()
	{
		this.Entries.Clear();
	}

	public readonly int Capacity;
	public Lines<Entry> Entries;
}

} // namespace Melvezo
