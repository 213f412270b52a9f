// Stand-in for part of the Google Mobile Ads plugin's GoogleMobileAds.Common namespace: an event whose argument types live in the game's src/ (AdErrorEventArgs, AdFailedToLoadEventArgs).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GoogleMobileAds.Common
{
	// The stubs assembly cannot name those argument types (src references stubs, not the other way), so no delegate type it
	// declares accepts the game's handlers. This takes any handler through += and -= (a method group or an EventHandler<T>),
	// and raises each one with a new instance of the argument type that handler declares, its Message set.
	public sealed class EventSlot
	{
		private readonly List<Delegate> m_Handlers = new List<Delegate>();

		public static EventSlot operator +(EventSlot slot, Delegate handler)
		{
			slot = slot ?? new EventSlot();
			if (handler != null) slot.m_Handlers.Add(handler);
			return slot;
		}
		public static EventSlot operator -(EventSlot slot, Delegate handler)
		{
			if (slot == null || handler == null) return slot;
			int i = slot.m_Handlers.FindLastIndex(h => h.Method == handler.Method && h.Target == handler.Target);
			if (i >= 0) slot.m_Handlers.RemoveAt(i);
			return slot;
		}

		internal void Raise(object sender, string message)
		{
			foreach (Delegate handler in m_Handlers.ToArray()) {
				Type argsType = handler.GetType().GetMethod("Invoke").GetParameters()[1].ParameterType;
				object args = Activator.CreateInstance(argsType);
				PropertyInfo text = argsType.GetProperty("Message");
				if (text != null && text.CanWrite) text.SetValue(args, message);
				try {
					handler.DynamicInvoke(sender, args);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				}
			}
		}
	}
}
