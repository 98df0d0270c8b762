/*
 * Draws a screen-centred GUI button and dispatches a "click" event carrying "hello" whenever it is
 * pressed.
 */
using UnityEngine;

public class Button : EventDispatcher
{
	public static Button instance = null;

	public float w = 150f;
	public float h = 50f;

	void Awake()
	{
		// Each Awake overwrites this static field, so it holds the most recently awakened Button.
		instance = this;
	}

	void OnGUI()
	{
		// Halving the leftover space centres the button; a 1920-pixel width gives x = (1920 - 150)
		// / 2 = 885.
		var rect = new Rect((Screen.width - w)/2, (Screen.height - h)/2, w, h);
		if (GUI.Button(rect, "click me"))
		{
			dispatch("click", "hello");
		}
	}

}
