using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 우편함의 메일
    /// </summary>
    public class Mail
    {
        public long Id;
        public long SenderId;
        public string SenderDisplayName;
        public MailType Type;
        public string Title;
        /// <summary>
        /// 본문 또는 MailContent 의 번호
        /// </summary>
        public string Content;
        public DateTime TimeToSendUtc;
        public DateTime ExpiredAtUtc;
        public List<ServerItem> Attachments = new List<ServerItem>();

        /// <summary>
        /// 만료 시각이 정해진 메일인지의 여부
        /// </summary>
        public bool IsExpirable { get { return ExpiredAtUtc != default(DateTime) && ExpiredAtUtc != DateTime.MaxValue; } }
    }
}
