// Stand-in for the Unity engine: the members this project's code calls, with a plain scene of
// GameObjects, frames run by the host, coroutines, PlayerPrefs kept in a file and Resources read
// from the program's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static GameObject Instantiate(GameObject original)
		{
			// The copy keeps the original's name and gets new components of the same types, each
			// with its Awake run, but no field values or local position, scale or angles. Unity
			// appends (Clone) to the name and copies serialized fields.
			GameObject copy = new GameObject(original.name);
			foreach (Component component in original.components)
			{
				copy.AddComponent(component.GetType());
			}
			foreach (Transform child in original.transform.children)
			{
				Object.Instantiate(child.gameObject).transform.parent = copy.transform;
			}
			return copy;
		}

		public static void DestroyImmediate(GameObject obj)
		{
			// Only takes the object out of the scene tree: its components stay reachable and their
			// coroutines keep running. Unity destroys the object and its components and stops
			// those coroutines.
			obj.transform.Detach();
		}
	}

	public class GameObject : Object
	{
		internal static List<Transform> scene = new List<Transform>();
		internal List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			this.transform = new Transform();
			this.transform.gameObject = this;
			GameObject.scene.Add(this.transform);
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in this.components)
			{
				if (component is T)
				{
					return (T)component;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			this.components.Add(component);
			MonoBehaviour.Call(component, "Awake");
			return component;
		}

		public static GameObject Find(string name)
		{
			return GameObject.Find(GameObject.scene, name);
		}

		private static GameObject Find(List<Transform> transforms, string name)
		{
			foreach (Transform transform in transforms)
			{
				GameObject found = (transform.gameObject.name == name) ? transform.gameObject : GameObject.Find(transform.children, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale;
		public Vector3 localEulerAngles;

		public Transform parent
		{
			set
			{
				this.Detach();
				this.parentTransform = value;
				((value == null) ? GameObject.scene : value.children).Add(this);
			}
		}

		internal void Detach()
		{
			((this.parentTransform == null) ? GameObject.scene : this.parentTransform.children).Remove(this);
		}

		public Transform Find(string path)
		{
			Transform found = this;
			foreach (string part in path.Split('/'))
			{
				found = found.children.Find(child => child.gameObject.name == part);
				if (found == null)
				{
					return null;
				}
			}
			return found;
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal float wakeTime;
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class MonoBehaviour : Component
	{
		private static List<Coroutine> coroutines = new List<Coroutine>();
		private static float time;
		private bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.routine = routine;
			MonoBehaviour.coroutines.Add(coroutine);
			MonoBehaviour.Step(coroutine);
			return coroutine;
		}

		public void StopCoroutine(Coroutine coroutine)
		{
			MonoBehaviour.coroutines.Remove(coroutine);
		}

		/// <summary>
		/// For the host alone: runs one frame, as Unity's player loop does, and moves game time on
		/// by 1/60 s.
		/// </summary>
		public static void RunFrame()
		{
			MonoBehaviour.time += 1f / 60f;
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			MonoBehaviour.Collect(GameObject.scene, live);
			foreach (MonoBehaviour behaviour in live)
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					MonoBehaviour.Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in live)
			{
				MonoBehaviour.Call(behaviour, "Update");
			}
			foreach (Coroutine coroutine in MonoBehaviour.coroutines.ToArray())
			{
				if (coroutine.wakeTime <= MonoBehaviour.time && MonoBehaviour.coroutines.Contains(coroutine))
				{
					MonoBehaviour.Step(coroutine);
				}
			}
		}

		private static void Collect(List<Transform> transforms, List<MonoBehaviour> live)
		{
			foreach (Transform transform in transforms)
			{
				foreach (Component component in transform.gameObject.components)
				{
					if (component is MonoBehaviour)
					{
						live.Add((MonoBehaviour)component);
					}
				}
				MonoBehaviour.Collect(transform.children, live);
			}
		}

		private static void Step(Coroutine coroutine)
		{
			if (!coroutine.routine.MoveNext())
			{
				MonoBehaviour.coroutines.Remove(coroutine);
				return;
			}
			WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
			// Any yielded value other than WaitForSeconds, a Coroutine included, resumes on the
			// next frame, whereas Unity waits for a yielded Coroutine to finish.
			coroutine.wakeTime = MonoBehaviour.time + ((wait == null) ? 0f : wait.seconds);
		}

		internal static void Call(Component component, string method)
		{
			MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				if (info != null)
				{
					info.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
			}
			catch (Exception exception)
			{
				// As in Unity, an exception thrown by a behaviour is logged and the frame goes on.
				Debug.Log(exception);
			}
		}
	}

	public struct Vector3
	{
		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
		public static readonly Vector3 one = new Vector3(1f, 1f, 1f);
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				return Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")).FullName;
			}
		}
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;

		private static Dictionary<string, string> Values
		{
			get
			{
				if (PlayerPrefs.values == null)
				{
					PlayerPrefs.values = new Dictionary<string, string>();
					string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
					foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
					{
						int split = line.IndexOf('=');
						if (split >= 0)
						{
							PlayerPrefs.values[line.Substring(0, split)] = line.Substring(split + 1);
						}
					}
				}
				return PlayerPrefs.values;
			}
		}

		private static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in PlayerPrefs.Values)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), lines);
		}

		public static string GetString(string key)
		{
			return PlayerPrefs.GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return PlayerPrefs.Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			return PlayerPrefs.Values.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return PlayerPrefs.Values.ContainsKey(key);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.Values[key] = value;
			// Writes the file on every set, while Unity keeps changes in memory until
			// PlayerPrefs.Save or quit.
			PlayerPrefs.Save();
		}

		public static void DeleteKey(string key)
		{
			PlayerPrefs.Values.Remove(key);
			PlayerPrefs.Save();
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	/// <summary>
	/// Reads Resources/&lt;path&gt;.txt as a TextAsset, and Resources/&lt;path&gt;.prefab as a GameObject
	/// outside the scene: one line a child, its path from the root, then its component types.
	/// </summary>
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			// A missing .txt or .prefab file throws FileNotFoundException here, where Unity's
			// Resources.Load returns null. Each GameObject load also builds a new tree rather than
			// handing back one shared asset.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(T) == typeof(TextAsset))
			{
				TextAsset asset = new TextAsset();
				asset.text = File.ReadAllText(file + ".txt");
				return asset as T;
			}
			GameObject root = new GameObject(Path.GetFileName(path));
			root.transform.Detach();
			foreach (string line in File.ReadAllLines(file + ".prefab"))
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Transform node = root.transform;
				foreach (string part in words[0].Split('/'))
				{
					Transform child = node.Find(part);
					if (child == null)
					{
						child = new GameObject(part).transform;
						child.parent = node;
					}
					node = child;
				}
				for (int i = 1; i < words.Length; i++)
				{
					node.gameObject.AddComponent(Resources.FindType(words[i]));
				}
			}
			return root as T;
		}

		private static Type FindType(string typeName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}

	public static class Social
	{
		public static ISocialPlatform Active;

		public static ILocalUser localUser
		{
			get
			{
				return Social.Active.localUser;
			}
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Social.Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowAchievementsUI()
		{
			Social.Active.ShowAchievementsUI();
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void ShowAchievementsUI();
	}

	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}
