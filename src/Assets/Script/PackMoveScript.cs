/*
 * Moves a spinning figure. FixedUpdate keeps Body turning about the vertical axis and, after each
 * one-second wait, pushes Head open with torque. Every third opening also swings Arm and plays
 * ArmSound in place of HeadSound. Nothing moves while Body is kinematic, as during the game's
 * pause.
 */
using UnityEngine;

public class PackMoveScript : MonoBehaviour {

	public GameObject Body;
	public GameObject Head;
	public GameObject Arm;
	public AudioClip HeadSound;
	public AudioClip ArmSound;

	AudioSource audioSrc;
	float headOpenTime;
	int openCount;
	bool isOpen;

	// Use this for initialization
	void Start () {
		headOpenTime = 1.0f;
		openCount = 0;
		isOpen = false;
		rigidbody.centerOfMass = Vector3.zero;
		audioSrc = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void FixedUpdate() {
		if ( Body.rigidbody.isKinematic ) return;

		Body.rigidbody.angularVelocity = new Vector3( 0, 0.75f, 0 );
		// When the wait runs below zero, an opening phase starts.
		if ( headOpenTime < 0 ) {
			if ( Head.transform.localRotation.eulerAngles.x < 35 || Head.transform.localRotation.eulerAngles.x > 300 ) {
				Head.rigidbody.AddRelativeTorque( new Vector3( 50, 0, 0 ) );
				if ( isOpen == false ) {
					openCount++;
					isOpen = true;
					// Picks the sound once per opening, for example the third, sixth and so on
					// play ArmSound.
					if ( openCount % 3 == 0 ) {
						audioSrc.PlayOneShot( ArmSound );
					} else {
						audioSrc.PlayOneShot( HeadSound );
					}
				}

				if ( openCount % 3 == 0 ) {
					if ( Head.transform.localRotation.eulerAngles.x > 5 && Head.transform.localRotation.eulerAngles.x < 360 ) {
						Arm.rigidbody.AddRelativeTorque( new Vector3( 85, 0, 0 ) );
					}
				}
			} else {
				// Once Head passes the open range, adding one second restarts the wait and lets
				// the next opening be counted.
				headOpenTime += 1;
				isOpen = false;
			}
		} else {
			// Euler x above 180 means Head has tipped back past closed, so it is stopped and set
			// to x 0.
			if ( Head.transform.localRotation.eulerAngles.x > 180 ) {
				Head.rigidbody.angularVelocity = Vector3.zero;
				Head.transform.rotation = Quaternion.Euler( new Vector3( 0, Head.transform.rotation.eulerAngles.y, Head.transform.rotation.eulerAngles.z ) );
			}
			headOpenTime -= Time.deltaTime;
		}
	}
}
