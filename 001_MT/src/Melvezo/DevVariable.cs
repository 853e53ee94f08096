/*
 * Wraps reflected fields so a developer screen can read and write them as bool, int, float, string
 * or enum whatever their declared type. VariableReferencer holds getter and setter closures over
 * one target and field and converts between the requested and actual type on each access.
 * DevVariable pairs a referencer with a group-qualified name, bind and separator flags and slider
 * limits taken from DevVariableRangeAttribute. Serialize flattens it into one pipe-separated line.
 * ReportVariable is a separate holder that raises Dirty when its value changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
 
namespace Melvezo
{
	/// <summary>
	/// Type comes from the field at construction; each property casts the boxed value to bool, int,
	/// float or string and treats any other type as an enum, so IsSupportedType should pass first.
	/// </summary>
	public class VariableReferencer
	{
		public Type Type { get; private set; }
 
		public bool IsBool { get { return Type == typeof(bool); } }
		public bool IsInt { get { return Type == typeof(int); } }
		public bool IsFloat { get { return Type == typeof(float); } }
		public bool IsString { get { return Type == typeof(string); } }
		public bool IsEnum { get { return Type.IsEnum; } }
 
		public bool BoolValue
		{
			get
			{
				// Non-zero int or float reads as true, and a string is tested with
				// IsBoolTrueString; an enum always reads false.
				if(Type == typeof(bool))	return (bool)getter();
				if(Type == typeof(int))		return ((int)getter()) != 0;
				if(Type == typeof(float))	return ((float)getter()) != 0;
				if(Type == typeof(string))	return ((string)getter()).IsBoolTrueString();
				return false;	// Enum
			}
			set
			{
				if(Type == typeof(bool))	setter(value);
				else if(Type == typeof(int))	setter(value ? 1 : 0);
				else if(Type == typeof(float))	setter(value ? 1 : 0);
				else if(Type == typeof(string))	setter(value ? "True" : "False");	
				else	setter(null);	// Enum
			}
		}
 
		public int IntValue
		{
			get
			{
				if(Type == typeof(int))	return (int)getter();
				if(Type == typeof(bool))	return ((bool)getter()) ? 1 : 0;
				// The float is truncated toward zero, so 2.9 gives 2 and -2.9 gives -2.
				if(Type == typeof(float))	return (int)((float)getter());
				if(Type == typeof(string))	return ((string)getter()).ToInt();
				return (int)getter();	// Enum
			}
			set
			{
				// For an enum field the int is turned into the enum with Enum.ToObject, which also
				// accepts values outside the defined members.
				if(Type == typeof(int))	setter(value);
				else if(Type == typeof(bool))	setter(value != 0);
				else if(Type == typeof(float))	setter(value);
				else if(Type == typeof(string))	setter(value.ToString());
				else setter(Enum.ToObject(Type, value));	// Enum
			}
		}
 
		public float FloatValue
		{
			get
			{
				if(Type == typeof(float))	return (float)getter();
				if(Type == typeof(bool))	return ((bool)getter())==true ? 1 : 0;
				if(Type == typeof(int))		return (int)getter();
				if(Type == typeof(string))	return ((string)getter()).ToFloat();
				return 0;	// Enum
			}
			set
			{
				// Writing to an int field casts, so 3.7 is stored as 3; a bool field gets true for
				// any non-zero value.
				if(Type == typeof(float))	setter(value);
				else if(Type == typeof(bool))	setter(value != 0);
				else if(Type == typeof(int))	setter((int)value);
				else if(Type == typeof(string))	setter(value.ToString());
				else setter(null);	// Enum
			}	
		}
 
		public string StringValue
		{
			get
			{
				if(Type == typeof(string))	return (string)getter();
				if(Type == typeof(bool))	return ((bool)getter())==true ? "True" : "False";
				if(Type == typeof(int))		return ((int)getter()).ToString();
				if(Type == typeof(float))	return ((float)getter()).ToString();
				// Enum ToString gives the member name for defined values.
				return getter().ToString();	// Enum
			}
			set
			{
				if(Type == typeof(string))	setter(value);
				else if(Type == typeof(bool))	setter(value.IsBoolTrueString());
				else if(Type == typeof(int))	setter(value.ToInt());
				else if(Type == typeof(float))	setter(value.ToFloat());
				else setter(EnumEx.Parse(Type, value, false));	// Enum
			}
		}
 
		public object EnumValue
		{
			get
			{
				if(IsEnum)	return getter();
				if(Type == typeof(bool))	return null;
				// An int field returns its boxed int rather than an enum value.
				if(Type == typeof(int))		return getter();
				if(Type == typeof(float))	return null;
				return EnumEx.Parse(Type, (string)getter(), false);	// String
			}
			set
			{
				if(IsEnum)	setter(value);
				else if(Type == typeof(bool))	setter(false);
				else if(Type == typeof(int))	setter(0);
				else if(Type == typeof(float))	setter(0);
				else setter(value.ToString());	// String
			}
		}
		
		Action<object> setter;
		Func<object> getter;
		public VariableReferencer(object target, FieldInfo fieldInfo)
		{
			Type = fieldInfo.FieldType;
		
			// The closures capture target and fieldInfo, so every access reads or writes the live
			// field through reflection rather than a stored copy.
			getter = () => fieldInfo.GetValue(target);
			setter = obj => fieldInfo.SetValue(target, obj);
		}
		public static bool IsSupportedType(FieldInfo fieldInfo)
		{
			var type = fieldInfo.FieldType;
			// Exact type match, so fields of types such as long or double are rejected.
			return type == typeof(bool) ||
				type == typeof(int) ||
				type == typeof(float) ||
				type == typeof(string) ||
				type.IsEnum;
		}
	}
 
	public class DevVariable
	{
		public string Name;
		public string FullName;
 
		public VariableReferencer Reference;
 
		public class SliderDesc
		{
			public int IntMin;
			public int IntMax;
			public int IntStep;
			public float FloatMin;
			public float FloatMax;
			public float FloatStep;
			/// <summary>
			/// All limits default to zero, which the properties below treat as no range.
			/// </summary>
			public string FormatString = "F";
 
			// For informations, IntMin==IntMax or Float==FloatMax means DISABLED.
			public bool IsIntRanged { get { return IntMin != IntMax; } }
			public bool IsFloatRanged { get { return FloatMin != FloatMax; } }
			public bool IsRanged { get { return IsIntRanged || IsFloatRanged; } }
		};
		public SliderDesc SliderInfo;
 
		public bool ShouldScreenBinded;
		public bool IsSeparatorRequired;
		public bool Dirty;
 
		/// <summary>
		/// A non-empty name replaces the field name; FullName joins group and name with a dot, for
		/// example group "Player" and field lives give "Player.lives".
		/// </summary>
		public DevVariable(object target, FieldInfo fieldInfo, string groupName, string name=null)
		{
			Name = name.IsNullOrEmpty() ? fieldInfo.Name : name;
			FullName = groupName + "." + Name;
			ShouldScreenBinded = fieldInfo.HasAttribute<DevVariableBindAttribute>();
			IsSeparatorRequired = fieldInfo.HasAttribute<DevVariableSeparatorAttribute>();
			Reference = new VariableReferencer(target, fieldInfo);
 
			ParseSliderInfo(fieldInfo);
		}
 
		// To be sent to Editor
		public string Serialize()
		{
			// Ten fields in fixed order; enums send the full type name, other types the short one.
			// Example: an int field lives with value 3 and range (0, 10) gives
			// "Player.lives|Int32|3|0|10|1|0|0|0|False".
			return string.Format(@"{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}",
				FullName,
				Reference.IsEnum ? Reference.Type.FullName : Reference.Type.Name,
				Reference.StringValue,
				SliderInfo.IntMin,
				SliderInfo.IntMax,
				SliderInfo.IntStep,
				SliderInfo.FloatMin,
				SliderInfo.FloatMax,
				SliderInfo.FloatStep,
				IsSeparatorRequired
				);
		}
 
		/// <summary>
		/// Without a range attribute every limit stays zero, meaning no slider. Otherwise the
		/// attribute's own SliderDesc instance is used and adjusted in place.
		/// </summary>
		void ParseSliderInfo(FieldInfo fieldInfo)
		{
			DevVariableRangeAttribute rangeAttr = fieldInfo.GetAttribute<DevVariableRangeAttribute>();
			if(rangeAttr == null)
			{
				SliderInfo = new SliderDesc();
				return;
			}
			SliderInfo = rangeAttr.Desc;
 
			// Wrong range type detected!! Change range type to match with var type. (This wil be to coder's intention)
			if(Reference.IsFloat && SliderInfo.IsIntRanged)
			{
				// Example: int range (0, 10, 1) on a float field becomes FloatMin 0, FloatMax 10,
				// FloatStep 1, and clearing the int limits makes IsIntRanged false.
				SliderInfo.FloatMin = SliderInfo.IntMin;
				SliderInfo.FloatMax = SliderInfo.IntMax;
				SliderInfo.FloatStep = SliderInfo.IntStep;
				SliderInfo.IntMin = SliderInfo.IntMax = 0;
			}
			else if(Reference.IsInt && SliderInfo.IsFloatRanged)
			{
				Debug.Log(string.Format("DevVariable.ParseSliderInfo(): {0} is int type but ranged by float", FullName));
				// Float limits are truncated, so (0.5, 9.9, 0.1) on an int field gives IntMin 0,
				// IntMax 9 and IntStep 0.
				SliderInfo.IntMin = (int)SliderInfo.FloatMin;
				SliderInfo.IntMax = (int)SliderInfo.FloatMax;
				SliderInfo.IntStep = (int)SliderInfo.FloatStep;
				SliderInfo.FloatMin = SliderInfo.FloatMax = 0;
			}			
		}
	}
 
	#region DevVariable Attributes
	[AttributeUsage(AttributeTargets.Class)]
	public class DevVariableGroupAttribute : Attribute
	{}
	[AttributeUsage(AttributeTargets.Field)]
	public class DevVariableBindAttribute : Attribute
	{}
	[AttributeUsage(AttributeTargets.Field)]
	public class DevVariableRangeAttribute : Attribute
	{
 
		public DevVariable.SliderDesc Desc;
		/// <summary>
		/// The int form defaults step to 1; the float form defaults step to 0 and keeps the given
		/// format string.
		/// </summary>
		public DevVariableRangeAttribute(int min, int max, int step=1)
		{
			Desc = new DevVariable.SliderDesc();
			Desc.IntMin = min;
			Desc.IntMax = max;
			Desc.IntStep = step;
		}
		public DevVariableRangeAttribute(float min, float max, float step=0, string formatString="F")
		{
			Desc = new DevVariable.SliderDesc();
			Desc.FloatMin = min;
			Desc.FloatMax = max;
			Desc.FloatStep = step;
			Desc.FormatString = formatString;
		}
	}
 
	[AttributeUsage(AttributeTargets.Field)]
	public class DevVariableSeparatorAttribute : Attribute
	{}
	#endregion
 
 
	/// <summary>
	/// Both constructors start with Dirty set; nothing here clears it, so the reader resets it
	/// after reporting.
	/// </summary>
	public class ReportVariable<T>
	{
		public T RawValue;
		public bool Dirty;
 
		public ReportVariable()
		{
			RawValue = default(T);
			Dirty = true;
		}
		public ReportVariable(T value)
		{
			RawValue = value;
			Dirty = true;
		}
 
		public T Value
		{
			get { return RawValue; }
			set
			{
				// Assigning a value equal under EqualityComparer<T>.Default leaves Dirty
				// untouched, while Set marks it dirty every time.
				if(EqualityComparer<T>.Default.Equals(RawValue, value))
					return;
 
				Dirty = true;
				RawValue = value;
			}
		}
		public void Set(T value)
		{
			RawValue = value;
			Dirty = true;
		}
 
		// IMPLICIT CAST!!
		public static implicit operator T(ReportVariable<T> v)
		{ return v.RawValue; }
	}
}
