// Stand-in for UnityEngine.Object (Unity engine): Unity-style null, names, Instantiate (deep copy), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;

		public virtual string name { get; set; }

		static bool IsNull(Object o) => (object)o == null || o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !IsNull(o);

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original) => Cloner.Clone(original);

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

		public static void Destroy(Object obj) => Engine.Destroy(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				Engine.kept.Add(go.transform.root.gameObject);
		}

		internal Object CloneAsset() => (Object)MemberwiseClone();
	}

	// Deep copy of a GameObject hierarchy as Unity's Instantiate makes it: the fields Unity would serialize are
	// copied, references into the original hierarchy are pointed into the copy, everything else keeps the copy's
	// own field initializers.
	static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original)
		{
			if ((object)original == null || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) {
				// This is a shallow copy, so reference fields such as arrays and lists are shared
				// with the original. Unity's Instantiate deep-copies an asset's serialized data.
				var asset = original.CloneAsset();
				asset.destroyed = false;
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var copy = CopyStructure(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c)
					CopyFields(c, (Component)pair.Value, map);
			Engine.MakeLive(copy);
			return original is Component oc ? (Object)map[oc] : copy;
		}

		static GameObject CopyStructure(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, false);
			dst._active = src._active;
			map[src] = dst;
			foreach (var c in src.components) {
				if (c.destroyed)
					continue;
				map[c] = c is Transform ? dst.SetTransform(c.GetType()) : dst.AddComponentInternal(c.GetType());
				((Component)map[c]).setFields = c.setFields;
			}
			foreach (var child in src._transform.children)
				CopyStructure(child.gameObject, map)._transform.Attach(dst._transform);
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(src.GetType())) {
				bool own = f.DeclaringType.Namespace == "UnityEngine" || f.DeclaringType.Namespace == "UnityEngine.UI";
				if (own || f.IsPublic || (src.setFields != null && src.setFields.Contains(f.Name)))
					f.SetValue(dst, Remap(f.GetValue(src), map));
			}
		}

		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var cached))
				return cached;
			var list = new List<FieldInfo>();
			for (var t = type; t != typeof(Component) && t != null; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && Copyable(f.FieldType))
						list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		static bool Copyable(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEngine.Events.UnityEvent).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
			// Fields of other class types, [Serializable] ones included, are not copied and keep
			// the clone's initializers. Unity copies serializable nested classes.
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out var m) ? m : o;
			if (value is UnityEngine.Events.UnityEvent e) {
				var copy = (UnityEngine.Events.UnityEvent)Activator.CreateInstance(e.GetType());
				foreach (var p in e.persistent)
					copy.persistent.Add(new KeyValuePair<Object, string>((Object)Remap(p.Key, map), p.Value));
				return copy;
			}
			if (value is Array a) {
				var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType) {
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}
}
