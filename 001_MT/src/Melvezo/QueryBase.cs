namespace Melvezo
{
	/// 즉시 답을 받는 질의. 핸들러가 필드를 채워 준다.
	///   if (query.Query() && query.Value ...)
	public abstract class QueryBase : MessageCore
	{
		/// 처리한 핸들러가 있으면 true.
		public bool Query(object filter = null)
		{
			return Cord.GetCurrentDispatcher().Query(null, this, filter);
		}
	}
}
