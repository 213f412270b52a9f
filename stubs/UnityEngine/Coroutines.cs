// Stand-in for Unity's coroutine scheduler and Invoke timers, with the yield instructions the game uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Each Coroutine keeps a stack of enumerators. Start runs the new routine at once, pushing any
	/// nested enumerator and running it in place, until it yields a wait. Then TickUpdate,
	/// TickFixed and TickEndOfFrame resume each routine whose wait is met in that phase and whose
	/// owner still exists. TickUpdate also fires due Invoke timers. An exception is logged and ends
	/// the whole routine.
	/// </summary>
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_Frame;
		internal bool m_Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float m_WaitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get {
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait) m_WaitUntil = -1f;
				return wait;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	internal static class Coroutines
	{
		private enum Phase { Update, Fixed, EndOfFrame }

		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
			public int Frame;
		}

		private static readonly List<Coroutine> s_Running = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
			co.m_Stack.Push(routine);
			s_Running.Add(co);
			Advance(co);
			return co;
		}

		private static void Advance(Coroutine co)
		{
			co.m_Wait = null;
			while (!co.m_Done) {
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.m_Done) return;
				if (!moved) {
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
				if (yielded is Coroutine other && other.m_Done) continue;
				co.m_Wait = yielded;
				co.m_Frame = Time.frameCount;
				if (yielded is WaitForSeconds w) co.m_WaitUntil = Time.time + w.m_Seconds;
				return;
			}
		}
		private static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_Running.Remove(co);
		}

		private static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.m_Wait;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (phase != Phase.Update) return false;
			if (w is WaitForSeconds) return Time.time >= co.m_WaitUntil;
			if (w is Coroutine other) return other.m_Done;
			if (w is AsyncOperation op) return op.isDone;
			return Time.frameCount > co.m_Frame;
		}
		private static void Tick(Phase phase)
		{
			foreach (Coroutine co in s_Running.ToArray())
				if (!co.m_Done && co.m_Owner && Ready(co, phase)) Advance(co);
			s_Running.RemoveAll(co => !co.m_Owner);
		}
		internal static void TickUpdate()
		{
			Tick(Phase.Update);
			foreach (InvokeEntry e in s_Invokes.ToArray()) {
				if (!s_Invokes.Contains(e) || Time.time < e.Time || Time.frameCount <= e.Frame) continue;
				if (!e.Owner) { s_Invokes.Remove(e); continue; }
				if (e.Repeat > 0f) e.Time += e.Repeat; else s_Invokes.Remove(e);
				Lifecycle.InvokeByName(e.Owner, e.Method, null);
			}
		}
		internal static void TickFixed() { Tick(Phase.Fixed); }
		internal static void TickEndOfFrame() { Tick(Phase.EndOfFrame); }

		internal static void Stop(MonoBehaviour owner, object routine)
		{
			foreach (Coroutine co in s_Running.ToArray())
				if (co.m_Owner == owner && (co == routine || co.m_Root == routine || routine is string name && co.m_MethodName == name)) Finish(co);
		}
		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Running.ToArray())
				if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
		}
		internal static void Remove(MonoBehaviour owner)
		{
			StopAll(owner);
			s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner));
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat, Frame = Time.frameCount });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
		}
		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Any(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
		}
		internal static void Clear()
		{
			s_Running.Clear();
			s_Invokes.Clear();
		}
	}
}
