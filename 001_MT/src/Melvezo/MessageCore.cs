using System;

namespace Melvezo
{
	/// 모든 메시지(MessageBase, RequestBase, QueryBase)의 뿌리.
	/// 파견 방식, 처리 여부, 성공 여부, 채널 추적 번호, 요청 번호를 정수 하나(FlagValue)에 담아
	/// 직렬화할 때 그대로 주고받는다.
	public abstract class MessageCore
	{
		[Flags]
		public enum Flag
		{
			KindMask = 0x3,
			Handled = 1 << 2,
			Success = 1 << 3,
			ChannelClosed = 1 << 4,

			TrackerIdMask = 0xff << TRACKER_ID_SHIFT,
			RequestIdMask = MAX_REQUEST_ID << REQUEST_ID_SHIFT,
		}

		const int TRACKER_ID_SHIFT = 8;
		const int REQUEST_ID_SHIFT = 16;
		const int MAX_REQUEST_ID = 0x7fff;

		public Flag FlagValue;
		public object Filter;

		public DispatchKind FlagKind
		{
			get { return ExtractFlagKind((int)FlagValue); }
			set { FlagValue = (FlagValue & ~Flag.KindMask) | ((Flag)value & Flag.KindMask); }
		}

		/// 핸들러가 하나라도 호출되었는지.
		public bool FlagHandled
		{
			get { return GetFlag(Flag.Handled); }
			set { SetFlag(Flag.Handled, value); }
		}

		/// 메시지를 보낸 채널 추적자의 번호(ChannelTracker). 0은 추적하지 않음.
		public int FlagTrackerId
		{
			get { return GetInt(Flag.TrackerIdMask, TRACKER_ID_SHIFT); }
			set { SetInt(Flag.TrackerIdMask, value, TRACKER_ID_SHIFT); }
		}

		/// 채널로 보낸 요청의 번호. 0은 번호 없음.
		public int FlagRequestId
		{
			get { return GetInt(Flag.RequestIdMask, REQUEST_ID_SHIFT); }
			set { SetInt(Flag.RequestIdMask, value, REQUEST_ID_SHIFT); }
		}

		public static DispatchKind ExtractFlagKind(int signature)
		{
			return (DispatchKind)(signature & (int)Flag.KindMask);
		}

		/// last 다음의 요청 번호. 0을 건너뛰고 한 바퀴 돈다.
		public static int GetNextRequestId(int last)
		{
			var next = last + 1;
			return (next <= 0 || MAX_REQUEST_ID < next) ? 1 : next;
		}

		protected bool GetFlag(Flag flag)
		{
			return (FlagValue & flag) != 0;
		}

		protected void SetFlag(Flag flag, bool on)
		{
			FlagValue = on ? (FlagValue | flag) : (FlagValue & ~flag);
		}

		int GetInt(Flag mask, int shift)
		{
			return ((int)FlagValue & (int)mask) >> shift;
		}

		void SetInt(Flag mask, int value, int shift)
		{
			FlagValue = (Flag)(((int)FlagValue & ~(int)mask) | ((value << shift) & (int)mask));
		}
	}
}
