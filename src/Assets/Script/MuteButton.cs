/*
 * Toggles all audio through AudioListener.volume and swaps the button sprite to match. The first
 * call mutes, since isMute starts false.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour {

	public Image buttonImage;
	public Sprite muteOnImage;
	public Sprite muteOffImage;

	bool isMute;

	// Use this for initialization
	void Start () {
	
	}
	
	public void OnMute() {
		isMute = !isMute;
		buttonImage.sprite = !isMute ? muteOffImage : muteOnImage;
		AudioListener.volume = !isMute ? 1 : 0;
	}
}
