// Stands in for UnityEngine (Unity engine runtime): YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string methodName;
		internal bool done, endOfFrame;
		internal float until;
		internal int frame;
		internal Coroutine waitingOn;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name) {
			var c = new Coroutine { owner = owner, methodName = name };
			if (routine == null) { c.done = true; return c; }
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			c.Step();
			return c;
		}

		internal void Stop() { done = true; owner.coroutines.Remove(this); }

		internal bool Ready(bool atEndOfFrame) {
			if (done || endOfFrame != atEndOfFrame) return false;
			if (atEndOfFrame) return true;
			if (waitingOn != null) return waitingOn.done;
			return frame < Time.frameCount && Time.time >= until;
		}

		internal void Step() {
			waitingOn = null; endOfFrame = false; until = 0; frame = Time.frameCount;
			while (!done) {
				if (stack.Count == 0) { Stop(); return; }
				var top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); } catch (Exception ex) { PlayerLoop.Fail(ex); Stop(); return; }
				if (done) return;
				if (!moved) { stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator e) { stack.Push(e); continue; }
				if (y is Coroutine c) { if (c.done) continue; waitingOn = c; return; }
				if (y is WaitForSeconds w) { until = Time.time + w.seconds; return; }
				if (y is WaitForEndOfFrame) { endOfFrame = true; return; }
				// Any other yielded value, null included, waits one frame; Unity would hold the
				// coroutine on an AsyncOperation or WWW until it finished, which this stub does
				// not do.
				return;
			}
		}
	}
}
