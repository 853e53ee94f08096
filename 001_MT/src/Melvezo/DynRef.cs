namespace Melvezo
{
	/// <summary>
	/// A reference to a module looked up when it is used, for static code that lives longer than
	/// the modules: static DynRef&lt;ServerModule&gt; server = null; ... server.Ref.UserId
	/// </summary>
	public struct DynRef<T> where T : class, IModule
	{
		public T Ref { get { return GameSystem.FindModule<T>(); } }

		// Lets a field be declared "= null" (nothing to hold: the module is found on use).
		public static implicit operator DynRef<T>(T module)
		{
			return new DynRef<T>();
		}
	}
}
