// Stand-in for the Unity engine: only the members that the game calls, run by PlayerLoop (PlayerLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public enum LogType { Error, Assert, Warning, Log, Exception }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	public class Object
	{
		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null);
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> _components = new List<Component>();

		public GameObject(string name = null)
		{
			this.name = name;
		}

		public string name { get; set; }

		public bool activeSelf { get; private set; } = true;

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			_components.Add(component);

			// as a prefab would, each serialized UI field gets its own object
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (field.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(field.FieldType) && field.GetValue(component) == null)
				{
					field.SetValue(component, new GameObject(field.Name).AddComponent(field.FieldType));
				}
			}

			if (component is MonoBehaviour behaviour)
			{
				PlayerLoop.Add(behaviour);
			}
			return component;
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value)
			{
				return;
			}

			activeSelf = value;
			foreach (Component component in _components.ToArray())
			{
				if (component is MonoBehaviour behaviour)
				{
					PlayerLoop.Send(behaviour, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine)
		{
			PlayerLoop.StartCoroutine(this, routine);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			PlayerLoop.InvokeRepeating(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			PlayerLoop.CancelInvoke(this);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			// the player's log: stdout is left to what a player sees
			Console.Error.WriteLine(type + ": " + condition);
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Application.Log(message?.ToString(), Environment.StackTrace, LogType.Log);
		}

		public static void LogError(object message)
		{
			Application.Log(message?.ToString(), Environment.StackTrace, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	// kept in memory for the process
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public static string GetString(string key, string defaultValue = "")
		{
			return _values.TryGetValue(key, out object value) ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			_values[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return _values.TryGetValue(key, out object value) ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			_values[key] = value;
		}

		public static void DeleteAll()
		{
			_values.Clear();
		}
	}

	// reads a local file at once
	public class WWW
	{
		public WWW(string url)
		{
			try
			{
				bytes = File.ReadAllBytes(url);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public bool isDone
		{
			get { return true; }
		}

		public byte[] bytes { get; }

		public string text
		{
			get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
		}

		public string error { get; }
	}

	public class Texture2D : Object
	{
	}

	public class Sprite : Object
	{
		public Sprite(Texture2D texture)
		{
			this.texture = texture;
		}

		public Texture2D texture { get; }
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text { get; set; }
	}

	public class Image : Component
	{
		public Sprite sprite { get; set; }
	}
}
