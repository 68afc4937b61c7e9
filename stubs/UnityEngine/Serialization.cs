// Stand-in for the engine's serialization (UnityEngine): what Instantiate copies, how null serialized fields are filled,
// and how an asset's JSON fills a ScriptableObject. Serialized: public or [SerializeField] fields of primitives, enums,
// strings, engine objects, [Serializable] structs and classes, and arrays and lists of these.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serialization
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType)));
            return fieldCache[type] = fields.ToArray();
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            return !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "System";
        }

        private static bool IsClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t);

        private static object New(Type t)
            => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList l:
                    var list = (IList)New(l.GetType());
                    foreach (var item in l) list.Add(Copy(item, map));
                    return list;
            }
            if (!IsClass(value.GetType())) return value;
            // The copy is made of the value's runtime type, so a derived instance in a base-typed
            // field stays derived; Unity serializes plain [Serializable] classes by the field's
            // declared type and drops the derived part.
            var copy = New(value.GetType());
            CopyFields(value, copy, map);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(source.GetType())) f.SetValue(target, Copy(f.GetValue(source), map));
        }

        // Null serialized strings, arrays, lists and [Serializable] classes (UnityEvents among them) get empty values.
        internal static void FillDefaults(object target, int depth)
        {
            // Filling stops below nesting depth 8, with depths 0 to 7 filled, whereas Unity's
            // serializer goes down to a depth of 10.
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType || IsClass(t)) value = New(t);
                    f.SetValue(target, value);
                }
                if (value != null && IsClass(t)) FillDefaults(value, depth + 1);
            }
        }

        // Clones a hierarchy (or a ScriptableObject): serialized fields are copied deep, references into the cloned
        // hierarchy point at the clone's objects, the rest are kept.
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3, Quaternion)? placement)
        {
            if (original is ScriptableObject)
            {
                var so = (Object)New(original.GetType());
                CopyFields(original, so, new Dictionary<Object, Object>());
                so.name = original.name + "(Clone)";
                return so;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
                FillDefaults(pair.Value, 0);
            }
            clone.name = source.name + "(Clone)";
            foreach (var go in map.Values.OfType<GameObject>()) { go.inScene = true; GameObject.scene.Add(go); }
            var t = clone.transform;
            if (placement == null && (parent == null || worldSpace)) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            t.SetParent(parent, placement != null || worldSpace);
            if (placement != null) { t.position = placement.Value.Item1; t.rotation = placement.Value.Item2; }
            if (clone.activeInHierarchy) Lifecycle.Activation(clone, true);
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            GameObject.scene.Remove(clone);
            clone.inScene = false;
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            if (source.transform is RectTransform) clone.transform.ToRectTransform();
            map[source.transform] = clone.transform;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)New(c.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform) CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        internal static ScriptableObject FromJson(Type type, string json)
        {
            var so = ScriptableObject.CreateInstance(type);
            Populate(so, JsonDocument.Parse(json).RootElement);
            FillDefaults(so, 0);
            return so;
        }

        private static void Populate(object target, JsonElement json)
        {
            foreach (var property in json.EnumerateObject())
            {
                var f = Fields(target.GetType()).FirstOrDefault(x => x.Name == property.Name);
                if (f != null) f.SetValue(target, Read(property.Value, f.FieldType));
            }
        }

        private static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(t)) return t.IsValueType ? New(t) : null;
            if (t == typeof(string)) return e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt32());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Read(x, t.GetElementType())).ToArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Length);
                items.CopyTo(array, 0);
                return array;
            }
            if (t.IsGenericType)
            {
                var list = (IList)New(t);
                foreach (var x in e.EnumerateArray()) list.Add(Read(x, t.GetGenericArguments()[0]));
                return list;
            }
            var value = New(t);
            Populate(value, e);
            return value;
        }
    }
}
