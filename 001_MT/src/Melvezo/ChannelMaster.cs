/*
 * Keeps the set of live channels by name and drives their per-frame update. Register and
 * Unregister only queue a channel under a lock, so they can be called from other threads. Update
 * or Cleanup then swaps those queues into buffers and applies them outside the lock, broadcasting
 * Registered or Unregistered under each channel's name. A separately locked token bag hands out
 * and takes back TokenFilters, which ChannelGate returns here for received requests.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class ChannelMaster
	{
		public class Registered : MessageBase
		{
			public IChannel Channel;
		}

		public class Unregistered : MessageBase
		{
			public IChannel Channel;
		}

		//----------------------------------------------------------------

		private bool isInitialized = false;
		/// <summary>
		/// Set under lockObj by Register and Unregister; lets ProcessChannelsToWait skip the lock
		/// when nothing is queued.
		/// </summary>
		private bool isModified = false;  // 새로 추가되거나 제거된 채널이 존재하면 true
		public List<IChannel> AllChannels = new List<IChannel>();
		private Dictionary<string, IChannel> nameToChannel = new Dictionary<string, IChannel>();
		private List<IChannel> updatingChannels = new List<IChannel>();
		private object lockObj = new object();
		private List<IChannel> channelsToAdd = new List<IChannel>();
		private List<IChannel> channelsToRemove = new List<IChannel>();
		/// <summary>
		/// Swapped with the queues under the lock, so writers keep filling the other list while
		/// these are processed.
		/// </summary>
		private List<IChannel> channelsToAddBuffer = new List<IChannel>();
		private List<IChannel> channelsToRemoveBuffer = new List<IChannel>();
		private object tokenLockObj = new object();
		private TokenFilterBag bag = new TokenFilterBag(0);     // Plug Request용
		/// <summary>
		/// One reused instance each; its Channel is set for each dispatch and cleared afterwards.
		/// </summary>
		private Registered registeredMsg = new Registered();
		private Unregistered unregisteredMsg = new Unregistered();

		//----------------------------------------------------------------

		public void Initialize()
		{
			isInitialized = true;
		}

		//------------------------------------------------------------------

		// Channel의 리스트를 비우고, 호출에 의해 Unregister된 Channel들에 문구를 날려준다. 
		public void Cleanup()
		{
			// The flag is cleared first so later Register or Unregister calls are refused. Queued
			// changes are then applied, so pending adds still get Registered, before every
			// remaining channel gets Unregistered.
			isInitialized = false;
			ProcessChannelsToWait();
			UnregisterAll();
		}

		//------------------------------------------------------------------

		public void Update()
		{
			// 추가 또는 삭제 예약된 channel들을 처리
			ProcessChannelsToWait();

			for (int i = 0; i < updatingChannels.Count; ++i)
			{
				updatingChannels[i].Update();
			}
		}

		//------------------------------------------------------------------

		public void Register(IChannel channel)
		{
			if (!isInitialized)
			{
				Debug.LogError("ChannelMaster.Register(): ChannelMaster not initialized.");
				return;
			}

			// Empty names are refused because channels are keyed and filtered by name.
			if (channel.Name.IsNullOrEmpty())
			{
				Debug.LogError("ChannelMaster.Register(): Id is null or empty: ");
				return;
			}

			lock (lockObj)
			{
				channelsToAdd.Add(channel);
				isModified = true;
			}
		}

		//------------------------------------------------------------------

		public void Unregister(IChannel channel)
		{
			if (!isInitialized)
			{
				Debug.LogError("ChannelMaster.Unregister(): ChannelMaster not initialized.");
				return;
			}

			if (channel.Name.IsNullOrEmpty())
			{
				return;
			}

			lock (lockObj)
			{
				channelsToRemove.Add(channel);
				isModified = true;
			}
		}

		//------------------------------------------------------------------

		public void UnregisterAll()
		{
			// Broadcasts Unregistered for each registered channel, then empties the lists;
			// channels still in the pending queues are left as they are.
			for (int i = 0; i < AllChannels.Count; ++i)
			{
				var channel = AllChannels[i];
				unregisteredMsg.Channel = channel;
				unregisteredMsg.Dispatch(channel.Name);
			}

			unregisteredMsg.Channel = null;
			nameToChannel.Clear();
			AllChannels.Clear();
			updatingChannels.Clear();
		}

		//------------------------------------------------------------------

		public IChannel Find(string name)
		{
			return nameToChannel.GetOrDefault(name);
		}

		//------------------------------------------------------------------

		public TokenFilter SpawnToken(int value)
		{
			// The bag has its own lock, separate from the channel queues, and SpawnExplicit
			// receives the caller's value.
			lock (tokenLockObj)
			{
				return bag.SpawnExplicit(value);
			}
		}

		//------------------------------------------------------------------

		public void DespawnToken(TokenFilter t)
		{
			lock (tokenLockObj)
			{
				bag.Despawn(t);
			}
		}

		//------------------------------------------------------------------

		private void ProcessChannelsToWait()
		{
			// 추가 혹은 삭제하려는 채널이 있으면 Lock
			if (isModified)
			{
				// Swap exchanges list references, so the lock is held only briefly. When
				// isModified is false, the buffers are still empty from the last Clear and both
				// loops do nothing.
				lock (lockObj)
				{
					// Swap
					Util.Swap(ref channelsToAdd, ref channelsToAddBuffer);
					Util.Swap(ref channelsToRemove, ref channelsToRemoveBuffer);

					isModified = false;
				}
			}

			// 새로 등록된 채널
			AddRegistered();

			// 제거 완료된 채널
			RemoveUnregistered();
		}

		//------------------------------------------------------------------

		private void AddRegistered()
		{
			for (var i = 0; i < channelsToAddBuffer.Count; ++i)
			{
				var channel = channelsToAddBuffer[i];

				// A second channel with an existing name is logged and skipped; the first one
				// stays.
				if (!nameToChannel.TryAdd(channel.Name, channel))
				{
					Debug.LogError("ChannelMaster.AddRegistered(): Id Duplicated: " + channel.Name);
					continue;
				}

				// 등록 상태로 몰아버리고
				AllChannels.Add(channel);

				// 필요하면 매 프레임 업데이트 쏴주고
				if (channel.UpdateRequired)
				{
					updatingChannels.Add(channel);
				}

				// 채널 등록되었다고 메시지도 브로드캐스팅
				registeredMsg.Channel = channel;
                registeredMsg.Dispatch(channel.Name);
			}

			channelsToAddBuffer.Clear();
			registeredMsg.Channel = null;
		}

		//------------------------------------------------------------------

		private void RemoveUnregistered()
		{
			for (int i = 0; i < channelsToRemoveBuffer.Count; ++i)
			{
				// Removal goes by name; a name not registered is logged and skipped, and no
				// Unregistered is sent for it.
				var channel = channelsToRemoveBuffer[i];

				// 등록되어 있는지 체크
				if (!nameToChannel.Remove(channel.Name))
				{
					Debug.LogError("ChannelMaster.RemoveUnregistered(): No such id: " + channel.Name);
					continue;
				}

				// 등록 상태에서 몰아버리고
				AllChannels.Remove(channel);

				// 필요하면 매 프레임 업데이트 삭제해 주고
				if (channel.UpdateRequired)
				{
					updatingChannels.Remove(channel);
				}

				// 채널 등록해제 되었다고 메시지도 브로드캐스팅
				unregisteredMsg.Channel = channel;
				unregisteredMsg.Dispatch(channel.Name);
			}

			channelsToRemoveBuffer.Clear();
			unregisteredMsg.Channel = null;
		}
	}
}
