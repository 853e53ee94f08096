namespace Melvezo
{
	/// <summary>
	/// Only classes can carry this attribute, and by default they are loaded in play mode.
	/// </summary>
	[System.AttributeUsageAttribute(System.AttributeTargets.Class)]
	public class RegisterOnLoadAttribute : System.Attribute
	{
		// If the class is for coding assist and should be not loaded in scene, set this true.
		public bool DontLoadOnPlayMode = false;
	}
}
