/*
 * Scales the canvas once at start so that the shorter screen side matches baseSize, for example a
 * 1280x720 screen with baseSize 640 gives a scaleFactor of 1.125.
 */
using UnityEngine;

public class FixedCanvasScript : MonoBehaviour
{
	Canvas canvas;
	public float baseSize = 640;

	public FixedCanvasScript()
	{
	}

	private float CalcSize()
	{
		// 幅と高さのうち、小さい方でスケーリングする
		var size = (Screen.width >= Screen.height) ? Screen.height : Screen.width;
		return size / baseSize;
	}

	// Use this for initialization
	void Start () {
		canvas = GetComponent<Canvas>();
		canvas.scaleFactor = CalcSize();
	}
}
