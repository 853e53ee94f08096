/*
 * Attributes that tag a field with the direction it travels in a request-reply message: Request,
 * Reply or Both, stored in the public Direction field. Each subclass fixes one of those three
 * values in its constructor, and every one of them may only be placed on fields.
 */
namespace Melvezo
{
	///
	/// 메세지의 데이터 방향.
	///
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class RequestDirectionAttribute : global::System.Attribute
	{
		/// Direction.
		public RequestDirection Direction;


		///
		/// RequestDirectionAttribute.
		///
		/// Direction.
		public RequestDirectionAttribute(RequestDirection direction)
		{
			this.Direction = direction;
		}
	}


	/// 질의 RequesteDirectionAttribute.
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class RequestAttribute : RequestDirectionAttribute { public RequestAttribute() : base(RequestDirection.Request) { } }


	/// 응답 RequesteDirectionAttribute.
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class ReplyAttribute : RequestDirectionAttribute { public ReplyAttribute() : base(RequestDirection.Reply) { } }


	/// 질의-응답 RequesteDirectionAttribute.
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class RequestReplyAttribute : RequestDirectionAttribute { public RequestReplyAttribute() : base(RequestDirection.Both) { } }


	/// <summary>
	/// The Query variants set the same three directions as Request, Reply and RequestReply; the
	/// Direction values match, and only the attribute type tells them apart.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class QueryRequestAttribute : RequestDirectionAttribute { public QueryRequestAttribute() : base(RequestDirection.Request) { } }
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class QueryReplyAttribute : RequestDirectionAttribute { public QueryReplyAttribute() : base(RequestDirection.Reply) { } }
	[global::System.AttributeUsage(global::System.AttributeTargets.Field)]
	public class QueryRequestReplyAttribute : RequestDirectionAttribute { public QueryRequestReplyAttribute() : base(RequestDirection.Both) { } }
}
