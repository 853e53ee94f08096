namespace Melvezo
{
	/// [Handler]/[Part]/프로토콜에 쓰는 특수 필터.
	/// This: 등록하는 객체 자신이 필터가 된다.
	/// Override: 등록할 때 넘겨준 overrideFilter가 필터가 된다.
	public enum Filter
	{
		This,
		Override,
	}
}
