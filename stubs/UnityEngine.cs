// Stand-in for the Unity engine: plain objects, components and an asset bundle read from a list
// of asset names, with no renderer and no frame loop. AddComponent runs the new component's Awake
// and then its Start, and ScriptableObject.CreateInstance runs Awake at once. Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual String name { get; set; }

		public static implicit operator Boolean(Object exists) => exists is not null;

		// Runs a message method such as Awake or Start, where the object's class has one.
		internal void SendMessage(String methodName)
		{
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		public GameObject(String name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };

			components.Add(component);
			component.SendMessage("Awake");
			component.SendMessage("Start");

			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		// The stand-in has no inactive objects, so includeInactive changes nothing.
		public T[] GetComponentsInChildren<T>(Boolean includeInactive) => transform.SelfAndDescendants().SelectMany(child => child.gameObject.components.OfType<T>()).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override String name { get => gameObject.name; set => gameObject.name = value; }
	}

	public class Transform : Component
	{
		private readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				parentTransform?.children.Add(this);
			}
		}

		// Depth first, in child order.
		internal IEnumerable<Transform> SelfAndDescendants() => children.SelectMany(child => child.SelfAndDescendants()).Prepend(this);
	}

	public class MonoBehaviour : Component
	{
	}

	public class Renderer : Component
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			T instance = new T();

			instance.SendMessage("Awake");

			return instance;
		}
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		public Shader shader;
	}

	public class Sprite : Object
	{
	}

	public class Mesh : Object
	{
	}

	/// <summary>
	/// Reads a text file whose lines name its assets; lines that begin with # are comments. Each
	/// listed asset is blank and made on its first load.
	/// </summary>
	public class AssetBundle : Object
	{
		private readonly Dictionary<String, Object> assets = new Dictionary<String, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}

			AssetBundle assetBundle = new AssetBundle();

			foreach (String line in new StreamReader(stream).ReadToEnd().Split('\n').Select(line => line.TrimEnd('\r')))
			{
				if (line.Length > 0 && !line.StartsWith("#"))
				{
					assetBundle.assets[line] = null;
				}
			}

			return assetBundle;
		}

		public T LoadAsset<T>(String name) where T : Object, new()
		{
			if (!assets.TryGetValue(name, out Object asset))
			{
				return null;
			}

			return (T)(assets[name] = asset ?? new T { name = name });
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}
}
