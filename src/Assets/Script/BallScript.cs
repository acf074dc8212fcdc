/*
 * Keeps one spawned ball in play. It moves the ball back above the centre when it falls below y
 * -8, reports one score to GameScript when it comes within 0.5 of the origin, and plays its clip
 * on hard hits.
 */
using UnityEngine;

public class BallScript : MonoBehaviour {

	int ballNo;
	GameScript game;
	AudioSource audioSrc;

	public void Set( GameScript _game, int no ) {
		game = _game;
		ballNo = no;

		audioSrc = GetComponent<AudioSource>();
	}

	// Update is called once per frame
	void Update () {
		if ( ballNo < 0 ) return;
		if ( gameObject.transform.position.y < -8f ) {
			gameObject.transform.position = new Vector3( 0, 3, 0 );
		}
		if ( gameObject.transform.position.magnitude < 0.5f ) {
			game.GetScore( ballNo );
			// A value of -1 makes Update return at once, so each ball scores at most once.
			ballNo = -1;
		}
	}

	void OnCollisionEnter( Collision collision ) {
		if ( collision.relativeVelocity.magnitude > 2 && !this.rigidbody.isKinematic ) {
			audioSrc.PlayOneShot( audioSrc.clip );
		}
	}
}
