/*
 * Declares attributes that mark methods as developer commands, key bindings or click bindings.
 * MeansImplicitUse tells JetBrains analysis that the marked methods are used even though nothing
 * calls them directly.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;


namespace Melvezo
{
	[AttributeUsage(AttributeTargets.Method)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]
	public class DevCommandAttribute : Attribute
	{
		public string Group;
		public string FriendlyName;
		/// <summary>
		/// Defaults to true and can be changed only through a named argument.
		/// </summary>
		public bool Public = true;

		public DevCommandAttribute(string group = null, string friendlyName = null)
		{
			Group = group;
			FriendlyName = friendlyName;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]
	public class KeyBindAttribute : Attribute
	{
		public KeyCode Key { get; private set; }

		/// <summary>
		/// Leaves Key at its default value, KeyCode.None.
		/// </summary>
		public KeyBindAttribute()
		{ }

		public KeyBindAttribute(KeyCode key)
		{
			Key = key;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]
	public class ClickBindAttribute : Attribute
	{
		public string Name { get; private set; }

		public ClickBindAttribute(string name)
		{
			Name = name;
		}
	}
}
