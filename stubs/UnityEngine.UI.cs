// A plain stand-in for the members of Unity's UnityEngine.UI that the game's scripts call.
// Nothing is drawn: the host prints the shown elements with their text or sprite.
using UnityEngine;

namespace UnityEngine.UI {

	public class Graphic : MonoBehaviour {
		public Color color = new Color( 1, 1, 1, 1 );
		/// <summary>
		/// Null without a RectTransform, unlike Unity.
		/// </summary>
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	// Its taps are the host's to make: Unity's onClick is wired in the scene.
	public class Button : MonoBehaviour {
		public bool interactable = true;
	}
}
