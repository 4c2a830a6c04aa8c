/*
 * Keeps one static Callback<T> delegate per event-type string for each T. Handlers are combined
 * with delegate + and removed with -, and Broadcast calls the combined delegate with a single
 * argument.
 */
using System.Collections.Generic;

public static class Messenger<T> {

	private static Dictionary<string, Callback<T>> listeners = new Dictionary<string, Callback<T>>();

	public static void AddListener(string eventType, Callback<T> handler) {
		Callback<T> d;
		listeners.TryGetValue(eventType, out d);
		// For a new event type d is null, and null + handler gives just the handler.
		listeners[eventType] = d + handler;
	}

	public static void RemoveListener(string eventType, Callback<T> handler) {
		Callback<T> d;
		if (listeners.TryGetValue(eventType, out d)) {
			// Removing the last handler stores null under the key, which Broadcast's null check
			// skips.
			listeners[eventType] = d - handler;
		}
	}

	public static void Broadcast(string eventType, T arg1) {
		Callback<T> d;
		if (listeners.TryGetValue(eventType, out d) && d != null) {
			d(arg1);
		}
	}
}
