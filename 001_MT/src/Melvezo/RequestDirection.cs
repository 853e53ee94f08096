namespace Melvezo
{
	/// 요청 메시지의 필드가 어느 쪽에 실리는지: 요청, 응답, 둘 다.
	public enum RequestDirection
	{
		Request = 1,
		Reply = 2,
		Both = Request | Reply,
	}
}
