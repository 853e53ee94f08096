/*
 * Turns a parsed SimpleJSON node into an instance of a requested type by reflection.
 * GenerateResult logs the target type through Unity's Debug.Log, calls GenerateObject and casts
 * its result to T. GenerateObject reads primitives and strings from the node, fills lists,
 * dictionaries and arrays element by element, and for other classes creates an instance and sets
 * each public field from the JSON key of the same name, recursing into nested classes.
 * NXPToyMapResult skips reflection and is built directly.
 */
using System;
using System.Collections.Generic;
using WELVIVIK;
using WELVIVIK.Promotion;
using WELVIVIK.Service;
using WELVIVIK.Auth;
using SimpleJSON;
using System.Reflection;
using UnityEngine;
namespace WELVIVIK
{
	public class NXPResultBuilder
	{
		public static T GenerateResult<T>(JSONNode node)
		{
			Debug.Log("GenerateResult Type : " + typeof(T));	


			// GenerateObject runs with its default depth of 1, which marks the node as the
			// top-level result.
			return (T)GenerateObject( typeof(T), node );
		}

		private static System.Object GenerateObject( Type t, JSONNode node, int depth = 1)
		{

			if ( t == null || node == null )
				return null;

			// This check runs before the depth increment, so the map result is built the same way
			// at any depth: result keeps the raw result subtree unconverted and resultJson keeps
			// the whole node.
			if ( t.FullName == "WELVIVIK.NXPToyMapResult")
			{
				return new NXPToyMapResult()
				{
					result = node["result"],
					requestTag = (NPRequestTypeTag) node["requestTag"].AsInt,
					errorCode = node["errorCode"].AsInt,
					errorText = node["errorText"].Value,
					errorDetail = node["errorDetail"].Value,
					resultJson = node
				};
					
			}

			// After this step a top-level call has depth 2, the only depth at which resultJson is
			// assigned below.
			depth ++;



			System.Object ret = null;

			string typeName = t.FullName;
			string baseName = t.BaseType.FullName;

			if ( typeName == "System.String" )
			{
				
				return node.Value;
			}
			else if ( typeName == "System.Int32" )
			{

				return node.AsInt;
			}
	        else if ( typeName == "System.Int64" )
			{

				return node.AsLong;
			}
			else if ( typeName == "System.Boolean" )
			{

				return node.AsBool;
			}
			else if ( typeName == "System.Single" )
			{

				return node.AsFloat;
			}
			else if ( typeName == "System.Double" )
			{

				return node.AsDouble;
			}
			else if ( typeName.StartsWith("System.Collections.Generic.List") ) // Generic List
			{

				Type genericType = t.GetGenericArguments()[0];

				System.Object list = Activator.CreateInstance(t);

				for ( int i = 0; i < node.Count; i++ )
				{
					// Elements are entered at depth + 2, so an element that is a class never
					// receives resultJson.
					t.GetMethod("Add").Invoke(list, new object[]{ GenerateObject( genericType, node[i], depth +2 ) } );
				}
				return list;
			}
			else if (typeName.StartsWith("System.Collections.Generic.Dictionary")) // Generic Dictionary
			{
				Type keyType = t.GetGenericArguments()[0];
				Type valueType = t.GetGenericArguments()[1];

				System.Object dic = Activator.CreateInstance(t);

				// Dictionary keys are taken by reflection from the node's private m_Dict field; if
				// the node type has no such field the empty dictionary is returned.
				FieldInfo fieldInfo = node.GetType().GetField("m_Dict", BindingFlags.Instance | BindingFlags.NonPublic);

				if (fieldInfo == null)
					return dic;

				System.Object mDict = fieldInfo.GetValue(node);

				System.Object KeysCollection = fieldInfo.FieldType.GetProperty("Keys").GetGetMethod().Invoke(mDict, null);   		        

				String[] keys = new String[(int)(KeysCollection.GetType().GetProperty("Count").GetValue(KeysCollection, null))];

				KeysCollection.GetType().GetMethod("CopyTo").Invoke(KeysCollection, new System.Object[]{ keys, 0 });

				foreach ( String k in keys )
				{

					// Each key and value passes through GenerateObject with the dictionary's key
					// and value types, e.g. {"a":1,"b":2} into Dictionary<String,int> gives a to 1
					// and b to 2.
					t.GetMethod("Add").Invoke(dic, new object[]{  GenerateObject( keyType, k, depth + 2 ), GenerateObject( valueType, node[k], depth + 2 ) } );
				}


				return dic;
			}
			else
			{
				ret = null;

				if (baseName.Equals("System.Array")) // Array
				{
					// The array is sized from node.Count; element types outside the six cases
					// below keep default values.
					ret = Activator.CreateInstance(t, new object[]{node.Count});

					for (int i = 0; i < node.Count; i++)
					{
						switch (typeName) 
						{ 
						case "System.String[]" : ((String[])ret)[i] = node[i].Value; break;							
						case "System.Int32[]" : ((Int32[])ret)[i] = node[i].AsInt; break;
						case "System.Int64[]" : ((Int64[])ret)[i] = node[i].AsLong; break;
						case "System.Boolean[]" : ((Boolean[])ret)[i] = node[i].AsBool; break;
						case "System.Single[]" : ((Single[])ret)[i] = node[i].AsFloat; break;
						case "System.Double[]" : ((Double[])ret)[i] = node[i].AsDouble; break;

						default : break;
						}
					}

					return ret;
				}

				ret = Activator.CreateInstance(t);



				// Example: GenerateResult<NXPToyEnterResult> stores the whole response in
				// resultJson, while its nested ResultSet and that set's members are entered at
				// higher depths and never reach depth 2.
				if ( depth == 2 )
				{
					FieldInfo fieldInfo = t.GetField("resultJson");
					
					if ( fieldInfo != null)
					{
						fieldInfo.SetValue(ret,node);
					}
				}


				// Only public instance fields, inherited ones included, are filled; properties are
				// ignored and names must match JSON keys exactly.
				FieldInfo[] fileds = t.GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public );

				foreach ( FieldInfo info in fileds )
				{
					Type fieldType = info.FieldType;

					JSONNode subNode = node[ info.Name ];

					// A field whose lookup yields null keeps the value from its initializer, e.g.
					// NXPResult's empty errorText.
					if ( subNode == null )
						continue;
					
					if ( fieldType.IsPrimitive )  // primitive
					{
						// Primitive, enum, string, list and dictionary fields restart at depth 1,
						// so only a class field carries the depth forward.
						info.SetValue( ret, GenerateObject( fieldType, subNode, 1 ) );
					}
					else if (fieldType.IsEnum)
					{
						// Enum fields are converted as int values.
						info.SetValue( ret, GenerateObject (typeof(int), subNode, 1) );
					}
					else if ( fieldType.FullName.Equals("System.String") )
					{
						info.SetValue( ret, GenerateObject( fieldType, subNode, 1 ) );
					
					}
					else if ( fieldType.FullName.StartsWith("System.Collections.Generic.List") ) // Generic List
					{
						info.SetValue( ret, GenerateObject( fieldType, subNode, 1 ) );
					}
					else if ( fieldType.FullName.StartsWith("System.Collections.Generic.Dictionary") ) // Generic Dictionary
					{
						info.SetValue( ret, GenerateObject( fieldType, subNode ,1 ));

					}
					else if ( info.FieldType.IsClass )
					{
						info.SetValue( ret, GenerateObject( fieldType, subNode, depth + 2 ) );
					}
				}
			}
			
			return ret;
		}
	}
}
