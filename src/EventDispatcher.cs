using UnityEngine;
using System;
using System.Collections.Generic;

public class EventDispatcher : MonoBehaviour
{
	private Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();

	public void addEventListener(string type, Action<object> listener)
	{
		if (!listeners.ContainsKey(type))
			listeners[type] = new List<Action<object>>();
		listeners[type].Add(listener);
	}

	// Calls each listener added for this type, in the order they were added.
	public void dispatch(string type, object data)
	{
		if (listeners.ContainsKey(type))
		{
			foreach (Action<object> listener in listeners[type].ToArray())
				listener(data);
		}
	}

}
