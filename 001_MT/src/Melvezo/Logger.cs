/*
 * Central log dispatcher. Each call is first compared against OutputLevel outside the lock; then,
 * under lockObj, one shared LogEntry is filled, checked against per-channel levels and handed to
 * every registered output in insertion order. The lock guards the entry, the channel table and the
 * output list, so outputs receive one entry at a time. By default, unknown channels are created on
 * first use at Info. Predefined mode relies on the built-in Default and Undefined channels and
 * refuses levels for unknown names.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public class Logger
	{
		/// <summary>
		/// Global threshold, read without the lock; entries whose kind maps to a lower level are
		/// dropped before any channel check.
		/// </summary>
		public LogLevel OutputLevel;

		public bool IsInitialized { get; private set; }
		public Dictionary<string, LogLevel> ChannelLevels { get { lock (lockObj) { return channelLevels.Clone(); } } }

		private bool usePredefinedChannel;
		/// <summary>
		/// Turning the mode on adds Default and Undefined at Info if they are missing; turning it
		/// off leaves them in the table.
		/// </summary>
		public bool UsePredefinedChannel
		{
			get { return usePredefinedChannel; }
			set
			{
				lock (lockObj)
				{
					usePredefinedChannel = value;
					EnsureBuiltInChannels();
				}
			}
		}

		/// <summary>
		/// Reused for every call rather than allocated per entry, so an output that keeps the
		/// reference will see it overwritten by the next log.
		/// </summary>
		private LogEntry entry = new LogEntry();
		private object lockObj = new object();
		private Dictionary<string, LogLevel> channelLevels = new Dictionary<string, LogLevel>();
		private List<IOutput> outputs = new List<IOutput>();

		#region Simple Log Interface

		public void Info(string log) { Log(LogSource.LogSystem, LogKind.Info, null, log); }
		public void Info(string log, object p1) { Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p1)); }
		public void Info(string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p1, p2)); }
		public void Info(string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p)); }

		public void Info(string channel, string log) { Log(LogSource.LogSystem, LogKind.Info, channel, log); }
		public void Info(string channel, string log, object p1) { Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p1)); }
		public void Info(string channel, string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p1, p2)); }
		public void Info(string channel, string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p)); }

		public void Warning(string log) { Log(LogSource.LogSystem, LogKind.Warning, null, log); }
		public void Warning(string log, object p1) { Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p1)); }
		public void Warning(string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p1, p2)); }
		public void Warning(string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p)); }

		public void Warning(string channel, string log) { Log(LogSource.LogSystem, LogKind.Warning, channel, log); }
		public void Warning(string channel, string log, object p1) { Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p1)); }
		public void Warning(string channel, string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p1, p2)); }
		public void Warning(string channel, string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p)); }

		public void Error(string log) { Log(LogSource.LogSystem, LogKind.Error, null, log); }
		public void Error(string log, object p1) { Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p1)); }
		public void Error(string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p1, p2)); }
		public void Error(string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p)); }

		public void Error(string channel, string log) { Log(LogSource.LogSystem, LogKind.Error, channel, log); }
		public void Error(string channel, string log, object p1) { Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p1)); }
		public void Error(string channel, string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p1, p2)); }
		public void Error(string channel, string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p)); }

		public void Important(string log) { Log(LogSource.LogSystem, LogKind.Important, null, log); }
		public void Important(string log, object p1) { Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p1)); }
		public void Important(string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p1, p2)); }
		public void Important(string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p)); }

		public void Important(string channel, string log) { Log(LogSource.LogSystem, LogKind.Important, channel, log); }
		public void Important(string channel, string log, object p1) { Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p1)); }
		public void Important(string channel, string log, object p1, object p2) { Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p1, p2)); }
		public void Important(string channel, string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p)); }

		public void Raw(string log) { Log(LogSource.LogSystem, LogKind.Raw, null, log); }
		public void Raw(string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Raw, null, string.Format(log, p)); }

		public void Raw(string channel, string log) { Log(LogSource.LogSystem, LogKind.Raw, channel, log); }
		public void Raw(string channel, string log, params object[] p) { Log(LogSource.LogSystem, LogKind.Raw, channel, string.Format(log, p)); }

		public void Exception(Exception e)
		{
			Exception((string)null, e);
		}

		public void Exception(string channel, Exception e)
		{
			// The message becomes the exception type's short name, a colon and its Message, e.g.
			// InvalidOperationException: bad state; StackTrace travels in the entry's Stacktrace
			// field.
			string message = string.Format("{0}: {1}", e.GetType().Name, e.Message);
			Log(LogSource.LogSystem, LogKind.Exception, channel, message, e.StackTrace);
		}

		#endregion Simple Log Interface

		public interface IOutput
		{
			LogLevel OutputLevel { get; set; }
			ILogFormatter Formatter { get; set; }
			void Log(LogEntry entry);
			void Cleanup();
		}

		/// <summary>
		/// Only sets the flag. Log does not consult it, so entries reach outputs before Initialize,
		/// but Cleanup does nothing until Initialize has run.
		/// </summary>
		public void Initialize()
		{
			if (IsInitialized)
				return;

			IsInitialized = true;
		}

		public void Cleanup()
		{
			if (!IsInitialized)
				return;

			lock (lockObj)
			{
				// Each output is cleaned up before the list is emptied, so after Cleanup nothing
				// is delivered until outputs are added again.
				for (int i = 0; i < outputs.Count; i++)
					outputs[i].Cleanup();
				outputs.Clear();
			}

			IsInitialized = false;
		}

		/// <summary>
		/// ex> Log(LogSource.LogSystem, LogKind.Info, "Channel", "Message");
		/// </summary>
		public void Log(LogSource source, LogKind kind, string channel, string message, string stacktrace = null)
		{
			// The early level test avoids taking the lock for entries below OutputLevel.
			LogLevel kindLevel = LogLevelUtil.ToLevel(kind);
			if (kindLevel < OutputLevel)
				return;

			lock (lockObj)
			{
				//Pack Log Entry
				entry.Kind = kind;
				entry.Level = kindLevel;
				entry.Source = source;
				entry.Timestamp = DateTime.Now;
				entry.Channel = channel;
				entry.Message = message;
				entry.Stacktrace = stacktrace;

				// May rewrite the entry's channel to Default and, outside predefined mode,
				// register a new channel.
				if (!CheckChannelAndLevel(entry))
					return;

				for (int i = 0; i < outputs.Count; i++)
					outputs[i].Log(entry);
			}
		}

		/// <summary>
		/// There is no duplicate check, so an output added twice receives each entry twice. The
		/// argument is returned typed as T.
		/// </summary>
		public T AddOutput<T>(T output) where T : IOutput
		{
			lock (lockObj)
			{
				outputs.Add(output);
			}
			return output;
		}

		public bool RemoveOutput(IOutput output)
		{
			lock (lockObj)
			{
				return outputs.Remove(output);
			}
		}

		public T FindOutput<T>() where T : class, IOutput
		{
			lock (lockObj)
			{
				return outputs.FirstCastable<T>();
			}
		}

		public T FindOrAddOutput<T>() where T : class, IOutput, new()
		{
			T output = FindOutput<T>();
			// When FindOutput yields null, a new T built with its parameterless constructor is
			// registered and returned.
			return output == null ? AddOutput(new T()) : output;
		}

		/// <summary>
		/// Define new channel and return true if defined. otherwise added already or duplicated, return false
		/// </summary>
		public bool DefineChannel(string channel)
		{
			lock (lockObj)
			{
				// Adds the channel at Info; an existing channel keeps its level and the call
				// returns false.
				return channelLevels.TryAdd(channel, LogLevel.Info);
			}
		}

		/// <summary>
		/// Remove undefined channel
		/// </summary>
		public bool UndefineChannel(string channel)
		{
			lock (lockObj)
			{
				return channelLevels.Remove(channel);
			}
		}

		/// <summary>
		/// Get channel level
		/// </summary>
		public LogLevel GetChannelLevel(string channel)
		{
			lock (lockObj)
			{
				if (usePredefinedChannel)
				{
					LogLevel level;
					// Unknown channels report the Undefined channel's level. If Undefined has been
					// removed with UndefineChannel, the indexer throws KeyNotFoundException.
					return channelLevels.TryGetValue(channel, out level) ? level : channelLevels[STR_UNDEFINED_CHANNEL];
				}
				else
				{
					// Outside predefined mode, an unknown channel reads as Info without being
					// added.
					return channelLevels.GetOrDefault(channel, LogLevel.Info);
				}
			}
		}

		/// <summary>
		/// Set channel level
		/// </summary>
		public void SetChannelLevel(string channel, LogLevel level)
		{
			lock (lockObj)
			{
				if (usePredefinedChannel)
				{
					if (channelLevels.ContainsKey(channel))
					{
						channelLevels[channel] = level;
						return;
					}

					// Predefined mode only changes channels that are already defined.
					throw new Exception("Undefined channel name");
				}
				else
				{
					// Creates the channel if it is absent.
					channelLevels[channel] = level;
				}
			}
		}

		/// <summary>
		/// Reserved channel names: Default holds entries logged with a null or empty channel, and
		/// Undefined supplies the level for unknown channels in predefined mode.
		/// </summary>
		private static string STR_DEFAULT_CHANNEL = "Default";
		private static string STR_UNDEFINED_CHANNEL = "Undefined";


		/// <summary>
		/// Check filtering data
		/// </summary>
		private bool CheckChannelAndLevel(LogEntry e)
		{
			if (e.Channel.IsNullOrEmpty())
				e.Channel = STR_DEFAULT_CHANNEL;

			LogLevel level;
			// For a known channel, the entry passes only when its level is at least the channel's
			// level; this filter applies on top of the global OutputLevel.
			if (channelLevels.TryGetValue(e.Channel, out level))
			{
				return level <= entry.Level;
			}
			else
			{
				// In predefined mode an unknown channel is not added here; its entry is filtered
				// by Undefined's level instead.
				if (usePredefinedChannel)
					return channelLevels[STR_UNDEFINED_CHANNEL] <= e.Level;

				// Otherwise the channel is registered at Info on first use and the entry passes; a
				// later SetChannelLevel call can raise that channel's threshold.
				channelLevels.Add(e.Channel, LogLevel.Info);
				return true;
			}
		}

		private void EnsureBuiltInChannels()
		{
			if (usePredefinedChannel)
			{
				// TryAdd keeps levels already set when the mode is toggled repeatedly.
				channelLevels.TryAdd(STR_DEFAULT_CHANNEL, LogLevel.Info);
				channelLevels.TryAdd(STR_UNDEFINED_CHANNEL, LogLevel.Info);
			}
		}
	}
}
