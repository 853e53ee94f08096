/*
 * Turns methods marked with DevCommandAttribute on any object into named commands that can be run
 * from a text command line, a dispatcher message or a bound key. RegisterMethods reflects over an
 * object's type once and caches the result per Type. It then builds a typed delegate for each
 * valid method, adds it to the shared Commands list and announces public commands with a
 * CommandAdded message. Execute splits a line with ArgLine and matches the first word against
 * command names. It converts the remaining words to each parameter's type and calls the delegate,
 * handing IEnumerator results to Chore. UnregisterMethods only works for a type that
 * RegisterMethods has already cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
 
namespace Melvezo
{
	public class DevCommandManager
	{
		/// <summary>
		/// All four switches start on. keyHandler is created once, so registering and removing the
		/// key handler both pass the same delegate object.
		/// </summary>
		public DevCommandManager()
		{
			IsEnabled = true;
			CommandInsensitive = true;
			UseKeyBind = true;
			UseClickBind = true;
 
			keyHandler = KeyHandler;
		}
 
 
		#region Properties
		public bool IsEnabled { get; set; }
		/// <summary>
		/// Selects ordinal case-insensitive rather than exact ordinal matching in FindCommand; it
		/// is read on every lookup, so changing it later affects existing commands too.
		/// </summary>
		public bool CommandInsensitive { get; set; }
		public bool UseKeyBind { get; set; }
		public bool UseClickBind { get; set; }
		#endregion
 
 
		/// <summary>
		/// Hands this instance to the dispatcher; the [Handler] methods below are what take its
		/// ExecuteCommandLineCall and RefreshCall messages.
		/// </summary>
		public void Initialize()
		{
			GameSystem.Dispatcher.RegisterMethods(this);
		}
 
		/// <summary>
		/// Empties Commands directly instead of going through Unregister, so no CommandRemoved
		/// messages are dispatched; dropping classInfoes means the next registration reflects over
		/// each type again.
		/// </summary>
		public void Cleanup()
		{
			GameSystem.Dispatcher.UnregisterMethods(this);
			Commands.Clear();
			classInfoes.Clear();
		}
 
 
		#region Execute command line
 
		// Execute by string
		public bool Execute(string commandline)
		{
			// Args[0] is the command name, and the whole list is passed on so that Invoke skips
			// index 0 when reading arguments; a line with no args returns false.
			ArgLine argLine = new ArgLine(commandline);
			if(argLine.Args.Count < 1)
				return false;
 
			Command foundCommand = FindCommand(argLine.Args[0]);
			if(foundCommand==null)
			{
				Debug.Log("DevCommandManager.Execute(): No Such Command: " + argLine.Args[0]);
				return false;
			}
 
			// Returns true once a command is found, even if Invoke then rejects the argument count
			// or a parse; those cases only log.
			Invoke(foundCommand, argLine.Args);
			return true;
		}
 
		// Execute Command object with arguments
		// One use case - Execute command binded to dev screen button and send the arguments input by press dev screen's textbox(es).
		public bool Execute(Command command, object[] args)
		{
			// The args are already typed objects and go straight to the delegate, so their count
			// and types must fit the method; a mismatch is caught in Invoke and gives false.
			return Invoke(command, args);
		}
 
		#endregion
 
 
 
 
		/// <summary>
		/// Does nothing while IsEnabled is false. Reflection runs only the first time a Type is
		/// seen; later objects of that Type reuse the cached CommandInfo list but get their own
		/// delegates bound to obj.
		/// </summary>
		public void RegisterMethods(object obj)
		{
			if(!IsEnabled)
				return;
 
			Type type = obj.GetType();
 
			ClassInfo classInfo = classInfoes.GetOrDefault(type);
			if(classInfo == null)
				classInfo = CreateClassInfo(type);
 
			for(int iCommand=0; iCommand<classInfo.Commands.Count; ++iCommand)
			{
				var cinfo = classInfo.Commands[iCommand];
				// Names are global across all registered objects, so a second instance of the same
				// type, or any other type with a matching adjusted name, has that command skipped
				// with a warning and the first registration keeps the name.
				if(FindCommand(cinfo.Name) != null)
				{
					Debug.LogWarning("DevCommandManager.RegisterMethods(): Command Name Duplicated: " + cinfo.Name);
					continue;
				}
 
				Command newCommand = new Command();
				newCommand.Info = cinfo;
				// Static methods are bound without a target. The false argument makes
				// CreateDelegate return null instead of throwing when the method does not fit
				// MethodType.
				newCommand.Dg = cinfo.MethodInfo.IsStatic ?
					Delegate.CreateDelegate(cinfo.MethodType, cinfo.MethodInfo, false) :
					Delegate.CreateDelegate(cinfo.MethodType, obj, cinfo.MethodInfo, false);
				if(newCommand.Dg == null)
				{
					Debug.LogError("DevCommandManager.RegisterMethods(): Failed to create delegate: " + cinfo.MethodInfo.DumpString());
					continue;
				}
 
				Register(newCommand);
			}
		}
 
		/// <summary>
		/// Removes by name, not by owner: for each command the type declares, whichever command
		/// currently holds that name is unregistered, whichever object it was registered from.
		/// </summary>
		public void UnregisterMethods(object obj)
		{
			if(!IsEnabled)
				return;
 
			Type type = obj.GetType();
			ClassInfo classInfo = classInfoes.GetOrDefault(type);
			if(classInfo == null)
			{
				Debug.LogError("DevCommandManager.UnregisterMethods(): Type never registered: " + type);
				return;
			}
 
			for(int iCommand=0; iCommand<classInfo.Commands.Count; ++iCommand)
			{
				var cinfo = classInfo.Commands[iCommand];
				Command command = FindCommand(cinfo.Name);
				if(command == null)
				{
					Debug.Log("DevCommandManager.UnregisterMethods(): Can't find the command: " + cinfo.Name);
					continue;
				}
 
				// Unregister command
				Unregister(command);
			}
		}
 
 
 
 
		// External
		[Handler]
		void Handler_ExecuteCommandLine(ExecuteCommandLineCall msg)
		{
			Execute(msg.CommandLine);
		}
 
		/// <summary>
		/// Re-announces every registered command in list order; DispatchCommandAdded still skips
		/// non-public ones.
		/// </summary>
		[Handler]
		void Handler_RefreshRequest(RefreshCall msg)
		{
			for(int iCommand=0; iCommand<Commands.Count; ++iCommand)
			{
				var command = Commands[iCommand];
				DispatchCommandAdded(command);
			}
		}
 
		/// <summary>
		/// Runs every command whose cached Key equals the message filter, with no arguments. A
		/// command that has parameters but shares the key fails the count check in Invoke and only
		/// logs.
		/// </summary>
		void KeyHandler(InputModule.KeyDowned msg)
		{ 
			for(int iCommand=0; iCommand<Commands.Count; ++iCommand)
			{
				var command = Commands[iCommand];
				if(!msg.Filter.Equals(command.Info.Key))
					continue;
 
				Invoke(command, (List<string>)null);
			}
		}
 
		#region Commands
		/// <summary>
		/// Message types exchanged through GameSystem.Dispatch; CommandAdded and CommandRemoved are
		/// sent from here, RefreshCall and ExecuteCommandLineCall are handled here.
		/// </summary>
		[Serializable]
		public class CommandAdded : MessageBase
		{
			public string CommandName;
			public string FriendlyName;
			public string Group;
			/// <summary>
			/// ArgumentTypes and ArgumentNames are index-aligned, one entry per method parameter.
			/// </summary>
			public List<Type> ArgumentTypes = new List<Type>();
			public List<string> ArgumentNames = new List<string>();
		}
		[Serializable]
		public class CommandRemoved : MessageBase
		{
			public string CommandName;
		}
		[Serializable]
		public class RefreshCall : MessageBase
		{
		}
		[Serializable]
		public class ExecuteCommandLineCall : MessageBase
		{
			public string CommandLine;
		}
		[Serializable]
		public class SaveFileCall : MessageBase
		{
			public string Category;
			public string Filename;
			public byte[] Data;
		}
		#endregion
 
 
		#region Private
		Action<InputModule.KeyDowned> keyHandler;
		/// <summary>
		/// One message object of each kind is reused for every dispatch and its fields are
		/// overwritten each time, so a receiver holding a reference sees later values.
		/// </summary>
		CommandAdded addedMsg = new CommandAdded();
		CommandRemoved removedMsg = new CommandRemoved();
 
 
 
		#region CommandInfo, ClassInfo and Command
		// Why not reference CommandAttribute directly?
		//	a) We want to keep CommandAttribute class not containing delegate related resources (Delegate or Type)
		//	b) Want to decouple command handling related internal members such as Type, Delegate and KeyCode.
		public class CommandInfo
		{
			public MethodInfo MethodInfo;
			public DevCommandAttribute Attribute;
 
			public string Name;
			public string FriendlyName;
			public string Group;
 
			public Type MethodType;		// generated type by ArgumentType and ReturnType
			public bool IsChore;		// true if return type is IEnumerator

			// Optional
			public KeyBindAttribute KeyBindAttribute;
			public KeyCode Key;			// Cache the key for performance
			public ClickBindAttribute ClickBindAttribute;
			public string ClickName;
 
			/// <summary>
			/// Kept in parameter order; names have their first letter upper-cased by
			/// MakeFirstCharUpper.
			/// </summary>
			public List<Type> ArgumentTypes = new List<Type>();
			public List<string> ArgumentNames = new List<string>();
 
			// Properties
			public bool Public { get { return Attribute.Public; } }
		}
		public class Command
		{
			public CommandInfo Info;
			public Delegate Dg;
		}
 
		// To avoid excessive reflection which is so slow, cache all commands in class.
		class ClassInfo
		{
			public Type Type;
			public List<CommandInfo> Commands = new List<CommandInfo>();	// Commands in the class
		}
		#endregion
 
		Dictionary<Type, ClassInfo> classInfoes = new Dictionary<Type, ClassInfo>();	// Cache ClassInfo by type to avoid all five kind of reflection			
		public List<Command> Commands = new List<Command>();
 
 
		/// <summary>
		/// Linear scan that returns the first match, so registration order decides which command a
		/// name resolves to.
		/// </summary>
		Command FindCommand(string commandName)
		{
			for(int iCommand=0; iCommand<Commands.Count; ++iCommand)
			{
				var command = Commands[iCommand];
				if(string.Compare(command.Info.Name, commandName, CommandInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0)
					return command;
			}
			return null;
		}
 
		/// <summary>
		/// Collects every method with DevCommandAttribute, public or not, static or instance. A
		/// method with any parameter other than bool, int, float or string is logged and left out.
		/// The result is added to classInfoes, and Add would throw on a repeated Type, which
		/// RegisterMethods avoids by checking the cache first.
		/// </summary>
		ClassInfo CreateClassInfo(Type type)
		{
			ClassInfo newClassInfo = new ClassInfo();
			newClassInfo.Type = type;
 
			// For each public/non-public methods
			foreach(var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
			{
				DevCommandAttribute commandAttribute = method.GetAttribute<DevCommandAttribute>();
				if(commandAttribute == null)
					continue;
 
				var parameters = method.GetParameters();
				// Check invalid parameters
				for(int iParam=0; iParam<parameters.Length; iParam++)
				{
					Type paramType = parameters[iParam].ParameterType;
					if(paramType != typeof(bool) &&
						paramType != typeof(int) &&
						paramType != typeof(float) &&
						paramType != typeof(string))
					{
						Debug.LogError("DevCommandManager.CreateClassInfo(): Invalid Parameter Type: " + method.DumpString());
						parameters = null;
						break;
					}
				}
				if(parameters == null)
					continue;
 
 
				CommandInfo commandInfo = new CommandInfo();
				commandInfo.MethodInfo = method;
				commandInfo.Attribute = commandAttribute;
 
				commandInfo.Name = AdjustCommandName(method.Name);
				// FriendlyName falls back to the adjusted Name when the attribute gives none; a
				// null Group becomes an empty string.
				commandInfo.FriendlyName = commandAttribute.FriendlyName.IsNullOrEmpty() ? commandInfo.Name : commandAttribute.FriendlyName;
				commandInfo.Group = commandAttribute.Group ?? String.Empty;
 
				// GetDelegateType returns null, after logging, when the method has more than four
				// parameters.
				commandInfo.MethodType = GetDelegateType(method);
				commandInfo.IsChore = (method.ReturnType == typeof(IEnumerator));
 
				for(int iParam=0; iParam<parameters.Length; iParam++)
				{
					ParameterInfo param = parameters[iParam];
					commandInfo.ArgumentTypes.Add(param.ParameterType);
					commandInfo.ArgumentNames.Add(MakeFirstCharUpper(param.Name));
				}
 
 
				// Optional
				commandInfo.KeyBindAttribute = method.GetAttribute<KeyBindAttribute>();
				// KeyCode.None marks a command with no key bind; Register and Unregister both test
				// for it.
				commandInfo.Key = commandInfo.KeyBindAttribute != null ? commandInfo.KeyBindAttribute.Key : KeyCode.None;
				commandInfo.ClickBindAttribute = method.GetAttribute<ClickBindAttribute>();
				if(commandInfo.ClickBindAttribute != null)
					commandInfo.ClickName = commandInfo.ClickBindAttribute.Name;
 
				newClassInfo.Commands.Add(commandInfo);
			}
 
			classInfoes.Add(newClassInfo.Type, newClassInfo);
			return newClassInfo;
		}
 
		void Register(Command command)
		{
			// Optional
			if(command.Info.Key != KeyCode.None)
			{
				if(command.Info.ArgumentTypes.Count > 0)
					Debug.LogWarning("DevCommandManager.Register(): Can't bind key for command that requires parameters: " + command.Info.MethodInfo.DumpString());
				else
				{
					var inputModule = GameSystem.FindModule<InputModule>();
					if(inputModule != null)
					{
						inputModule.RegisterKey(command.Info.Key);
						GameSystem.Dispatcher.RegisterHandler<InputModule.KeyDowned>(keyHandler, filter:command.Info.Key);
					}
				}
			}
 
			// Appended at the end, so FindCommand and the refresh handler see commands in
			// registration order.
			Commands.Add(command);
			DispatchCommandAdded(command);
		}
 
		void DispatchCommandAdded(Command command)
		{
			// Non-public commands stay callable but are never announced. The message shares the
			// CommandInfo's argument lists by reference.
			if(!command.Info.Public)
				return;
 
			addedMsg.CommandName = command.Info.Name;
			addedMsg.FriendlyName = command.Info.FriendlyName;
			addedMsg.Group = command.Info.Group;
			addedMsg.ArgumentTypes = command.Info.ArgumentTypes;
			addedMsg.ArgumentNames = command.Info.ArgumentNames;
			GameSystem.Dispatch(addedMsg);
		}
 
 
		// Generate Delegate Type
		Type GetDelegateType(MethodInfo method)
		{
			ParameterInfo[] parameters = method.GetParameters();
			if(parameters.Length > 4)
			{
				Debug.LogError("DevCommandManager.GetDelegateType(): Support up to 4 Parameters: " + method.Name);
				return null;
			}
			Type returnType = method.ReturnType;
 
			// One slot per parameter plus one more when the return type is not void.
			Type[] types = new Type[parameters.Length + (returnType != typeof(void) ? 1 : 0)];
			for(int iParameter = 0; iParameter < parameters.Length; iParameter++)
				types[iParameter] = parameters[iParameter].ParameterType;
 
			Type delegateType = null;
			if(returnType != typeof(void))
			{
				types[types.Length - 1] = returnType;
				switch(parameters.Length)
				{
					case 0: delegateType = typeof(Func<>); break;
					case 1: delegateType = typeof(Func<,>); break;
					case 2: delegateType = typeof(Func<,,>); break;
					case 3: delegateType = typeof(Func<,,,>); break;
					case 4: delegateType = typeof(Func<,,,,>); break;
				}
			}
			else
			{
				switch(parameters.Length)
				{
					case 0: return typeof(Action);
					case 1: delegateType = typeof(Action<>); break;
					case 2: delegateType = typeof(Action<,>); break;
					case 3: delegateType = typeof(Action<,,>); break;
					case 4: delegateType = typeof(Action<,,,>); break;
				}
			}
 
			return delegateType.MakeGenericType(types);
		}
 
 
 
		void Unregister(Command command)
		{
			// Uses the same conditions as Register, so a handler is removed only for commands that
			// could have been given one.
			if(command.Info.Key != KeyCode.None && command.Info.ArgumentTypes.Count == 0)
			{
				var inputModule = GameSystem.FindModule<InputModule>();
				if(inputModule != null)
					GameSystem.Dispatcher.UnregisterHandler<InputModule.KeyDowned>(keyHandler, filter:command.Info.Key);
			}
 
			Commands.Remove(command);
 
			DispatchCommandRemoved(command);
		}
 
		void DispatchCommandRemoved(Command command)
		{
			if(!command.Info.Public)
				return;
 
			removedMsg.CommandName = command.Info.Name;
			GameSystem.Dispatch(removedMsg);
		}
 
 
 
		#region Invoke
		/// <summary>
		/// argLine holds the command name at index 0, so parameter i reads argLine[i+1]; a null
		/// list counts as zero arguments, which is how key-bound commands are run. Example: the
		/// line "give 3" for a two-parameter command gives countParam 2 and countArg 1, so it logs
		/// and returns.
		/// </summary>
		void Invoke(Command command, List<string> argLine)
		{
			// Check number of arguments
			int countParam = command.Info.ArgumentTypes.Count;
			int countArg = (argLine == null) ? 0 : argLine.Count-1;
			if(countParam != countArg)
			{
				Debug.Log(string.Format("Command({0}) requires {1} parameters but \"{2}\" passed", command.Info.Name, countParam, countArg));
				return;
			}
 
 
			// Convert arguments into actual parameters
			object[] arguments = new object[countParam];
			for(int iParam=0; iParam<arguments.Length; ++iParam)
			{
				string strArg = argLine[iParam+1];
 
				Type paramType = command.Info.ArgumentTypes[iParam];
				if(paramType == typeof(bool))
				{
					bool b;
					if(!StringConv.TryParse(strArg, out b))
					{
						Debug.Log(string.Format("Command({0}) requires Bool parameter({1}) but \"{2}\" passed", command.Info.Name, iParam+1, strArg));
						return;
					}
					arguments[iParam] = b;
				}
				else if(paramType == typeof(int))
				{
					int n;
					if(!StringConv.TryParse(strArg, out n))
					{
						Debug.Log(string.Format("Command({0}) requires Int parameter({1}) but \"{2}\" passed", command.Info.Name, iParam+1, strArg));
						return;
					}
					arguments[iParam] = n;
				}
				else if(paramType == typeof(long))
				{
					long n;
					if(!StringConv.TryParse(strArg, out n))
					{
						Debug.Log(string.Format("Command({0}) requires Long parameter({1}) but \"{2}\" passed", command.Info.Name, iParam+1, strArg));
						return;
					}
					arguments[iParam] = n;
				}
				else if(paramType == typeof(float))
				{
					float f;
					if(!StringConv.TryParse(strArg, out f))
					{
						Debug.Log(string.Format("Command({0}) requires Float parameter({1}) but \"{2}\" passed", command.Info.Name, iParam+1, strArg));
						return;
					}
					arguments[iParam] = f;
				}
				else if(paramType == typeof(string))
					arguments[iParam] = strArg;
				else
				{
					Debug.LogError("DevCommandManager.Invoke(): Unknown Paramter Type. Can't reach here");	// Checked in CreateClassInfo
					return;
				}
			}
 
			Invoke(command, arguments);
		}
 
		/// <summary>
		/// Any exception, including a wrong argument count or type from DynamicInvoke, is logged
		/// and gives false. For IEnumerator methods the call only creates the iterator, which is
		/// then handed to Chore.Execute.
		/// </summary>
		bool Invoke(Command command, object[] args)
		{
			try
			{
				if(command.Info.IsChore)
				{
					object iter = command.Dg.DynamicInvoke(args);
					Chore.Execute(iter as IEnumerator);
				}
				else
					command.Dg.DynamicInvoke(args);
				return true;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
			return false;
		}
 
		#endregion
 
 
 
		string MakeFirstCharUpper(string name)
		{
			// Empty names are returned unchanged, so index 0 is never read on an empty string.
			if(name.Length > 0)
				return char.ToUpper(name[0]) + name.Substring(1);
			else
				return name;
		}
 
		#region Methods for command name adjusting
		string AdjustCommandName(string rawName)
		{
			rawName = rawName.RemovePrefix("Dev_");
			rawName = rawName.RemovePrefix("Command_");
			rawName = rawName.RemoveSuffix("DevCommand");
			rawName = rawName.RemoveSuffix("Command");
 
			return rawName;
		}
		#endregion
		#endregion
	}
}
