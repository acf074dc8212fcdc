/*
 * Runs a pull-and-release launcher bar held by a ConfigurableJoint. Callers drag it back with
 * Pulling, then release it with PullFree, which starts a one-second launch window if the pull was
 * strong enough. FixedUpdate pushes the bar forward, and during the window OnCollisionExit throws
 * the remembered balls.
 */
using UnityEngine;

public class BarScript : MonoBehaviour {

	float PullTime;
	float PullValue;

	ConfigurableJoint joint;
	bool isPulling;

	GameObject[] balls;

	// Use this for initialization
	void Start () {
		PullTime = 0;
		joint = gameObject.GetComponent<ConfigurableJoint>();
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		// While the window lasts, the forward push continues and PullTime counts down.
		if ( PullTime > 0 ) {
			PullTime -= Time.deltaTime;

			this.rigidbody.AddRelativeForce( new Vector3( -100, 0, 0 ) );

		} else {
			// A Pulling call skips one return push, so the pull is not cancelled out; the flag is
			// then cleared.
			if ( isPulling ) {
				isPulling = false;
				return;
			}
			// Outside the window the remembered balls are dropped, so later collisions throw
			// nothing.
			balls = null;
			this.rigidbody.AddRelativeForce( new Vector3( -100, 0, 0 ) );
		}
	}

	public void Pulling( float delta ) {
		isPulling = true;
		this.rigidbody.AddRelativeForce( new Vector3( 100 * delta, 0, 0 ) );
	}

	public void PullFree( GameObject[] balls_ ) {
		float pv = GetPullValue();
		isPulling = false;
		// A pull value of 0.2 or less only clears the flag, and no launch window opens.
		if ( pv > 0.2f ) {
			balls = new GameObject[balls_.Length];
			for ( int i = 0; i < balls_.Length; i++ ) {
				balls[i] = balls_[i];
			}

			PullTime = 1;
			// Turns pull into strength, for example a pull value of 0.5 gives 0.8.
			PullValue = GetPullValue() * 1.2f + 0.2f;
			this.rigidbody.AddRelativeForce( new Vector3( -400, 0, 0 ) );
		}
	}

	public float GetPullValue() {
		// Joint separation, less a small offset, divided by 0.7, so a separation of 0.7 reads
		// close to 1.
		return ( ( joint.connectedBody.transform.position - transform.position ).magnitude - 0.00028f ) / 0.7f;
	}

	void OnCollisionExit( Collision collision ) {
		if ( PullTime > 0 ) {
			Vector3 v = Vector3.zero;
			foreach ( ContactPoint cp in collision.contacts ) {
				if ( PullTime > 0 && collision.gameObject != null ) {
					// Only the last contact's normal counts, and the upward term grows with
					// strength, for example PullValue 0.8 gives 4 × 1.8 = 7.2.
					v = cp.normal * -PullValue * 3 + new Vector3( 0, 4, 0 ) * ( PullValue + 1 );
				}
			}

			if ( v.magnitude > 0 && balls != null ) {
				for ( int i = 0; i < balls.Length; i++ ) {
					if ( balls[i] != null ) {
						balls[i].rigidbody.velocity = v;
						// Each later ball gets 90% of the previous velocity.
						v *= 0.9f;
					}
				}
			}
		}
	}
}
