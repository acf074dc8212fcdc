// The start: it does Unity's part for the game's scripts. It builds the objects that the
// game's scene would hold, calls the scripts' Awake/Start/FixedUpdate/Update as Unity's
// player loop does, and plays typed commands from standard input, printing the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the scripts that Command routes taps to; awoken and started record each behaviour instance
/// so that it gets Awake and Start at most once, however many frames see it.
/// </summary>
public class Scene {

	// 1/64 s: a step that floats hold exactly, so that the clock reads whole seconds.
	public const float FrameTime = 1 / 64f;

	public GameScript game;
	public PackMoveScript packun;
	public ShoterScript[] shoters = new ShoterScript[3];
	public Canvas canvas;
	public MuteButton mute;

	HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
	HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
	/// <summary>
	/// Shared by every Scene; a null MethodInfo is stored too, so a type that lacks a method is
	/// searched only once for that name.
	/// </summary>
	static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

	/// <summary>
	/// An optional first argument such as "800x480" is split on 'x', giving a width of 800 and a
	/// height of 480 before the scene is built.
	/// </summary>
	static void Main( string[] args ) {
		if ( args.Length > 0 ) {
			string[] size = args[0].Split( 'x' );
			Screen.width = int.Parse( size[0] );
			Screen.height = int.Parse( size[1] );
		}
		Scene scene = Build();
		Console.WriteLine( "screen " + Screen.width + "x" + Screen.height + ", canvas scale " + scene.canvas.scaleFactor.ToString( CultureInfo.InvariantCulture ) );
		Console.WriteLine( scene.Show() );
		string line;
		// The loop ends at the end of input or once a script sets Application.isQuitting; blank
		// lines are skipped and print nothing.
		while ( !Application.isQuitting && ( line = Console.ReadLine() ) != null ) {
			if ( line.Trim() != "" ) scene.Command( line );
		}
	}

	// The scene as the game's would hold it, loaded (Awake) and played one frame (Start).
	public static Scene Build() {
		// Resets the static engine state (scene list, volume, quit flag, input), so a second Build
		// starts from the same point; the method cache is kept because it depends only on types.
		GameObject.scene.Clear();
		AudioListener.volume = 1;
		Application.isQuitting = false;
		Input.keys.Clear();
		Input.mouseButton = false;

		var s = new Scene();
		new GameObject( "Main Camera" ).AddComponent<Camera>();

		var pack = new GameObject( "Packun" );
		pack.AddComponent<Rigidbody>();
		pack.AddComponent<AudioSource>();
		s.packun = pack.AddComponent<PackMoveScript>();
		s.packun.Body = Child( "Body", pack );
		s.packun.Head = Child( "Head", pack );
		s.packun.Arm = Child( "Arm", pack );
		s.packun.Body.AddComponent<Rigidbody>();
		s.packun.Head.AddComponent<Rigidbody>();
		s.packun.Arm.AddComponent<Rigidbody>();
		s.packun.HeadSound = Clip( "head" );
		s.packun.ArmSound = Clip( "arm" );

		var g = new GameObject( "Game" );
		g.AddComponent<AudioSource>();
		GameScript game = s.game = g.AddComponent<GameScript>();
		game.clickSound = Clip( "click" );
		game.scoreSound = Clip( "score" );
		game.finalSound = Clip( "final" );
		for ( int p = 0; p < 3; p++ ) {
			var ball = new GameObject( "Ball" + p );
			ball.AddComponent<BallScript>();
			ball.AddComponent<Rigidbody>();
			ball.AddComponent<AudioSource>().clip = Clip( "ball" );
			// Taken out of GameObject.scene, so Behaviours never finds the prefab and it is never
			// woken or updated; only the game's ballPrefabs array holds it.
			GameObject.scene.Remove( ball );
			game.ballPrefabs[p] = ball;
		}

		var c = Child( "Canvas", null, true );
		s.canvas = c.AddComponent<Canvas>();
		c.AddComponent<FixedCanvasScript>();
		var header = Child( "header", c, true );
		game.headerPanel = (RectTransform)header.transform;
		game.labelImage = Child( "label", c, true ).AddComponent<Image>();
		game.labelImage.gameObject.AddComponent<FadeCtrl>();
		for ( int p = 0; p < 3; p++ ) {
			game.scoreText[p] = Child( "score" + p, header, true ).AddComponent<Text>();
			game.scoreText[p].gameObject.AddComponent<FadeCtrl>().childText = game.scoreText[p];
		}
		game.timePanel = Child( "time", header, true ).AddComponent<Image>();
		game.timeText = Child( "time", game.timePanel.gameObject, true ).AddComponent<Text>();
		game.timeText.text = "03:00";
		game.timePanel.gameObject.AddComponent<FadeCtrl>().childText = game.timeText;

		var m = Child( "mute", c, true );
		game.muteButton = m.AddComponent<Button>();
		s.mute = m.AddComponent<MuteButton>();
		s.mute.buttonImage = m.AddComponent<Image>();
		// The mute button starts by showing the "sound on" sprite, and that same sprite is kept as
		// muteOffImage.
		s.mute.muteOffImage = s.mute.buttonImage.sprite = new Sprite { name = "sound on" };
		s.mute.muteOnImage = new Sprite { name = "sound off" };
		game.pauseButton = Child( "pause", c, true ).AddComponent<Button>();
		game.pauseButton.gameObject.AddComponent<Image>().sprite = new Sprite { name = "||" };
		game.pauseButton.gameObject.AddComponent<FadeCtrl>();
		game.startText = MenuButton( "start", c, out game.startButton );
		game.moreText = MenuButton( "more", c, out game.moreButton );
		game.otherText = MenuButton( "other", c, out game.otherButton );
		game.copyright = Child( "copyright", c, true ).AddComponent<Text>();
		game.copyright.text = "(C) CalriVio";
		game.copyright.gameObject.AddComponent<FadeCtrl>();
		string[] labels = { "title", "pause", "win", "draw", "lose" };
		// Index i of SpriteEn and SpriteJp carries the same label, so title is 0 and lose is 4 in
		// both arrays.
		for ( int i = 0; i < labels.Length; i++ ) {
			game.SpriteEn[i] = new Sprite { name = labels[i] };
			game.SpriteJp[i] = new Sprite { name = labels[i] + " (ja)" };
		}

		for ( int p = 0; p < 3; p++ ) {
			// The three stands lie on a circle of radius 5, 120° apart: p = 0 gives 120° and about
			// (4.33, 0, -2.5), and p = 2 gives 360° and about (0, 0, 5); their yaw is 30, 150 and
			// 270.
			float a = ( p + 1 ) * 120 * Mathf.Deg2Rad;
			var stand = new GameObject( "Stand" + p );
			stand.transform.position = new Vector3( Mathf.Sin( a ) * 5, 0, Mathf.Cos( a ) * 5 );
			stand.transform.rotation = Quaternion.Euler( 0, 30 + 120 * p, 0 );
			var shoter = Child( "Shoter" + p, stand );
			shoter.AddComponent<Rigidbody>();
			shoter.AddComponent<AudioSource>();
			ShoterScript script = s.shoters[p] = shoter.AddComponent<ShoterScript>();
			script.playerNumber = p;
			script.pullSound = Clip( "pull" );
			script.hitSound = Clip( "hit" );
			script.pusher = Child( "Pusher" + p, shoter );
			script.pusher.AddComponent<Rigidbody>();
			script.pusher.AddComponent<ConfigurableJoint>().connectedBody = shoter.rigidbody;
			script.pusher.AddComponent<BarScript>();
			script.spring = Child( "Spring" + p, shoter );
			// Every shoter is given Packun's Head object as its packun.
			script.packun = s.packun.Head;
			game.shoters[p] = shoter;
		}

		// Every active behaviour is woken before any Start runs; Frame then runs Start and the
		// first FixedUpdate and Update.
		foreach ( MonoBehaviour b in s.Behaviours() ) s.Wake( b );
		s.Frame();
		return s;
	}

	/// <summary>
	/// Local position and rotation are reset so the child sits on its parent; with no parent the
	/// object stays at the root.
	/// </summary>
	static GameObject Child( string name, GameObject parent, bool ui = false ) {
		var g = new GameObject( name );
		if ( ui ) g.AddComponent<RectTransform>();
		if ( parent != null ) g.transform.parent = parent.transform;
		g.transform.localPosition = Vector3.zero;
		g.transform.localRotation = Quaternion.identity;
		return g;
	}

	/// <summary>
	/// The label is a child with the same name as its button, and the button's FadeCtrl is given
	/// that Text. The Text is returned, and the Button comes back through out.
	/// </summary>
	static Text MenuButton( string name, GameObject canvas, out Button button ) {
		button = Child( name, canvas, true ).AddComponent<Button>();
		button.gameObject.AddComponent<Image>();
		Text text = Child( name, button.gameObject, true ).AddComponent<Text>();
		button.gameObject.AddComponent<FadeCtrl>().childText = text;
		return text;
	}

	static AudioClip Clip( string name ) {
		return new AudioClip { name = name };
	}

	List<MonoBehaviour> Behaviours() {
		// Returns a snapshot list, so scripts that create or deactivate objects during a pass
		// don't disturb it; new objects show up on the next call.
		return GameObject.scene.Where( g => g.activeInHierarchy ).SelectMany( g => g.components ).OfType<MonoBehaviour>().ToList();
	}

	void Wake( MonoBehaviour b ) {
		if ( awoken.Add( b ) ) Call( b, "Awake" );
	}

	// Calls an engine method (Awake, Start, Update, OnCollisionEnter ...) where the script has one.
	public static void Call( object target, string method, params object[] args ) {
		var key = ( target.GetType(), method );
		MethodInfo m;
		if ( !methods.TryGetValue( key, out m ) ) {
			methods[key] = m = target.GetType().GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		}
		// A script without the method is skipped; args must match the method's parameters.
		if ( m != null ) m.Invoke( target, args );
	}

	// One frame: Start for the behaviours that have not started, then FixedUpdate and Update.
	public void Frame() {
		// Every frame advances the clock by the same step, so 64 frames read as one second.
		Time.deltaTime = FrameTime;
		// The Start pass runs before the update passes, so a new behaviour's Start comes in the
		// same frame as, and before, its first FixedUpdate.
		foreach ( MonoBehaviour b in Behaviours() ) {
			if ( started.Add( b ) ) {
				Wake( b );
				Call( b, "Start" );
			}
		}
		foreach ( string method in new[] { "FixedUpdate", "Update" } ) {
			// The list is taken again for each pass, and activity is checked again before each
			// call, because earlier calls in the pass can deactivate objects.
			foreach ( MonoBehaviour b in Behaviours() ) {
				if ( b.gameObject.activeInHierarchy ) Call( b, method );
			}
		}
	}

	public void Wait( float seconds ) {
		// The seconds are rounded to whole frames: 1.5 gives 96 frames, 0.01 gives 0.64 and so 1
		// frame, and 0.005 gives 0.32 and so none. A quit request stops the loop early.
		for ( int i = (int)Math.Round( seconds / FrameTime ); i > 0 && !Application.isQuitting; i-- ) Frame();
	}

	// Every shown UI element with its text or sprite, and its alpha below 1.
	public string Show() {
		var shown = new List<string>();
		// Objects without a Graphic give null here; null is neither Text nor Image, so its content
		// is "" and it is skipped, as are empty texts and images without a sprite.
		foreach ( Graphic e in GameObject.scene.Where( g => g.activeInHierarchy ).Select( g => g.GetComponent<Graphic>() ) ) {
			string content = e is Text ? ( (Text)e ).text : e is Image && ( (Image)e ).sprite != null ? ( (Image)e ).sprite.name : "";
			if ( content == "" ) continue;
			// An alpha of 0.5 prints as " @0.50"; fully opaque elements get no suffix.
			shown.Add( e.name + ": " + content + ( e.color.a < 1 ? " @" + e.color.a.ToString( "0.00", CultureInfo.InvariantCulture ) : "" ) );
		}
		return "screen: " + string.Join( " | ", shown );
	}

	// A finger taps a button only while it is shown and can be tapped.
	void Tap( Button button, Action onClick ) {
		// Calls the handler directly rather than going through the Button's own listeners.
		if ( button.gameObject.activeInHierarchy && button.interactable ) onClick();
	}

	public void Command( string line ) {
		// Words are split on single spaces, and the first word picks the command.
		string[] w = line.Trim().Split( ' ' );
		switch ( w[0] ) {
		case "start": Tap( game.startButton, game.OnStartButton ); break;
		case "pause": Tap( game.pauseButton, game.OnPauseButton ); break;
		case "more": Tap( game.moreButton, game.OnMoreButton ); break;
		case "other": Tap( game.otherButton, game.OnOtherButton ); break;
		case "mute": Tap( game.muteButton, mute.OnMute ); break;
		case "back":
			// Escape is held for exactly one frame, then a second frame runs with no key held, so
			// scripts see both the press and the release.
			Input.keys.Add( KeyCode.Escape );
			Frame();
			Input.keys.Clear();
			Frame();
			break;
		case "touch":
			// Sets a screen position in pixels and holds the touch until "release"; no frame runs
			// here, so its effect appears only after a later wait or back.
			Input.mouseButton = true;
			Input.mousePosition = new Vector3( float.Parse( w[1], CultureInfo.InvariantCulture ), float.Parse( w[2], CultureInfo.InvariantCulture ), 0 );
			break;
		case "release": Input.mouseButton = false; break;
		case "wait": Wait( float.Parse( w[1], CultureInfo.InvariantCulture ) ); break;
		default: Console.WriteLine( "unknown command: " + line ); break;
		}
		// The screen is printed after every command, unknown ones included, unless the game is
		// quitting.
		if ( !Application.isQuitting ) Console.WriteLine( Show() );
	}
}
