/*
 * Fades a UI element in or out, or makes it blink a set number of times. It works on the element's
 * own Image or Text and on an optional child Text and Image. SetFade and SetBlink choose a
 * direction in fadeDelta, and Update moves fade toward 0 or 1. Reaching 0 with no blinks left
 * deactivates the object, and reaching 1 makes a Button interactable again after SetFade disabled
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeCtrl : MonoBehaviour {

	public Text childText;
	public Image childImage;

	Text thisText;
	Image thisImage;
	Button thisButton;

	float fade;
	float fadeDelta;
	float srcAlpha;
	int blink;

	// Use this for initialization
	void Awake( ) {
		blink = -1;
		fade = 1;
		fadeDelta = 0;
		srcAlpha = 1;
		thisButton = GetComponent<Button>();
		thisImage = GetComponent<Image>();
		thisText = GetComponent<Text>();

		if ( thisImage != null ) {
			srcAlpha = thisImage.color.a;
		}
		// When the element has both an Image and a Text, the Text alpha becomes srcAlpha.
		if ( thisText != null ) {
			srcAlpha = thisText.color.a;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ( fadeDelta != 0 ) {
			// SetFade uses ±1, so a fade takes half a second, while blinking uses ±2, so each
			// half-cycle takes a quarter second.
			fade += Time.deltaTime * fadeDelta * 2;
			if ( fade <= 0 ) {
				fade = 0;
				if ( blink > 0 ) {
					blink--;
					fadeDelta = 2;
				} else {
					fadeDelta = 0;
					gameObject.SetActive( false );
				}
			} else if ( fade >= 1 ) {
				fade = 1;
				if ( blink > 0 ) {
					blink--;
					fadeDelta = -2;
				} else {
					fadeDelta = 0;
					if ( thisButton != null ) {
						thisButton.interactable = true;
					}
				}
			} else {
				// While blinking, only the child alphas change.
				if ( blink < 0 ) {
					if ( thisImage != null ) {
						Color c = thisImage.color;
						c.a = fade * srcAlpha;
						thisImage.color = c;
					}
					if ( thisText != null ) {
						Color c = thisText.color;
						c.a = fade * srcAlpha;
						thisText.color = c;
					}
				}
				if ( childText != null ) {
					Color c = childText.color;
					c.a = fade;
					childText.color = c;
				}
				if ( childImage != null ) {
					Color c = childImage.color;
					c.a = fade;
					childImage.color = c;
				}
			}
		}
	}

	public void SetBlink( int num ) {
		// Each blink is one fade-out and one fade-in, so num 2 gives blink 3, which runs out, in,
		// out, in and stops at full.
		blink = num * 2 - 1;
		fadeDelta = -2;
	}

	public void SetFade( bool visible ) {
		gameObject.SetActive( true );
		if ( thisButton != null ) {
			thisButton.interactable = false;
		}

		if ( visible ) {
			fadeDelta = 1;
			fade = 0;
		} else {
			fadeDelta = -1;
			fade = 1;
		}
		blink = -1;
		// Steps the fade once right away, so the new alpha is written in this same frame.
		Update();
	}
}
