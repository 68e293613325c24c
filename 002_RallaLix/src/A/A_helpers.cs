using System;
using System.Linq;
using RallaLix;

namespace A {
	// Helpers for unwrapping exceptions thrown in .NET callbacks invoked from Java.
	// The callback method's signature cannot be changed, so the exception is sent through a field and rethrown after the call.
	static partial class A {
		/// <summary>
		/// Each thread has its own slot, so an exception recorded by a callback is rethrown only by
		/// the wrapper call running on that same thread.
		/// </summary>
		[ThreadStatic]
		static Exception pendingException;

		public static T bhb<T>(Func<T> action) {
			T result;
			try {
				result = action();
			} catch (Exception e) {
				// Exceptions raised directly by the action are wrapped here, while exceptions
				// recorded by callbacks surface afterwards through rethrowPending. A recorded
				// exception is dropped when the action throws, so no later call rethrows it.
				pendingException = null;
				if (!shouldWrap(e)) throw;
				throw JavaException.FromDotNet(e);
			}
			rethrowPending();
			return result;
		}

		public static void bhb(Action action) {
			try {
				action();
			} catch (Exception e) {
				pendingException = null;
				if (!shouldWrap(e)) throw;
				throw JavaException.FromDotNet(e);
			}
			rethrowPending();
		}

		internal static bool bhb() {
			return pendingException != null;
		}

		internal static void bhb(Exception exception) {
			// Only the first recorded exception is kept; later ones are dropped until the slot is
			// cleared.
			if (pendingException == null) pendingException = exception;
		}

		static void rethrowPending() {
			Exception e = pendingException;
			if (e != null) {
				// Clearing before the throw keeps the same exception from being rethrown by the
				// next call on this thread.
				pendingException = null;
				throw new CallbackException(e);
			}
		}

		static bool shouldWrap(Exception e) {
			// Exceptions already wrapped are passed through as they are, so they are not wrapped
			// twice.
			return !(e is JavaException || e is CallbackException || e is OperationCanceledException); // don't break cancellation
		}
	}
}
