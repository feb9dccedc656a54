// Stands in for UnityEngine (Unity engine runtime): the player loop (frame order, lifecycle, destroy, level loads); host-facing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class PlayerLoop {
		public static float step = 1f / 60f;
		public static readonly List<Exception> exceptions = new List<Exception>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }

		internal static void Fail(Exception ex) {
			exceptions.Add(ex);
			Console.Out.WriteLine("Exception: " + ex);
		}

		static IEnumerable<MonoBehaviour> Behaviours() {
			return objects.ToArray().Where(g => g.Live).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());
		}
		static IEnumerable<MonoBehaviour> Running() { return Running(b => true); }
		static IEnumerable<MonoBehaviour> Running(Func<MonoBehaviour, bool> want) {
			return objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(want).Where(b => b.enabled && b.awoken && !b.destroyed && b.gameObject.Live);
		}

		static void Starts() {
			for (var pending = Running(b => !b.started).ToList(); pending.Count > 0; pending = Running(b => !b.started).ToList())
				foreach (var b in pending) if (!b.started && b.enabled && b.gameObject.Live) { b.started = true; Messages.Lifecycle(b, "Start"); }
		}
		static void Each(string message) {
			foreach (var b in Running(b => Messages.Find(b.GetType(), message, false) != null).ToList()) if (b.started && b.enabled && !b.destroyed && b.gameObject.Live) Messages.Lifecycle(b, message);
		}
		static void StepCoroutines(bool endOfFrame) {
			foreach (var c in objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => b.coroutines.Count > 0 && !b.destroyed && b.gameObject.Live).SelectMany(b => b.coroutines).ToList())
				if (c.Ready(endOfFrame) && c.owner.gameObject.Live) c.Step();
		}

		/// <summary>
		/// Every clock advances by the fixed step rather than by measured time as in Unity, so each
		/// call is one frame of exactly step seconds, with game time scaled by Time.timeScale.
		/// </summary>
		public static void Frame() {
			Input.BeginFrame();
			Time.frameCount++;
			Time.unscaledDeltaTime = step;
			Time.realtimeSinceStartup += step;
			Time.deltaTime = step * Time.timeScale;
			Time.time += Time.deltaTime;
			Starts();
			float dt = Time.deltaTime;
			// This catch-up loop has no cap, unlike Unity, which limits how much time FixedUpdate
			// may catch up through Time.maximumDeltaTime.
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedDeltaTime > 0) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Each("FixedUpdate");
				// This loop only adds velocity times the fixed step to each non-kinematic body's
				// position, with none of Unity's gravity or collision response.
				foreach (var rb in objects.ToArray().SelectMany(g => g.components.OfType<Rigidbody>()).Where(rb => rb.gameObject.Live).ToList())
					if (!rb.isKinematic) rb.transform.position += rb.velocity * Time.fixedDeltaTime;
			}
			Time.deltaTime = dt;
			Each("Update");
			foreach (var i in invokes.ToList()) {
				if (!invokes.Contains(i) || Time.time < i.at) continue;
				if (!i.target) { invokes.Remove(i); continue; }
				if (i.repeat < 0) invokes.Remove(i); else i.at += i.repeat > 0 ? i.repeat : step;
				var m = Messages.Find(i.target.GetType(), i.method, false);
				if (m != null && m.GetParameters().Length == 0) Messages.Call(i.target, m, null);
			}
			StepCoroutines(false);
			Each("LateUpdate");
			GUI.labels.Clear();
			Each("OnGUI");
			StepCoroutines(true);
			EndOfFrame();
		}

		static void EndOfFrame() {
			foreach (var d in destroyQueue.ToList()) if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			if (Application.pendingLevel != null) {
				string level = Application.pendingLevel;
				Application.pendingLevel = null;
				foreach (var g in objects.ToArray()) if (g && g.transform.parent == null && !g.keep) DestroyNow(g);
				Application.loadedLevelName = level;
				int index = Array.IndexOf(Application.levelNames, level);
				Application.loadedLevel = index;
				Application.sceneLoader?.Invoke(level);
				Application.isLoadingLevel = false;
				foreach (var b in Running().ToList()) Messages.Lifecycle(b, "OnLevelWasLoaded", index);
			}
		}

		internal static void Wake(MonoBehaviour b) {
			if (!b.awoken) { b.awoken = true; Messages.Lifecycle(b, "Awake"); }
			if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.Live) { b.onEnabled = true; Messages.Lifecycle(b, "OnEnable"); }
		}
		internal static void SetEnabledState(MonoBehaviour b, bool on) {
			if (on) Wake(b);
			else if (b.onEnabled) { b.onEnabled = false; Messages.Lifecycle(b, "OnDisable"); }
		}
		internal static void Activate(GameObject root) {
			foreach (var g in Object.Walk(root).ToList())
				if (g.Live) foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) if (!b.destroyed && g.Live) Wake(b);
		}
		internal static void Deactivate(GameObject g) {
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) {
				b.StopAllCoroutines();
				if (b.onEnabled) { b.onEnabled = false; Messages.Lifecycle(b, "OnDisable"); }
			}
		}

		internal static void DestroyNow(Object o) {
			if (!o) return;
			if (o is GameObject go) {
				foreach (var c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
				foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				go.transform.SetParentRaw(null);
				go.destroyed = go.transform.destroyed = true;
				objects.Remove(go);
			} else if (o is Component c) {
				if (c is Transform) return;
				if (c is MonoBehaviour b) {
					b.StopAllCoroutines();
					if (b.onEnabled) { b.onEnabled = false; Messages.Lifecycle(b, "OnDisable"); }
					if (b.awoken) Messages.Lifecycle(b, "OnDestroy");
					invokes.RemoveAll(i => i.target == b);
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			} else o.destroyed = true;
		}

		public static void Reset() {
			foreach (var g in objects.ToArray()) if (g && g.transform.parent == null) DestroyNow(g);
			objects.Clear(); destroyQueue.Clear(); invokes.Clear(); exceptions.Clear();
			Time.Reset();
			Input.Reset();
			Application.pendingLevel = null;
			Application.isLoadingLevel = false;
			Application.loadedLevelName = "";
			Application.loadedLevel = -1;
			Application.quitRequested = false;
			Resources.cache.Clear();
		}

		public static void Quit() { foreach (var b in Behaviours().ToList()) Messages.Lifecycle(b, "OnApplicationQuit"); }
	}
}
