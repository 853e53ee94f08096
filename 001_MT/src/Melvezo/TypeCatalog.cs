/*
 * Stores each registered instance in one ObjectContainer for every type it is assignable to: its
 * class chain below object and each of its interfaces. Inject copies the first registered instance
 * of each [Injection] field's type into an object. For each [PostInjection] field it also records
 * a slot, and a later Register fills any slot still null with a matching instance and dispatches
 * GameSystem.PostInjected. Unregister clears the slots holding the removed instance, and Uninject
 * nulls an object's fields and forgets its slots. Field lists are found by reflection once per
 * class and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// Keeps the registered instances (modules, entities, domains) by each of their types, and fills
	/// the [Injection] / [PostInjection] fields of an object from them.
	/// </summary>
	public class TypeCatalog
	{
		public class Enumerable<T> : IEnumerable<T> where T : class
		{
			private ObjectContainer<T> container;

			public Enumerable(ObjectContainer<T> container_)
			{
				container = container_;
			}

			public IEnumerator<T> GetEnumerator()
			{
				return container.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		class ClassInfo
		{
			/// <summary>
			/// Fields of the class and all its base classes, collected by GetClassInfo; a field
			/// carrying both attributes counts only as an injection.
			/// </summary>
			public List<FieldInfo> Injections = new List<FieldInfo>();
			public List<FieldInfo> PostInjections = new List<FieldInfo>();
		}

		// A [PostInjection] field waiting for an instance of its type.
		class PostInjectionSlot
		{
			public object Owner;
			public FieldInfo Field;
		}

		/// <summary>
		/// DeclaredOnly together with the base-class walk in GetClassInfo picks up private fields
		/// of base classes, which a plain GetFields would not return, without listing inherited
		/// fields twice.
		/// </summary>
		const BindingFlags FLAGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private Dispatcher dispatcher;
		private Dictionary<Type, ObjectContainer> containers = new Dictionary<Type, ObjectContainer>();
		private Dictionary<Type, ClassInfo> classInfos = new Dictionary<Type, ClassInfo>();
		private List<PostInjectionSlot> postInjectionSlots = new List<PostInjectionSlot>();


		/// <summary>
		/// A copy, so callers may change it; it also includes types whose containers were created
		/// empty by a lookup.
		/// </summary>
		public List<Type> Types { get { return new List<Type>(containers.Keys); } }

		public void Initialize(Dispatcher dispatcher_)
		{
			dispatcher = dispatcher_;
		}

		public void Cleanup()
		{
			containers.Clear();
			classInfos.Clear();
			postInjectionSlots.Clear();
			dispatcher = null;
		}

		// Registers the instance under its class, its base classes and its interfaces.
		public void Register(object instance, object name = null)
		{
			// Stops before object, so nothing is stored under typeof(object); e.g. a Foo : Bar
			// that implements IBaz goes into the Foo, Bar and IBaz containers.
			for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
				GetContainer(t).Add(instance);
			foreach (var t in instance.GetType().GetInterfaces())
				GetContainer(t).Add(instance);

			// Slots are filled after the instance is in its containers, so PostInjected handlers
			// can already look it up.
			FillPostInjections(instance, name);
		}

		public void Unregister(object instance, object name = null)
		{
			for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
				GetContainer(t).Remove(instance);
			foreach (var t in instance.GetType().GetInterfaces())
				GetContainer(t).Remove(instance);

			// Only slots now holding this instance are cleared; they stay in the list and a later
			// Register of a matching type can refill them.
			for (int i = 0; i < postInjectionSlots.Count; i++)
			{
				var slot = postInjectionSlots[i];
				if (slot.Field.GetValue(slot.Owner) == instance)
					slot.Field.SetValue(slot.Owner, null);
			}
		}

		public void Inject(object obj)
		{
			var classInfo = GetClassInfo(obj.GetType());

			for (int i = 0; i < classInfo.Injections.Count; i++)
			{
				var field = classInfo.Injections[i];
				var value = GetInstance(field.FieldType);
				// A missing value is logged unless the attribute allows null, but the field is set
				// either way, to null in that case.
				if (value == null && !field.GetCustomAttribute<InjectionAttribute>(true).CanBeNull)
					Debug.LogError("TypeCatalog.Inject(): Nothing registered to inject: " + obj.GetType().Name + "." + field.Name + " / " + field.FieldType.Name);
				field.SetValue(obj, value);
			}

			for (int i = 0; i < classInfo.PostInjections.Count; i++)
			{
				var field = classInfo.PostInjections[i];
				// Can be null now; the slot is recorded anyway, so FillPostInjections can fill it
				// when a matching instance registers later.
				field.SetValue(obj, GetInstance(field.FieldType));
				postInjectionSlots.Add(new PostInjectionSlot { Owner = obj, Field = field });
			}
		}

		public void Uninject(object obj)
		{
			ClassInfo classInfo;
			// A type never seen by Inject has no field lists, so nothing is done.
			if (!classInfos.TryGetValue(obj.GetType(), out classInfo))
				return;

			for (int i = 0; i < classInfo.Injections.Count; i++)
				classInfo.Injections[i].SetValue(obj, null);
			for (int i = 0; i < classInfo.PostInjections.Count; i++)
				classInfo.PostInjections[i].SetValue(obj, null);

			// Drops every slot of this owner, so later Register calls no longer write into it.
			postInjectionSlots.RemoveAll(s => s.Owner == obj);
		}

		public int GetInstanceCount<T>() where T : class
		{
			return GetInstanceCount(typeof(T));
		}

		public int GetInstanceCount(Type t)
		{
			ObjectContainer container;
			return containers.TryGetValue(t, out container) ? container.Count : 0;
		}

		public T GetInstance<T>() where T : class
		{
			return GetInstance(typeof(T)) as T;
		}

		public object GetInstance(Type t)
		{
			ObjectContainer container;
			// An unseen type gives null without creating a container, unlike GetContainer.
			return containers.TryGetValue(t, out container) ? container.FirstValue : null;
		}

		public List<T> GetSnapshotList<T>() where T : class
		{
			// A copy of the current members, so later Register or Unregister calls leave the
			// returned list unchanged.
			return new List<T>(GetContainer<T>());
		}

		public void GetSnapshotList<T>(List<T> list) where T : class
		{
			list.Clear();
			list.AddRange(GetContainer<T>());
		}

		public Enumerable<T> GetEnumerable<T>() where T : class
		{
			return new Enumerable<T>(GetContainer<T>());
		}

		public ObjectContainer<T> GetContainer<T>() where T : class
		{
			return (ObjectContainer<T>)GetContainer(typeof(T));
		}

		public ObjectContainer GetContainer(Type t)
		{
			ObjectContainer container;
			if (!containers.TryGetValue(t, out container))
			{
				// Built by reflection because t is only known at run time; the cast in
				// GetContainer<T> relies on this being ObjectContainer<t>.
				container = (ObjectContainer)Activator.CreateInstance(typeof(ObjectContainer<>).MakeGenericType(t));
				containers.Add(t, container);
			}
			return container;
		}


		private ClassInfo GetClassInfo(Type type)
		{
			ClassInfo classInfo;
			if (classInfos.TryGetValue(type, out classInfo))
				return classInfo;

			classInfo = new ClassInfo();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(FLAGS))
				{
					if (field.IsDefined(typeof(InjectionAttribute), true))
						classInfo.Injections.Add(field);
					else if (field.IsDefined(typeof(PostInjectionAttribute), true))
						classInfo.PostInjections.Add(field);
				}
			}

			classInfos.Add(type, classInfo);
			return classInfo;
		}

		private void FillPostInjections(object instance, object name)
		{
			for (int i = 0; i < postInjectionSlots.Count; i++)
			{
				var slot = postInjectionSlots[i];
				// A slot is filled only when its field type accepts the instance and it is still
				// null, so the first matching Register wins and later ones don't replace it.
				if (!slot.Field.FieldType.IsInstanceOfType(instance) || slot.Field.GetValue(slot.Owner) != null)
					continue;

				slot.Field.SetValue(slot.Owner, instance);

				var msg = new GameSystem.PostInjected();
				msg.Type = slot.Field.FieldType;
				msg.Name = name;
				msg.Instance = instance;
				msg.VariableName = slot.Field.Name;
				// Without a dispatcher from Initialize the field is still filled, but no
				// PostInjected is sent.
				if (dispatcher != null)
					dispatcher.Dispatch(slot.Owner, msg, null);
			}
		}
	}
}
