// Stand-in for 2D Toolkit (tk2d) as this project modified it: sprites and text meshes that only
// hold what they would draw, the UI items with their gamepad focus, the scrollbars and inputs, the
// M2H localized text mesh, and UImats, the materials of the modified tk2dUIItem.
using System;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour {
	public Color color = new Color(1f, 1f, 1f, 1f);
}

public class tk2dSprite : tk2dBaseSprite {
}

public class tk2dSlicedSprite : tk2dBaseSprite {
}

public class tk2dTextMesh : MonoBehaviour {
	public string text = "";
	public int textureGradient;
	public Color color = new Color(1f, 1f, 1f, 1f);
}

/// <summary>
/// A clickable item. Release is its click: it raises OnClickUIItem and sends its message, with
/// itself, to the target. Select gives the gamepad focus; Exit and Release take it.
/// </summary>
public class tk2dUIItem : MonoBehaviour {
	public enum SelectableUI {
		None,
		Button,
		ScrollbarH,
		ScrollbarV,
		Star,
		Level,
		Info,
		AutoFocus
	}

	public SelectableUI Selectable = SelectableUI.None;
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";
	public bool selected;
	public event Action<tk2dUIItem> OnClickUIItem;

	public void Select() {
		selected = true;
	}

	public void Exit() {
		selected = false;
	}

	public void Release() {
		selected = false;
		if (OnClickUIItem != null)
			OnClickUIItem(this);
		if (sendMessageTarget != null && SendMessageOnClickMethodName != "")
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
	}
}

/// <summary>A value from 0 to 1; a change raises OnScroll. The fixed steps move it by a tenth.</summary>
public class tk2dUIScrollbar : MonoBehaviour {
	float value;
	public event Action<tk2dUIScrollbar> OnScroll;

	public float Value {
		get { return value; }
		set {
			float clamped = Mathf.Clamp01(value);
			if (clamped != this.value) {
				this.value = clamped;
				if (OnScroll != null)
					OnScroll(this);
			}
		}
	}

	public void ScrollUpFixed() {
		Value = value - 0.1f;
	}

	public void ScrollDownFixed() {
		Value = value + 0.1f;
	}
}

public class tk2dUIScrollableArea : MonoBehaviour {
	public float PercentScrolled;

	public void SetScrollPercentWithoutEvent(float percent) {
		PercentScrolled = Mathf.Clamp01(percent);
	}
}

public class tk2dUIToggleControl : MonoBehaviour {
	public bool IsOn;
}

public class tk2dUITextInput : MonoBehaviour {
	public string Text = "";
}

public class tk2dLocalizeM2H : MonoBehaviour {
	public string keyValue = "";

	public void LocalizeTextMesh(string key) {
		GetComponent<tk2dTextMesh>().text = Language.Get(key);
	}
}

public static class UImats {
	public static Material matUIItem;
	public static Material matUIItemOutline;
	public static Material matUIButton;
	public static Material matUILevels;
	public static Material matUIWorlds;
	public static Material matUIOutlineWorlds;
}
