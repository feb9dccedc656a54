// Stands in for UnityEngine (Unity engine runtime): message dispatch by method name (lifecycle, SendMessage), any access level.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	static class Messages {
		static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, bool withArg) {
			if (cache.TryGetValue((type, name, withArg), out var m)) return m;
			MethodInfo none = null, one = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && none == null && one == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (mi.Name != name || mi.IsGenericMethod) continue;
					int n = mi.GetParameters().Length;
					if (n == 0 && none == null) none = mi;
					if (n == 1 && one == null) one = mi;
				}
			return cache[(type, name, withArg)] = withArg ? one ?? none : none ?? one;
		}

		internal static bool Send(MonoBehaviour target, string name, object arg) {
			var m = Find(target.GetType(), name, arg != null);
			if (m == null) return false;
			Call(target, m, arg);
			return true;
		}

		internal static void Call(MonoBehaviour target, MethodInfo m, object arg) {
			try {
				object[] args = null;
				if (m.GetParameters().Length == 1) {
					var pt = m.GetParameters()[0].ParameterType;
					args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				var r = m.Invoke(target, args);
				if (r is IEnumerator e) target.StartCoroutine(e);
			} catch (TargetInvocationException ex) {
				PlayerLoop.Fail(ex.InnerException);
			} catch (ArgumentException ex) {
				PlayerLoop.Fail(ex);
			}
		}

		internal static void Lifecycle(MonoBehaviour target, string name, object arg = null) {
			var m = Find(target.GetType(), name, arg != null);
			if (m != null) Call(target, m, arg);
		}
	}
}
