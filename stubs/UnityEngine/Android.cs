// Stand-in for Unity's Android bridge (AndroidJavaObject/Class/Proxy, AndroidJNI, AndroidJNIHelper): there is no Java, so every
// constructor and call goes into UnityHost.AndroidCalls and returns a default (a fresh recording object where an AndroidJavaObject is asked for).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	// One recorded constructor (Method ".ctor") or call; Target is the object it went through (the new object for a constructor).
	public sealed class AndroidCall
	{
		public string ClassName { get; }
		public string Method { get; }
		public object[] Args { get; }
		public AndroidJavaObject Target { get; }
		internal AndroidCall(string className, string method, object[] args, AndroidJavaObject target)
		{
			ClassName = className;
			Method = method;
			Args = args == null ? new object[0] : (object[])args.Clone();
			Target = target;
		}
		public override string ToString() { return ClassName + "." + Method + "(" + string.Join(", ", Args.Select(a => a is string s ? "\"" + s + "\"" : a ?? "null")) + ")"; }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) : this(className) { Record(".ctor", args); }
		internal AndroidJavaObject(string className) { m_ClassName = className; }

		/// <summary>
		/// No Java runs here: the call is only recorded, and the result is a fresh recording object
		/// when T is AndroidJavaObject and the default otherwise, where Unity returns what the Java
		/// method gave back.
		/// </summary>
		public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Result<T>(methodName + "()"); }
		public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Result<T>(methodName + "()"); }
		public T GetStatic<T>(string fieldName) { Record(fieldName, null); return Result<T>(fieldName); }
		/// <summary>
		/// A counter value that Jni maps back to this object, not the JNI reference Unity returns.
		/// </summary>
		public IntPtr GetRawObject() { return Jni.Handle(this); }
		public IntPtr GetRawClass() { return Jni.ClassHandle(m_ClassName); }
		public void Dispose() { Jni.Release(this); }
		public override string ToString() { return m_ClassName; }

		internal void Record(string method, object[] args) { UnityHost.AndroidCalls.Add(new AndroidCall(m_ClassName, method, args, this)); }
		// An object handed back by Java is named after where it came from, e.g. "com.unity3d.player.UnityPlayer.currentActivity".
		private T Result<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_ClassName + "." + member);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { Record(".ctor", null); }
	}

	public class AndroidJavaProxy
	{
		internal readonly string m_JavaInterface;
		public AndroidJavaProxy(string javaInterface) { m_JavaInterface = javaInterface; }
	}

#pragma warning disable CS8981
	[StructLayout(LayoutKind.Explicit)]
	public struct jvalue
	{
		[FieldOffset(0)] public bool z;
		[FieldOffset(0)] public sbyte b;
		[FieldOffset(0)] public char c;
		[FieldOffset(0)] public short s;
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public long j;
		[FieldOffset(0)] public float f;
		[FieldOffset(0)] public double d;
		[FieldOffset(0)] public IntPtr l;
	}
#pragma warning restore CS8981

	public static class AndroidJNIHelper
	{
		/// <summary>
		/// javaClass and signature are ignored, so every class and overload with the same method
		/// name shares one ID, unlike Unity's lookup.
		/// </summary>
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return Jni.MethodHandle(methodName); }
		// Keeps the C# arguments beside the array so a JNI call records them as they were given.
		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			args = args ?? new object[0];
			var result = new jvalue[args.Length];
			for (int n = 0; n < args.Length; n++) {
				object a = args[n];
				// A string, char, short or any other type not listed leaves its slot zeroed,
				// whereas Unity converts it; the given arguments are kept in Jni.s_Args instead.
				if (a is AndroidJavaObject o) result[n].l = o.GetRawObject();
				else if (a is bool z) result[n].z = z;
				else if (a is int i) result[n].i = i;
				else if (a is long j) result[n].j = j;
				else if (a is float f) result[n].f = f;
				else if (a is double d) result[n].d = d;
			}
			Jni.s_Args.AddOrUpdate(result, (object[])args.Clone());
			return result;
		}
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			AndroidJavaObject target = Jni.Find(obj);
			object[] given = args != null && Jni.s_Args.TryGetValue(args, out object[] a) ? a : new object[0];
			UnityHost.AndroidCalls.Add(new AndroidCall(target?.m_ClassName, Jni.MethodName(methodID), given, target));
			// This always gives a zero handle, where Unity returns the object the Java method gave
			// back.
			return IntPtr.Zero;
		}
	}

	// Raw JNI handles: numbers that lead back to the recording object, class name or method name they stand for.
	internal static class Jni
	{
		private static long s_Next;
		private static readonly Dictionary<IntPtr, WeakReference<AndroidJavaObject>> s_Objects = new Dictionary<IntPtr, WeakReference<AndroidJavaObject>>();
		private static readonly ConditionalWeakTable<AndroidJavaObject, object> s_Handles = new ConditionalWeakTable<AndroidJavaObject, object>();
		private static readonly Dictionary<string, IntPtr> s_Names = new Dictionary<string, IntPtr>();
		private static readonly Dictionary<IntPtr, string> s_Methods = new Dictionary<IntPtr, string>();
		internal static readonly ConditionalWeakTable<jvalue[], object[]> s_Args = new ConditionalWeakTable<jvalue[], object[]>();

		internal static IntPtr Handle(AndroidJavaObject o)
		{
			if (s_Handles.TryGetValue(o, out object h)) return (IntPtr)h;
			var handle = new IntPtr(++s_Next);
			s_Handles.Add(o, handle);
			s_Objects[handle] = new WeakReference<AndroidJavaObject>(o);
			return handle;
		}
		internal static void Release(AndroidJavaObject o)
		{
			if (!s_Handles.TryGetValue(o, out object h)) return;
			s_Objects.Remove((IntPtr)h);
			s_Handles.Remove(o);
		}
		internal static AndroidJavaObject Find(IntPtr handle) { return s_Objects.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null; }
		internal static IntPtr ClassHandle(string className) { return Named("class " + className); }
		internal static IntPtr MethodHandle(string methodName)
		{
			IntPtr id = Named("method " + methodName);
			s_Methods[id] = methodName;
			return id;
		}
		internal static string MethodName(IntPtr id) { return s_Methods.TryGetValue(id, out string name) ? name : null; }
		private static IntPtr Named(string key)
		{
			if (!s_Names.TryGetValue(key, out IntPtr id)) s_Names[key] = id = new IntPtr(++s_Next);
			return id;
		}
	}
}
