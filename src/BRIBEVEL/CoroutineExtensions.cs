using System;
using System.Collections;
using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Allows to start coroutines that return values
	/// </summary>
	public static class CoroutineExtensions
	{
		/// <summary>
		/// Starts a typed Coroutine.
		/// </summary>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <param name="obj">Object.</param>
		/// <param name="wrapped">Wrapped.</param>
		public static Coroutine<T> StartCoroutine<T> (this MonoBehaviour obj, IEnumerator wrapped)
		{
			// The wrapped enumerator starts running at once through obj's StartCoroutine.
			return new Coroutine<T> (obj, wrapped);
		}
	}

	/// <summary>
	/// Custom Coroutine wrapper that supports *yield return* that returns values 
	/// </summary>
	public class Coroutine<T>
	{
		// Private fields
		private bool _hasValue;
		private T _value;
		private Exception _exception;

		private MonoBehaviour _owner;

		private IEnumerator _wrapper;
		private IEnumerator _wrapped;

		private UnityEngine.Coroutine _internalCoroutine;

		/// <summary>
		/// Fires on coroutine finish
		/// </summary>
		public event Action Finished;

		/// <summary>
		/// Returns the inner value returned by the coroutine
		/// </summary>
		public T Value {
			get {
				// The exception is checked first, so a cancelled or failed coroutine reports that
				// rather than a missing value.
				if (_exception != null) {
					throw _exception;
				}

				// A coroutine that ended without yielding a T leaves no value.
				if (!_hasValue) {
					throw new InvalidOperationException ();
				}

				return _value;
			}
		}

		/// <summary>
		/// Returns whether if the coroutine has provided a value
		/// </summary>
		public bool HasValue {
			get {
				return _hasValue;
			}
		}

		/// <summary>
		/// Returns the actual value stored in MonoBehaviour.StartCoroutine
		/// </summary>
		public UnityEngine.Coroutine InternalCoroutine {
			get {
				return _internalCoroutine;
			}
		}

		/// <summary>
		/// Cast from typed Coroutine to the actual result type
		/// </summary>
		public static explicit operator T (Coroutine<T> c)
		{
			return c.Value;
		}

		/// <summary>
		/// Cast from typed Coroutine to the internal Unity coroutine
		/// </summary>
		public static explicit operator UnityEngine.Coroutine (Coroutine<T> c)
		{
			return c.InternalCoroutine;
		}

		/// <summary>
		/// Checks if the coroutine was cancelled
		/// </summary>
		public bool IsCancelled {
			get {
				// True only after Cancel, since that is the only place an
				// OperationCanceledException is stored.
				return _exception is OperationCanceledException; 
			}
		}

		/// <summary>
		/// Stops the coroutine
		/// </summary>
		public void Cancel ()
		{
			// After Finish, _owner is null, so cancelling a completed or failed coroutine does
			// nothing.
			if (_exception != null || _owner == null) {
				return;
			}

			_owner.StopCoroutine (_wrapper);
			_exception = new OperationCanceledException ();

			Finish ();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="owner">owner</param>
		/// <param name="wrapped">wrapped</param>
		public Coroutine (MonoBehaviour owner, IEnumerator wrapped)
		{
			_owner = owner;
			_wrapped = wrapped;
			_wrapper = WrapperCoroutine ();

			// Another coroutine can yield InternalCoroutine to wait for this one.
			_internalCoroutine = _owner.StartCoroutine (_wrapper);
		}

		IEnumerator WrapperCoroutine ()
		{
			while (true) {
				// Only MoveNext sits inside the try, because C# forbids yield return inside a try
				// that has a catch.
				try {
					var advance = _wrapped.MoveNext ();
					if (!advance) {
						break;
					}
				} catch (Exception exception) {
					// The exception is kept and rethrown from Value instead of reaching Unity.
					_exception = exception;
					break;
				}

				object yielded = _wrapped.Current;

				// The first yielded object of type T becomes the result and stops the wrapped
				// enumerator. If T is object, any non-null yield ends it.
				if (yielded != null && yielded is T) {
					_value = (T)yielded;
					_hasValue = true;
					break;
				}

				// Other yields go to Unity, so nested waits still work.
				yield return _wrapped.Current;
			}

			Finish ();
		}

		void Finish ()
		{
			// The wrapped enumerator is disposed, which runs its finally blocks even when it
			// stopped early.
			var disposable = _wrapped as IDisposable;
			if (disposable != null) {
				disposable.Dispose ();
			}

			if (Finished != null) {
				Finished ();
			}

			// Clearing the event means each handler runs at most once. Handlers added after this
			// point are never called.
			_owner = null;
			Finished = null;
		}
	}
}
