// One test a job of the game (see README), through the scene that the start builds.
// There is no physics here: a test moves a ball, turns Packun's head, pulls a bar or
// calls OnCollisionEnter / OnCollisionStay / OnCollisionExit itself.
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests {

	StringWriter output = new StringWriter();

	/// <summary>
	/// xUnit makes a new instance per test, so each test reads only its own output of sounds, ads
	/// and opened links.
	/// </summary>
	public GameTests() {
		System.Console.SetOut( output );
	}

	static BallScript Ball( int colour, int n = 0 ) {
		// The n-th ball whose name starts with Ball and the colour, in scene order.
		return ( (BallScript[])UnityEngine.Object.FindObjectsOfType( typeof( BallScript ) ) ).Where( b => b.name.StartsWith( "Ball" + colour ) ).ElementAt( n );
	}

	static Collision Hit( GameObject other, Vector3 normal ) {
		return new Collision { gameObject = other, contacts = new[] { new ContactPoint { normal = normal } } };
	}

	static void Near( Vector3 expected, Vector3 actual ) {
		Assert.True( ( expected - actual ).magnitude < 1e-3f, "expected " + expected + ", got " + actual );
	}

	/// <summary>
	/// Start before 0.5 s is ignored (see FadesHideShowAndBlink), hence the wait.
	/// </summary>
	static Scene Playing() {
		Scene s = Scene.Build();
		s.Wait( 0.5f );
		s.Command( "start" );
		return s;
	}

	[Theory]
	[InlineData( "en-US", "title", "Start", "More Games", "Other Games" )]
	[InlineData( "ja-JP", "title (ja)", "はじめる", "おすすめアプリ", "ほかのアプリ" )]
	public void TitleOnStart( string culture, string label, string start, string more, string other ) {
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo( culture );
		try {
			Scene s = Scene.Build();
			Vector3 camera = Camera.main.transform.position;
			s.Wait( 0.5f );
			Assert.Equal( 60, UnityEngine.Object.FindObjectsOfType( typeof( BallScript ) ).Length );
			Assert.Equal( "screen: label: " + label + " @0.97 | time: 03:00 | mute: sound on | start: " + start + " @0.97 | more: " + more
				+ " @0.97 | other: " + other + " @0.97 | copyright: (C) CalriVio @0.97", s.Show() );
			Assert.NotEqual( camera, Camera.main.transform.position );
			Assert.Contains( "ad: banner", output.ToString() );
		} finally {
			CultureInfo.CurrentCulture = before;
		}
	}

	static void AssertStarted( Scene s ) {
		Assert.Equal( GameScript.States.Game, s.game.state );
		Assert.InRange( s.game.crntPlayer, 0, 2 );
		foreach ( string shown in new[] { "score0: ●x0", "score1: ●x0", "score2: ●x0", "time: 03:00" } ) Assert.Contains( shown, s.Show() );
		s.Wait( 0.5f );
		Assert.Contains( "pause: ||", s.Show() );
		Assert.DoesNotContain( "label:", s.Show() );
		Assert.Equal( 60, UnityEngine.Object.FindObjectsOfType( typeof( BallScript ) ).Length );
	}

	[Fact]
	public void StartFromTitleAndFromResult() {
		Scene s = Playing();
		AssertStarted( s );
		s.game.GetScore( 0 );
		// 181 s runs the 3:00 clock out and one more step into the result.
		s.Wait( 181 );
		s.Command( "start" );
		AssertStarted( s );
		// One click per start.
		Assert.Equal( 2, output.ToString().Split( "sound: click" ).Length - 1 );
	}

	[Fact]
	public void ClockCountsDownToTheResult() {
		Scene s = Playing();
		s.Wait( 2 );
		Assert.Contains( "time: 02:58", s.Show() );
		s.Wait( 178 );
		Assert.Contains( "time: 00:00", s.Show() );
		Assert.Equal( GameScript.States.Game, s.game.state );
		// At 00:00 the state changes only on the next frame.
		s.Frame();
		Assert.Equal( GameScript.States.Result, s.game.state );
		Assert.Contains( "sound: final", output.ToString() );
	}

	[Theory]
	[InlineData( "win", 0 )]
	[InlineData( "draw", 0, 1 )]
	[InlineData( "lose", 1 )]
	public void ResultFromTheScores( string label, params int[] scorers ) {
		Scene s = Playing();
		// Offsets from the current player: only it scores for win, it and the next once each for
		// draw, only the next for lose.
		foreach ( int next in scorers ) s.game.GetScore( ( s.game.crntPlayer + next ) % 3 );
		s.Wait( 181 );
		Assert.Contains( "label: " + label + " @0.97", s.Show() );
		Assert.Contains( "start: Again", s.Show() );
	}

	[Fact]
	public void PauseKeepsVelocitiesAndResumes() {
		Scene s = Playing();
		s.Wait( 1 );
		Rigidbody ball = Ball( 0 ).rigidbody;
		ball.velocity = new Vector3( 1, 2, 3 );
		ball.angularVelocity = new Vector3( 0, 4, 0 );
		s.Command( "pause" );
		string clock = s.Show().Split( '|' ).First( e => e.Contains( "time:" ) );
		s.Wait( 2 );
		Assert.Equal( GameScript.States.Pause, s.game.state );
		Assert.All( (Rigidbody[])UnityEngine.Object.FindObjectsOfType( typeof( Rigidbody ) ), r => Assert.True( r.isKinematic ) );
		Assert.Contains( "label: pause @0.97", s.Show() );
		Assert.Contains( clock, s.Show() );
		// Zeroed while paused so the asserts below prove resume restores the stored values.
		ball.velocity = Vector3.zero;
		ball.angularVelocity = Vector3.zero;
		s.Command( "start" );
		Assert.Contains( "start: Resume", s.Show() );
		Assert.Equal( GameScript.States.Game, s.game.state );
		Assert.False( ball.isKinematic );
		Near( new Vector3( 1, 2, 3 ), ball.velocity );
		Near( new Vector3( 0, 4, 0 ), ball.angularVelocity );
	}

	[Fact]
	public void BackKeyPausesAGameAndQuitsElsewhere() {
		Scene.Build().Command( "back" );
		Assert.True( Application.isQuitting );
		Scene s = Playing();
		s.Command( "back" );
		Assert.Equal( GameScript.States.Pause, s.game.state );
		Assert.False( Application.isQuitting );
	}

	[Fact]
	public void BallAtTheCentreScoresOnceDuringAGame() {
		Scene s = Scene.Build();
		Ball( 1 ).transform.position = new Vector3( 0.2f, 0, 0.2f );
		s.Frame();
		Assert.DoesNotContain( "sound: score", output.ToString() );
		s.Wait( 0.5f );
		s.Command( "start" );
		BallScript ball = Ball( 1 );
		ball.transform.position = new Vector3( 0.2f, 0, 0.2f );
		s.Wait( 0.5f );
		Assert.Contains( "score1: ●x1", s.Show() );
		Assert.Contains( "score2: ●x0", s.Show() );
		Assert.Single( output.ToString().Split( '\n' ), l => l.StartsWith( "sound: score" ) );
		// A ball pushed far below is put back at (0, 3, 0).
		Ball( 2 ).transform.position = new Vector3( 1, -9, 0 );
		s.Frame();
		Near( new Vector3( 0, 3, 0 ), Ball( 2 ).transform.position );
	}

	// The shooter's stock gets its balls from the physics each frame, before the control runs.
	static void Frames( Scene s, ShoterScript shoter, int n, params BallScript[] stock ) {
		for ( int i = 0; i < n; i++ ) {
			foreach ( BallScript b in stock ) Scene.Call( shoter, "OnCollisionStay", Hit( b.gameObject, new Vector3( 0, -1, 0 ) ) );
			s.Frame();
		}
	}

	[Fact]
	public void PlayerShotLaunchesTheStock() {
		Scene s = Playing();
		ShoterScript shoter = s.shoters[s.game.crntPlayer];
		BarScript bar = shoter.pusher.GetComponent<BarScript>();
		BallScript first = Ball( 0 ), second = Ball( 0, 1 );
		foreach ( float pull in new[] { 0.5f, 0.1f } ) {
			first.rigidbody.velocity = second.rigidbody.velocity = Vector3.zero;
			s.Command( "touch 100 100" );
			Frames( s, shoter, 3 );
			// The stub ray hits nothing, so the drag cannot pull; the pull is set through the
			// pusher position instead. Pull 0.5 launches, 0.1 does not.
			shoter.pusher.transform.localPosition = new Vector3( pull * 0.7f + 0.00028f, 0, 0 );
			s.Command( "release" );
			Frames( s, shoter, 3, first, second );
			Scene.Call( bar, "OnCollisionExit", Hit( first.gameObject, new Vector3( 1, 0, 0 ) ) );
			Vector3 v = pull > 0.2f ? new Vector3( -2.4f, 7.2f, 0 ) : Vector3.zero;
			Near( v, first.rigidbody.velocity );
			// The second ball leaves at 0.9 of the first's velocity.
			Near( v * 0.9f, second.rigidbody.velocity );
			shoter.pusher.transform.localPosition = Vector3.zero;
			s.Wait( 1.1f );
		}
		Assert.Equal( 2, output.ToString().Split( "sound: hit" ).Length - 1 );
	}

	[Fact]
	public void AiTurnsCentresAndFiresWhenPackunRisesFacingIt() {
		Scene s = Scene.Build();
		ShoterScript shoter = s.shoters[0];
		Transform head = s.packun.Head.transform;
		// The 0.7 s spin is over by 0.8 s.
		s.Wait( 0.8f );
		Assert.NotInRange( shoter.rigidbody.rotation.eulerAngles.y, 29, 31 );
		foreach ( float limit in new[] { 100f, 320f } ) {
			// 150 snaps to the 100 limit, 250 to 320.
			shoter.rigidbody.rotation = Quaternion.Euler( 0, limit == 100 ? 150 : 250, 0 );
			s.Frame();
			Assert.Equal( limit, shoter.rigidbody.rotation.eulerAngles.y, 2 );
		}
		// 3.3 s covers the 1 s wait and the 2.2 s centring.
		s.Wait( 3.3f );
		Assert.InRange( shoter.rigidbody.rotation.eulerAngles.y, 27, 33 );
		shoter.pusher.transform.localPosition = new Vector3( 0.5f * 0.7f, 0, 0 );
		BallScript ball = Ball( 0 );
		// Packun facing 300 fires, 120 does not: the AI needs its facing within 60 degrees of
		// packunDir.
		foreach ( float facing in new[] { 120f, 300f } ) {
			head.rotation = Quaternion.Euler( 0, facing, 0 );
			head.position = Vector3.zero;
			Frames( s, shoter, 50, ball );
			// Raising the head above 0.2 after 50 low frames is the rise that fires.
			head.position = new Vector3( 0, 0.3f, 0 );
			Frames( s, shoter, 1, ball );
			Scene.Call( shoter.pusher.GetComponent<BarScript>(), "OnCollisionExit", Hit( ball.gameObject, new Vector3( 1, 0, 0 ) ) );
			Assert.Equal( facing == 300, ball.rigidbody.velocity.magnitude > 0 );
		}
	}

	[Fact]
	public void PackunOpensItsHeadAndEveryThirdTimeItsArm() {
		Scene s = Scene.Build();
		Transform head = s.packun.Head.transform;
		for ( int i = 0; i < 3; i++ ) {
			s.Wait( 1.05f );
			head.localRotation = Quaternion.Euler( 40, 0, 0 );
			s.Frame();
			head.localRotation = Quaternion.identity;
		}
		string[] sounds = output.ToString().Split( '\n' ).Where( l => l == "sound: head" || l == "sound: arm" ).ToArray();
		// Every third opening plays the arm sound in place of the head sound.
		Assert.Equal( new[] { "sound: head", "sound: head", "sound: arm" }, sounds );
	}

	[Fact]
	public void SpringFollowsThePullAndBallsSoundOnHardHits() {
		Scene s = Scene.Build();
		ShoterScript shoter = s.shoters[1];
		shoter.pusher.transform.localPosition = new Vector3( 0.5f * 0.7f + 0.00028f, 0, 0 );
		s.Frame();
		// Pull 0.5 puts the spring halfway between 0.023 and -0.025.
		Assert.Equal( 0.023f * 0.5f - 0.025f * 0.5f, shoter.spring.transform.localPosition.y, 4 );
		BallScript ball = Ball( 2 );
		foreach ( float speed in new[] { 1f, 3f } ) Scene.Call( ball, "OnCollisionEnter", new Collision { relativeVelocity = new Vector3( 0, speed, 0 ) } );
		ball.rigidbody.isKinematic = true;
		// Only the 3 hit on a moving ball sounds: 1 is too soft and a kinematic ball is silent.
		Scene.Call( ball, "OnCollisionEnter", new Collision { relativeVelocity = new Vector3( 0, 3, 0 ) } );
		Assert.Single( output.ToString().Split( '\n' ), l => l.StartsWith( "sound: ball" ) );
	}

	[Fact]
	public void MuteSilencesAndRestoresSound() {
		Scene s = Scene.Build();
		s.Command( "mute" );
		Assert.Equal( 0, AudioListener.volume );
		Assert.Contains( "mute: sound off", s.Show() );
		s.Wait( 0.5f );
		s.Command( "start" );
		// With volume 0 the click is not printed.
		Assert.DoesNotContain( "sound: click", output.ToString() );
		s.Command( "mute" );
		Assert.Equal( 1, AudioListener.volume );
		Assert.Contains( "mute: sound on", s.Show() );
	}

	[Fact]
	public void MoreGamesShowsTheAdAndOtherGamesTheStore() {
		Scene s = Scene.Build();
		s.Wait( 0.5f );
		s.Command( "more" );
		s.Command( "other" );
		Assert.Contains( "ad: full-screen YOUR_SPOT_ID", output.ToString() );
		Assert.Contains( "open: market://search?q=CalriVio", output.ToString() );
	}

	[Fact]
	public void FadesHideShowAndBlink() {
		Scene s = Scene.Build();
		// Start before 0.5 s leaves the title up.
		s.Command( "start" );
		Assert.Equal( GameScript.States.Title, s.game.state );
		s.Wait( 0.5f );
		s.Command( "start" );
		Assert.Equal( GameScript.States.Game, s.game.state );
		Assert.Contains( "label: title @0.97", s.Show() );
		s.Wait( 0.5f );
		Assert.False( s.game.labelImage.gameObject.activeSelf );
		Assert.DoesNotContain( "start:", s.Show() );
		s.game.GetScore( 2 );
		s.Wait( 0.2f );
		Assert.Contains( "score2: ●x1 @", s.Show() );
		s.Wait( 1 );
		Assert.Contains( "score2: ●x1 @0.94", s.Show() );
		Assert.True( s.game.scoreText[2].gameObject.activeSelf );
	}

	[Theory]
	[InlineData( 1280, 720, 1.125f )]
	[InlineData( 600, 1000, 0.9375f )]
	public void CanvasScalesToTheSmallerSide( int width, int height, float scale ) {
		Screen.width = width;
		Screen.height = height;
		// Scale is the smaller side over 640: 720 / 640 = 1.125, 600 / 640 = 0.9375.
		Assert.Equal( scale, Scene.Build().canvas.scaleFactor );
	}
}
