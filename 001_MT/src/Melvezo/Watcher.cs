/*
 * Collects the static fields of classes marked with DevVariableGroupAttribute as DevVariables,
 * keyed by full name. Each change is sent through GameSystem.Dispatch as two messages: a typed
 * value message filtered by that name, then an unfiltered Reporting message with the string value.
 * Changes are caught in two ways: EditVariable, called directly or from the editor's
 * VariableEdited message, or Update, which compares each string value with the last one reported.
 * Initialize and Cleanup register and unregister the [Handler] methods, and Cleanup also drops
 * every variable. Nothing is found by name or by Update until RegisterDevVariableGroups has run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// Watches the dev variables (static fields of [DevVariableGroup] classes): edits them by name
	/// ("Group.Field") and tells when one changes, with the name as filter.
	/// </summary>
	public class Watcher
	{
		public class BoolChanged : MessageBase
		{
			public bool Value;
		}

		public class IntChanged : MessageBase
		{
			public int Value;
		}

		public class FloatChanged : MessageBase
		{
			public float Value;
		}

		// Editor link
		[Serializable]
		public class ListCall : MessageBase
		{
		}

		[Serializable]
		public class VariablesListed : MessageBase
		{
			public List<string> Variables = new List<string>();
		}

		[Serializable]
		public class VariableEdited : MessageBase
		{
			public string Name;
			public string Value;
		}

		[Serializable]
		public class ExecuteCommandLine : MessageBase
		{
			public string CommandLine;
		}

		[Serializable]
		public class Reporting : MessageBase
		{
			public string Name;
			public string Value;
		}


		public List<DevVariable> DevVariables = new List<DevVariable>();

		private Dictionary<string, DevVariable> nameToVariable = new Dictionary<string, DevVariable>();
		private Dictionary<DevVariable, string> lastValues = new Dictionary<DevVariable, string>();


		public void Initialize()
		{
			GameSystem.Dispatcher.RegisterMethods(this);
		}

		public void Cleanup()
		{
			GameSystem.Dispatcher.UnregisterMethods(this);
			DevVariables.Clear();
			nameToVariable.Clear();
			lastValues.Clear();
		}

		public void RegisterDevVariableGroups()
		{
			foreach (var type in GameSystem.AssemblyCatalog.Find<DevVariableGroupAttribute>())
			{
				foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (field.IsLiteral || field.IsInitOnly || !VariableReferencer.IsSupportedType(field))
						continue;

					var v = new DevVariable(null, field, type.Name);
					// The first field found with a full name keeps it and a later duplicate is
					// skipped, so running this again adds no variable twice.
					if (!nameToVariable.TryAdd(v.FullName, v))
						continue;

					DevVariables.Add(v);
					// The starting value becomes the baseline, so Update stays silent for this
					// variable until its value changes.
					lastValues[v] = v.Reference.StringValue;
				}
			}
		}

		public bool EditVariable(string name, bool value)
		{
			var v = Find(name);
			if (v == null)
				return false;
			v.Reference.BoolValue = value;
			// Report runs even when the new value equals the old one, so every successful edit
			// dispatches messages.
			Report(v);
			return true;
		}

		public bool EditVariable(string name, int value)
		{
			var v = Find(name);
			if (v == null)
				return false;
			v.Reference.IntValue = value;
			Report(v);
			return true;
		}

		public bool EditVariable(string name, float value)
		{
			var v = Find(name);
			if (v == null)
				return false;
			v.Reference.FloatValue = value;
			Report(v);
			return true;
		}

		public bool EditVariable(string name, string value)
		{
			var v = Find(name);
			if (v == null)
				return false;
			v.Reference.StringValue = value;
			Report(v);
			return true;
		}

		// Tells the changes made to the fields directly.
		public void Update()
		{
			for (int i = 0; i < DevVariables.Count; i++)
			{
				var v = DevVariables[i];
				// Variables added by RegisterDevVariableGroups have a lastValues entry set at
				// registration, which this lookup relies on.
				if (v.Reference.StringValue != lastValues[v])
					Report(v);
			}
		}


		private DevVariable Find(string name)
		{
			DevVariable v;
			if (!nameToVariable.TryGetValue(name, out v))
			{
				Debug.LogWarning("Watcher.EditVariable(): No such dev variable: " + name);
				return null;
			}
			return v;
		}

		private void Report(DevVariable v)
		{
			var value = v.Reference.StringValue;
			// The baseline is updated before dispatching, so the next Update does not report this
			// same value again.
			lastValues[v] = value;

			var r = v.Reference;
			// Enums go out as IntChanged. A type that is none of bool, int, enum or float gets
			// only the Reporting message.
			if (r.IsBool)
				GameSystem.Dispatch(new BoolChanged { Value = r.BoolValue }, v.FullName);
			else if (r.IsInt || r.IsEnum)
				GameSystem.Dispatch(new IntChanged { Value = r.IntValue }, v.FullName);
			else if (r.IsFloat)
				GameSystem.Dispatch(new FloatChanged { Value = r.FloatValue }, v.FullName);

			GameSystem.Dispatch(new Reporting { Name = v.FullName, Value = value });
		}

		[Handler]
		void Handler(ListCall msg)
		{
			// Answers a ListCall with each variable's Serialize() string, in registration order.
			var listed = new VariablesListed();
			for (int i = 0; i < DevVariables.Count; i++)
				listed.Variables.Add(DevVariables[i].Serialize());
			GameSystem.Dispatch(listed);
		}

		[Handler]
		void Handler(VariableEdited msg)
		{
			// The editor sends the value as text, so the string overload applies. An unknown name
			// only logs a warning.
			EditVariable(msg.Name, msg.Value);
		}

		[Handler]
		void Handler(ExecuteCommandLine msg)
		{
			GameSystem.CommandManager.Execute(msg.CommandLine);
		}
	}
}
