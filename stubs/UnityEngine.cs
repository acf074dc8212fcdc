// A plain stand-in for the members of Unity's UnityEngine that the game's scripts call.
// It is not Unity: there is no physics simulation and no rendering. Objects live in a
// list (GameObject.scene); the host in host/ calls the scripts' Awake/Start/FixedUpdate/Update.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public struct Vector3 {
		public float x, y, z;
		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
		public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
		public float magnitude { get { return (float)Math.Sqrt( x * x + y * y + z * z ); } }
		public void Normalize() {
			float m = magnitude;
			this = m > 1e-5f ? this * ( 1 / m ) : zero;
		}
		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross( Vector3 a, Vector3 b ) {
			return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}
		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public override string ToString() { return string.Format( "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z ); }
	}

	// Unity's rotations: degrees, Euler angles applied Z, then X, then Y.
	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

		public static Quaternion AngleAxis( float angle, Vector3 axis ) {
			axis.Normalize();
			float h = angle * Mathf.Deg2Rad / 2, s = Mathf.Sin( h );
			return new Quaternion( axis.x * s, axis.y * s, axis.z * s, Mathf.Cos( h ) );
		}
		public static Quaternion Euler( float x, float y, float z ) {
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, new Vector3( 1, 0, 0 ) ) * AngleAxis( z, new Vector3( 0, 0, 1 ) );
		}
		public static Quaternion Euler( Vector3 e ) { return Euler( e.x, e.y, e.z ); }

		public Vector3 eulerAngles {
			get {
				float ex = (float)Math.Asin( Math.Max( -1, Math.Min( 1, -2 * ( y * z - w * x ) ) ) );
				float ey = Mathf.Atan2( 2 * ( x * z + w * y ), 1 - 2 * ( x * x + y * y ) );
				float ez = Mathf.Atan2( 2 * ( x * y + w * z ), 1 - 2 * ( x * x + z * z ) );
				return new Vector3( Degrees( ex ), Degrees( ey ), Degrees( ez ) );
			}
		}
		static float Degrees( float rad ) {
			float d = rad * Mathf.Rad2Deg % 360;
			return d < 0 ? d + 360 : d;
		}

		public static Quaternion FromToRotation( Vector3 from, Vector3 to ) {
			Vector3 c = Vector3.Cross( from, to );
			var q = new Quaternion( c.x, c.y, c.z, from.magnitude * to.magnitude + Vector3.Dot( from, to ) );
			return q.Scaled( 1 / (float)Math.Sqrt( Dot( q, q ) ) );
		}

		public static Quaternion Slerp( Quaternion a, Quaternion b, float t ) {
			t = Math.Max( 0, Math.Min( 1, t ) );
			float d = Dot( a, b );
			if ( d < 0 ) { b = b.Scaled( -1 ); d = -d; }
			float wa = 1 - t, wb = t;
			if ( d < 0.9995f ) {
				float th = (float)Math.Acos( d ), s = Mathf.Sin( th );
				wa = Mathf.Sin( wa * th ) / s;
				wb = Mathf.Sin( wb * th ) / s;
			}
			var q = new Quaternion( a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb );
			return q.Scaled( 1 / (float)Math.Sqrt( Dot( q, q ) ) );
		}

		public static Quaternion Inverse( Quaternion q ) { return new Quaternion( -q.x, -q.y, -q.z, q.w ); }
		static float Dot( Quaternion a, Quaternion b ) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		Quaternion Scaled( float s ) { return new Quaternion( x * s, y * s, z * s, w * s ); }

		public static Quaternion operator *( Quaternion a, Quaternion b ) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}
		public static Vector3 operator *( Quaternion q, Vector3 v ) {
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = Vector3.Cross( u, v ) * 2;
			return v + t * q.w + Vector3.Cross( u, t );
		}
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
		public static float Min( float a, float b ) { return Math.Min( a, b ); }
		public static float Max( float a, float b ) { return Math.Max( a, b ); }
		public static float Abs( float f ) { return Math.Abs( f ); }
	}

	public static class Random {
		static System.Random source = new System.Random();
		// Like Unity's: the maximum is excluded.
		public static int Range( int min, int max ) { return source.Next( min, max ); }
	}

	public struct Color {
		public float r, g, b, a;
		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Object {
		public string name;

		public static Object Instantiate( Object original, Vector3 position, Quaternion rotation ) {
			// Copies only this object's own components, shallowly; Unity also clones the children
			// and points references inside the copy at the clones.
			var source = (GameObject)original;
			var clone = new GameObject( source.name + "(Clone)" );
			clone.components.Clear();
			foreach ( Component c in source.components ) {
				var copy = (Component)c.MemberwiseClone();
				copy.gameObject = clone;
				clone.components.Add( copy );
				if ( copy is Transform ) {
					clone.transform = (Transform)copy;
					clone.transform.parent = null;
				}
			}
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}

		// Takes an object out of the scene.
		public static void Destroy( Object obj ) {
			// Removes at once and only a GameObject; Unity destroys at the end of the frame and
			// also accepts components.
			GameObject.scene.Remove( (GameObject)obj );
		}

		// The components of that type on the active objects of the scene, in an array of that type.
		public static Object[] FindObjectsOfType( Type type ) {
			var found = GameObject.scene.Where( g => g.activeInHierarchy ).SelectMany( g => g.components ).Where( type.IsInstanceOfType ).ToArray();
			var result = (Object[])Array.CreateInstance( type, found.Length );
			Array.Copy( found, result, found.Length );
			return result;
		}
	}

	public class GameObject : Object {
		// Every object in play; the host takes prefabs out of it.
		public static List<GameObject> scene = new List<GameObject>();

		public List<Component> components = new List<Component>();
		public Transform transform;
		public bool activeSelf = true;

		public GameObject( string name ) {
			this.name = name;
			AddComponent<Transform>();
			scene.Add( this );
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public bool activeInHierarchy {
			get { return activeSelf && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); }
		}

		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

		// Adding a Transform (a RectTransform) puts it in place of the one the object has.
		public T AddComponent<T>() where T : Component, new() {
			var c = new T();
			c.gameObject = this;
			c.name = name;
			if ( c is Transform ) {
				components.Remove( transform );
				transform = c as Transform;
			}
			components.Add( c );
			return c;
		}

		public void SetActive( bool value ) { activeSelf = value; }
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
	}

	public class Transform : Component {
		Transform parent_;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		// Setting the parent keeps the world position and rotation.
		public Transform parent {
			get { return parent_; }
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				parent_ = value;
				position = p;
				rotation = r;
			}
		}
		public Vector3 position {
			get { return parent_ == null ? localPosition : parent_.position + parent_.rotation * localPosition; }
			set { localPosition = parent_ == null ? value : Quaternion.Inverse( parent_.rotation ) * ( value - parent_.position ); }
		}
		public Quaternion rotation {
			get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
			set { localRotation = parent_ == null ? value : Quaternion.Inverse( parent_.rotation ) * value; }
		}

		// Turns the forward axis (Z) towards the point, the top up.
		public void LookAt( Vector3 worldPosition ) {
			Vector3 d = worldPosition - position;
			float flat = (float)Math.Sqrt( d.x * d.x + d.z * d.z );
			rotation = Quaternion.Euler( Mathf.Atan2( -d.y, flat ) * Mathf.Rad2Deg, Mathf.Atan2( d.x, d.z ) * Mathf.Rad2Deg, 0 );
		}
	}

	public class RectTransform : Transform {
	}

	// No simulation: forces and torques move nothing; position and rotation are the transform's.
	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public Vector3 centerOfMass;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// Both set the transform at once; Unity applies them at the next physics step.
		/// </summary>
		public void MovePosition( Vector3 p ) { position = p; }
		public void MoveRotation( Quaternion r ) { rotation = r; }
		public void AddRelativeForce( Vector3 force ) { }
		public void AddRelativeTorque( Vector3 torque ) { }
		public void AddTorque( Vector3 torque ) { }
	}

	public class ConfigurableJoint : Component {
		public Rigidbody connectedBody;
	}

	// Made by whoever plays the physics (a test), who then calls OnCollisionEnter/Stay/Exit.
	public class Collision {
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];
		public GameObject gameObject;
	}

	public struct ContactPoint {
		public Vector3 normal;
	}

	public struct Ray {
		public Vector3 origin, direction;
	}

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		// There are no colliders here: a ray hits nothing.
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask ) {
			hit = new RaycastHit();
			return false;
		}
	}

	public class Camera : Behaviour {
		/// <summary>
		/// Any active camera counts; Unity returns the first enabled one tagged MainCamera.
		/// </summary>
		public static Camera main { get { return (Camera)FindObjectsOfType( typeof( Camera ) ).FirstOrDefault(); } }
		public Ray ScreenPointToRay( Vector3 position ) {
			// The screen point is ignored: the ray always runs along the camera's forward axis,
			// unlike Unity's, which passes through that point.
			return new Ray { origin = transform.position, direction = transform.rotation * new Vector3( 0, 0, 1 ) };
		}
	}

	public class Canvas : Behaviour {
		public float scaleFactor = 1;
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public static class AudioListener {
		public static float volume = 1;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public void PlayOneShot( AudioClip clip ) {
			if ( AudioListener.volume > 0 ) Console.WriteLine( "sound: " + clip.name );
		}
	}

	// Set by the host each frame.
	public static class Time {
		public static float deltaTime;
	}

	public static class Screen {
		public static int width = 1280, height = 720;
	}

	public enum KeyCode { Escape, Home, Menu }

	public static class Input {
		public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static bool mouseButton;
		public static Vector3 mousePosition;
		public static bool GetKey( KeyCode key ) { return keys.Contains( key ); }
		/// <summary>
		/// Only button 0 exists here; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton( int button ) { return button == 0 && mouseButton; }
	}

	public enum SystemLanguage { English, Japanese }

	public static class Application {
		/// <summary>
		/// Always false; Unity gives true inside its Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isQuitting;
		public static SystemLanguage systemLanguage {
			get { return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja" ? SystemLanguage.Japanese : SystemLanguage.English; }
		}
		// Marks the game as quitting; the host then stops.
		public static void Quit() { isQuitting = true; }
		public static void OpenURL( string url ) { Console.WriteLine( "open: " + url ); }
	}
}
