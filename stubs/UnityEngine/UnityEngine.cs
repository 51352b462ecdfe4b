// Stand-in for the Unity engine (UnityEngine.dll), which no registry serves: only the members the
// scripts in src/Assets/Scripts call, and the few the player (stubs/Player) needs. Not Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		public string name;

		/// <summary>
		/// True for any reference that is not null, even after DestroyImmediate. Unity's gives
		/// false once the object is destroyed.
		/// </summary>
		public static implicit operator bool(Object exists){
			return (object)exists != null;
		}

		// The clone "<name>(Clone)" gets the original's components and joins the scene
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			// The clone's components are new and keep none of the original's field values, and the
			// rotation is ignored. Unity copies both.
			GameObject from = (GameObject)original;
			GameObject clone = new GameObject(from.name + "(Clone)");
			foreach(Component c in from.components.Where(c => !(c is Transform))){
				clone.AddComponent(c.GetType());
			}
			clone.transform.position = position;
			GameObject.scene.Add(clone);
			return clone;
		}

		public static void DestroyImmediate(Object obj){
			GameObject.scene.Remove((GameObject)obj);
		}
	}

	public class GameObject : Object {
		// The objects of the loaded scene (a new GameObject, such as a prefab, is not in it)
		public static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject(string name){
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType){
			Component c = (Component)Activator.CreateInstance(componentType);
			c.name = name;
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		internal T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		public static GameObject Find(string name){
			return scene.Find(g => g.name == name);
		}

		// Calls the named method, public or not, on each component that has it
		public void SendMessage(string methodName){
			foreach(Component c in components.ToArray()){
				MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if(m != null){
					m.Invoke(c, null);
				}
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
		public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
	}

	public class MonoBehaviour : Component {
		public static void print(object message){
			Debug.Log(message);
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 eulerAngles;

		public Vector3 forward {
			get {
				double a = eulerAngles.y * Math.PI / 180;
				return new Vector3((float)Math.Sin(a), 0f, (float)Math.Cos(a));
			}
		}

		// Moves in the object's own axes
		public void Translate(float x, float y, float z){
			Vector3 f = forward;
			position = new Vector3(position.x + x * f.z + z * f.x, position.y + y, position.z - x * f.x + z * f.z);
		}

		// The scripts turn about y only
		public void Rotate(float xAngle, float yAngle, float zAngle){
			eulerAngles.y = (eulerAngles.y + yAngle + 360f) % 360f;
		}
	}

	// A unit box about its object's position
	public class Collider : Component {
	}

	public class Renderer : Component {
		Material m;
		public Material material { get { return m ?? (m = new Material { renderer = this }); } }
	}

	public class Material : Object {
		internal Renderer renderer;
		public Shader shader;
		public Color color;

		// Drawing the colour is showing it
		public void SetColor(string propertyName, Color c){
			color = c;
			Debug.Log(renderer.name + " at " + renderer.transform.position + " highlighted " + c);
		}
	}

	public class Shader : Object {
		/// <summary>
		/// Always gives a new shader. Unity gives null when no shader has the name.
		/// </summary>
		public static Shader Find(string name){
			return new Shader { name = name };
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z){
			this.x = x; this.y = y; this.z = z;
		}

		public static Vector3 operator -(Vector3 a){
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public override string ToString(){
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion {
		public static Quaternion identity = new Quaternion();
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a){
			this.r = r; this.g = g; this.b = b; this.a = a;
		}

		public override string ToString(){
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
		}
	}

	public struct Rect {
		public Rect(float x, float y, float width, float height){
		}
	}

	public struct RaycastHit {
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics {
		public static Collider[] OverlapSphere(Vector3 position, float radius){
			return touching(position, position, radius);
		}

		// The sphere of the capsule (point1 = point2 in the scripts) swept maxDistance along direction
		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance){
			Vector3 end = new Vector3(point1.x + direction.x * maxDistance, point1.y + direction.y * maxDistance, point1.z + direction.z * maxDistance);
			return touching(point1, end, radius).Select(c => new RaycastHit { collider = c }).ToArray();
		}

		// The colliders of the scene within radius of the segment from a to b
		static Collider[] touching(Vector3 a, Vector3 b, float radius){
			return GameObject.scene.Select(g => g.GetComponent<Collider>()).Where(c => c && distance(c.transform.position, a, b) <= radius).ToArray();
		}

		// The distance to a unit box is convex along the segment: a ternary search finds its least
		static float distance(Vector3 box, Vector3 a, Vector3 b){
			float lo = 0f, hi = 1f;
			for(int i = 0; i < 50; i++){
				float t1 = lo + (hi - lo) / 3, t2 = hi - (hi - lo) / 3;
				if(distance(box, a, b, t1) <= distance(box, a, b, t2)){
					hi = t2;
				}
				else{
					lo = t1;
				}
			}
			return distance(box, a, b, lo);
		}

		static float distance(Vector3 box, Vector3 a, Vector3 b, float t){
			float dx = Math.Max(Math.Abs(a.x + (b.x - a.x) * t - box.x) - 0.5f, 0f);
			float dy = Math.Max(Math.Abs(a.y + (b.y - a.y) * t - box.y) - 0.5f, 0f);
			float dz = Math.Max(Math.Abs(a.z + (b.z - a.z) * t - box.z) - 0.5f, 0f);
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}
	}

	public static class GUI {
		// The labels drawn in this frame, in order
		public static List<string> labels = new List<string>();

		public static void Label(Rect position, string text){
			labels.Add(text);
		}

		public static bool Button(Rect position, string text){
			return Input.inputString == text;
		}

		// Typing "<the label before the box><text>" in a frame replaces the box's text
		public static string TextField(Rect position, string text){
			string label = labels[labels.Count - 1];
			string typed = Input.inputString;
			return typed != null && typed.StartsWith(label) ? typed.Substring(label.Length) : text;
		}
	}

	public static class Screen {
		public static int width = 800;
		public static int height = 600;
	}

	public enum KeyCode { Space, UpArrow, DownArrow, RightArrow, LeftArrow }

	public static class Input {
		// What was typed in this frame: a button's caption, a box's label and text, or a KeyCode name
		public static string inputString;

		public static bool GetKeyDown(KeyCode key){
			return inputString == key.ToString();
		}
	}

	public static class Debug {
		public static void Log(object message){
			Console.WriteLine(message);
		}
	}
}
