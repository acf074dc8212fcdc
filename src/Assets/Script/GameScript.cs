/*
 * Runs a three-player ball round. titleStart, gameStart, setPause and resultStart move the state
 * through Title, Game, Pause and Result, and fade the menu with FadeCtrl. Each round lays out 60
 * balls, 20 per player, and BallScript calls GetScore when a ball reaches the centre. Update
 * counts down a three-minute timer, moves the camera, and maps the back keys to pause or quit.
 * Label sprites and button texts follow the system language, chosen once in Start.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using GoogleMobileAds.Api;

public class GameScript : MonoBehaviour {

	public AudioClip clickSound;
	public AudioClip scoreSound;
	public AudioClip finalSound;
	/// <summary>
	/// Indexed by player 0 to 2, so ballPrefabs, shoters and scoreText each need at least three
	/// entries.
	/// </summary>
	public GameObject[] ballPrefabs = new GameObject[3];
	public GameObject[] shoters = new GameObject[3];
	public RectTransform headerPanel;
	public Image labelImage;
	public Text[] scoreText = new Text[3];
	public Image timePanel;
	public Text timeText;
	public Button muteButton;
	public Button pauseButton;
	public Button startButton;
	public Text startText;
	public Button moreButton;
	public Text moreText;
	public Button otherButton;
	public Text otherText;
	public Text copyright;
	/// <summary>
	/// Label sprite indices: 0 title, 1 pause, 2 sole top score, 3 shared top score, 4 below the
	/// top.
	/// </summary>
	public Sprite[] SpriteEn = new Sprite[5];
	public Sprite[] SpriteJp = new Sprite[5];

	/// <summary>
	/// Text indices: 0 start, 1 and 2 the two link buttons, 3 after a result, 4 while paused;
	/// TextJp keeps the same order.
	/// </summary>
	string[] TextEn = new string[5] {
		"Start",
		"More Games",
		"Other Games",
		"Again",
		"Resume",
	};
	string[] TextJp = new string[5] {
		"はじめる",
		"おすすめアプリ",
		"ほかのアプリ",
		"もういちど",
		"もどる",
	};

	/// <summary>
	/// setPause(true) fills these for every Rigidbody, and setPause(false) reads them back and
	/// clears them.
	/// </summary>
	Dictionary<Rigidbody, Vector3> savedVelocity = new Dictionary<Rigidbody, Vector3>();
	Dictionary<Rigidbody, Vector3> savedAngularVelocity = new Dictionary<Rigidbody, Vector3>();

	public enum States {
		Title, Game, Pause, Result
	}

	BannerView bannerView;

	/// <summary>
	/// Slot layout is player*20 + side*10 + index, as SetupBalls fills it.
	/// </summary>
	GameObject[] balls = new GameObject[60];
	int[] score = new int[3];

	float time;
	bool pushBack_;
	string[] crntText;
	Sprite[] crntSprite;

	public States state = States.Title;
	public int crntPlayer = 0;

	/// <summary>
	/// Clears the old balls, then gives each player two rows of ten balls, one on each side of that
	/// player's 120° sector. It also resets that player's shooter and score text.
	/// </summary>
	void SetupBalls()
	{
		ClearBalls();
		for (int p = 0; p < 3; p++)
		{
			for (int o = 0; o < 2; o++)
			{
				// Row start is 3.5 from the centre at the player's angle ±60°, for example player
				// 0 side 0 is at 180°, which gives x 0 and z -3.5.
				float rot = (((p + 1) * 120) + (o == 0 ? 60 : -60)) / 180.0f * Mathf.PI;
				float len = 3.5f;
				float x = Mathf.Sin( rot ) * len;
				float z = Mathf.Cos( rot ) * len;

				// The row direction is offset 30° the other way; balls sit 1.5 to 4.2 along it,
				// each 0.05 lower than the one before.
				float rot2 = (((p + 1) * 120) + (o == 0 ? -30 : 30)) / 180.0f * Mathf.PI;
				float dx = Mathf.Sin(rot2);
				float dz = Mathf.Cos(rot2);
				for (int i = 0; i < 10; i++)
				{
					float d = i * 0.3f + 1.5f;
					var ball = Instantiate(ballPrefabs[p], new Vector3(x + dx * d, -2.15f + i * -0.05f, z + dz * d), Quaternion.Euler( Vector3.zero ) ) as GameObject;
					ball.GetComponent<BallScript>().Set(this, p);
					ball.transform.parent = gameObject.transform;
					// For example player 2, side 1, ball 9 goes to slot 59.
					balls[p * 20 + o * 10 + i] = ball;
				}
			}
			shoters[p].GetComponent<ShoterScript>().ResetDir();
		}
		for (int i = 0; i < score.Length; i++)
		{
			score[i] = 0;
			scoreText[i].text = "●x" + score[i].ToString();
			scoreText[i].gameObject.SetActive( true );
		}
	}

	void ClearBalls()
	{
		for (int i = 0; i < balls.Length; i++)
		{
			if (balls[i] != null)
			{
				Destroy(balls[i]);
				balls[i] = null;
			}
		}
	}

	public void GetScore( int no ) {
		// Balls reaching the centre outside the Game state score nothing.
		if ( state != States.Game ) return;

		audioSrc.PlayOneShot( scoreSound );
		score[no]++;
		scoreText[no].text = "●x" + score[no].ToString();
		// Makes the score text blink twice.
		scoreText[no].gameObject.GetComponent<FadeCtrl>().SetBlink( 2 );
	}

	// Use this for initialization
	void Start () {
		// Moves the header panel and label image down by 40 units.
		float fixY = 40;
		headerPanel.position = new Vector3(headerPanel.position.x, headerPanel.position.y - fixY, headerPanel.position.z);
		labelImage.rectTransform.position = new Vector3(labelImage.rectTransform.position.x, labelImage.rectTransform.position.y - fixY, labelImage.rectTransform.position.z);

		// setup admob
		if ( !Application.isEditor ) {
			bannerView = new BannerView( "YOUR_ADMOB_BANNER_UNIT_ID", AdSize.SmartBanner, AdPosition.Top );
			bannerView.LoadAd( new AdRequest.Builder().Build() );

			// setup i-mobile
			IMobileSdkAdsUnityPlugin.registerFullScreen("YOUR_PUBLISHER_ID","YOUR_MEDIA_ID","YOUR_SPOT_ID");
			IMobileSdkAdsUnityPlugin.start("YOUR_SPOT_ID");
		}

		// Any language other than Japanese uses the English set.
		if ( Application.systemLanguage == SystemLanguage.Japanese ) {
			crntSprite = SpriteJp;
			crntText = TextJp;
		} else {
			crntSprite = SpriteEn;
			crntText = TextEn;
		}

		for ( int i = 0; i < shoters.Length; i++ ) {
			shoters[i].GetComponent<ShoterScript>().SetGameScript( this );
		}

		// Must be assigned before any playOk, GetScore or resultStart call.
		audioSrc = GetComponent<AudioSource>();

		titleStart();
	}

	/// <summary>
	/// Shows the remaining time as mm:ss, for example 125.7 seconds shows 02:05.
	/// </summary>
	void DispTime() {
		int minute = (int)(time / 60);
		int second = (int)(time % 60);

		timeText.text = ((minute < 10) ? "0" : string.Empty) + minute.ToString() + ":" + ((second < 10) ? "0" : string.Empty) + second.ToString();
	}

	float camRot;
	float camHeight;
	float camLen;
	float camTarg;
	AudioSource audioSrc;

	// Update is called once per frame
	void Update () {
		switch ( state ) {
		case States.Game:
			time -= Time.deltaTime;
			// resultStart leaves the Game state, so the round ends only once.
			if ( time < 0 ) {
				resultStart();
			} else {
				DispTime();
			}
			// During play the camera sits behind the current player in 120° steps, 15 out and 3
			// up, looking at y -1.5.
			camRot = ( 120 * (crntPlayer+1) ) / 180.0f * Mathf.PI;
			camHeight = 3;
			camLen	= 15;
			camTarg	= -1.5f;
			break;

		case States.Title:
			// Title and Result orbit in opposite directions, and height, distance and target each
			// change at their own rate. Pause leaves the camera where it is.
			camRot += Time.deltaTime * 0.2f;
			camHeight = 2 + Mathf.Sin( camRot * 0.9f ) * 1.5f;
			camLen = 13 + Mathf.Cos( camRot * 1.5f) * 7;
			camTarg = 2 + Mathf.Sin( camRot * 0.6f );
			break;

		case States.Result:
			camRot -= Time.deltaTime * 0.2f;
			camHeight = 2 + Mathf.Sin( camRot * 0.9f ) * 1.5f;
			camLen = 13 + Mathf.Cos( camRot * 1.5f) * 7;
			camTarg = 2 + Mathf.Sin( camRot * 0.6f );
			break;
		}
		Camera.main.transform.position = new Vector3( Mathf.Sin( camRot ) * camLen, camHeight, Mathf.Cos( camRot ) * camLen );
		Camera.main.transform.LookAt( new Vector3( 0, camTarg, 0 ) );

		bool pushBack = Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Menu);
		// Reacts only when a key goes down, so holding a back key triggers once.
		if (pushBack != pushBack_) {
			pushBack_ = pushBack;
			if (pushBack_) {
				if (state == States.Game) {
					OnPauseButton();
				} else {
					// In any state other than Game, Pause included, a back key quits.
					OnExitButton();
				}
			}
		}
	}

	void playOk() {
		audioSrc.PlayOneShot( clickSound );
	}

	void DispMenu(bool visible) {
		labelImage.gameObject.GetComponent<FadeCtrl>().SetFade( visible );
		startButton.gameObject.GetComponent<FadeCtrl>().SetFade( visible );
		moreButton.gameObject.GetComponent<FadeCtrl>().SetFade( visible );
		otherButton.gameObject.GetComponent<FadeCtrl>().SetFade( visible );
	}

	void setPause( bool pause ) {
		// Pausing makes every Rigidbody kinematic after saving its velocities; resuming restores
		// each body found now from the saved maps.
		Rigidbody[] rigidbodies = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
		if (pause) {
			foreach (Rigidbody r in rigidbodies) {
				savedVelocity[r] = r.velocity;
				savedAngularVelocity[r] = r.angularVelocity;
				r.isKinematic = true;
			}
		} else {
			foreach (Rigidbody r in rigidbodies) {
				r.isKinematic = false;
				r.velocity = savedVelocity[r];
				r.angularVelocity = savedAngularVelocity[r];
			}
			savedVelocity.Clear();
			savedAngularVelocity.Clear();
		}
		if ( pause ) {
			state = States.Pause;
			labelImage.sprite = crntSprite[1];
			startText.text = crntText[4];
			DispMenu( true );
		} else {
			state = States.Game;
			DispMenu( false );
		}
	}

	void titleStart() {
		// No player is current on the title; the score texts SetupBalls shows are hidden again
		// just below.
		crntPlayer = -1;
		state = States.Title;
		SetupBalls();
		for ( int i = 0; i < score.Length; i++ ) {
			scoreText[i].gameObject.SetActive( false );
		}
		labelImage.sprite = crntSprite[0];
		startText.text = crntText[0];
		moreText.text = crntText[1];
		otherText.text = crntText[2];
		DispMenu( true );
		pauseButton.gameObject.GetComponent<FadeCtrl>().SetFade( false );

		copyright.gameObject.GetComponent<FadeCtrl>().SetFade( true );
	}

	void gameStart() {
		// Random.Range with ints excludes the upper bound, so this gives player 0 to 2.
		crntPlayer = Random.Range( 0, 3 );
		if ( state == States.Title ) {
			copyright.gameObject.GetComponent<FadeCtrl>().SetFade( false );
		}
		state = States.Game;
		SetupBalls();
		// Three minutes per round.
		time = 3 * 60;
		DispTime();
		pauseButton.gameObject.GetComponent<FadeCtrl>().SetFade( true );
		DispMenu( false );
	}

	/// <summary>
	/// Ends the round: the timer and the current player's score blink eight times, then the label
	/// is chosen from the top score and how many players share it.
	/// </summary>
	void resultStart() {
		audioSrc.PlayOneShot( finalSound );
		state = States.Result;
		pauseButton.gameObject.GetComponent<FadeCtrl>().SetFade( false );
		timePanel.gameObject.GetComponent<FadeCtrl>().SetBlink( 8 );
		scoreText[crntPlayer].gameObject.GetComponent<FadeCtrl>().SetBlink( 8 );
		int max = 0;
		int cnt = 0;
		for ( int i = 0; i < score.Length; i++ ) {
			if ( max < score[i] ) max = score[i];
		}
		for ( int i = 0; i < score.Length; i++ ) {
			if ( max == score[i] ) cnt++;
		}
		// For example, scores 5, 5, 3 with player 0 current give max 5 and cnt 2, so sprite 3.
		if ( score[crntPlayer] < max ) {
			labelImage.sprite = crntSprite[4];
		} else {
			if ( cnt > 1 ) {
				labelImage.sprite = crntSprite[3];
			} else {
				labelImage.sprite = crntSprite[2];
			}
		}

		startText.text = crntText[3];

		DispMenu( true );
	}

	void OnExitButton() {
		Application.Quit();
	}

	public void OnPauseButton() {
		// Switches between Game and Pause; in any other state there is no effect and no sound.
		if ( state == States.Game || state == States.Pause ) {
			playOk();
			if ( state == States.Game ) {
				setPause( true );
			} else {
				setPause( false );
			}
		}
	}

	public void OnStartButton() {
		playOk();
		// From Title or Result a new round starts, and from Pause it resumes play.
		if ( state == States.Title || state == States.Result ) {
			gameStart();
		} else if ( state == States.Pause ) {
			OnPauseButton();
		}
	}

	public void OnMoreButton() {
		playOk();
		if ( !Application.isEditor ) {
			IMobileSdkAdsUnityPlugin.show("YOUR_SPOT_ID");
		}
	}

	public void OnOtherButton() {
		playOk();
		Application.OpenURL( "market://search?q=CalriVio" );
	}
}
