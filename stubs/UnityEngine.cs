/*
 * Stand-in for Unity's engine: only the members that the plug-in, the example and the tests call.
 * There is no renderer and no frame loop. Objects form trees of components; Instantiate copies a
 * tree and wakes its behaviours as the engine does. AssetBundle reads a plain text file: one
 * object a line, two spaces of indent a level, and "+Type args" adds a component to the object
 * above it. A renderer's args are "Shader; _Prop _Prop=1.5 ..." (one material holding those
 * properties); a Humanoid's args name its default items within the same file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		/// <summary>
		/// Copies the whole tree, names the copy "name(Clone)", then calls each behaviour's Awake
		/// and then each one's Start.
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			GameObject copy = original.Copy();
			copy.name = original.name + "(Clone)";
			MonoBehaviour[] behaviours = copy.GetComponentsInChildren<MonoBehaviour>(true);
			foreach (MonoBehaviour behaviour in behaviours)
			{
				behaviour.Send("Awake");
			}

			foreach (MonoBehaviour behaviour in behaviours)
			{
				behaviour.Send("Start");
			}

			return copy;
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is Component component)
			{
				component.gameObject.components.Remove(component);
			}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
		}

		public Transform transform { get; }

		public bool activeSelf { get; private set; } = true;

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !gameObject.activeSelf)
			{
				return;
			}

			found.AddRange(gameObject.components.OfType<T>());
			foreach (Transform child in gameObject.transform.children)
			{
				Collect(child.gameObject, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform current = transform; current != null; current = current.parent)
			{
				T component = current.gameObject.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
			}

			return default;
		}

		/// <summary>
		/// Adds the component and, for a behaviour, calls its Awake and then its Start.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			if (component is MonoBehaviour behaviour)
			{
				behaviour.Send("Awake");
				behaviour.Send("Start");
			}

			return component;
		}

		internal GameObject Copy()
		{
			var copy = new GameObject(name) { activeSelf = activeSelf };
			copy.transform.position = transform.position;
			foreach (Component component in components)
			{
				var clone = (Component)component.Clone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}

			foreach (Transform child in transform.children)
			{
				child.gameObject.Copy().transform.SetParent(copy.transform);
			}

			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

		internal object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }

		public Transform root => parent == null ? this : parent.root;

		public Vector3 position { get; set; }

		public void SetParent(Transform newParent)
		{
			parent = newParent;
			newParent.children.Add(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Calls the engine message (Awake, Start) that this type or a base type declares, as the
		/// engine finds non-public methods by name.
		/// </summary>
		internal void Send(string message)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
			                           BindingFlags.DeclaredOnly;
			for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
				if (method != null)
				{
					method.Invoke(this, null);
					return;
				}
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials { get; set; } = new Material[0];

		public Material sharedMaterial
		{
			get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
			set => sharedMaterials = new[] { value };
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class MeshRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear
	}

	public class ParticleSystem : Component
	{
		/// <summary>
		/// Nothing is simulated here, so there is nothing to stop or clear.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
		}
	}

	public class Light : Behaviour
	{
	}

	public class Cloth : Component
	{
	}

	public class Texture : Object
	{
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

		public bool isSupported => true;

		/// <summary>
		/// Finds a shader that a loaded asset uses, or null.
		/// </summary>
		public static Shader Find(string name)
		{
			return Loaded.TryGetValue(name, out Shader shader) ? shader : null;
		}

		internal static Shader Load(string name)
		{
			if (!Loaded.TryGetValue(name, out Shader shader))
			{
				shader = new Shader { name = name };
				Loaded[name] = shader;
			}

			return shader;
		}
	}

	/// <summary>
	/// Holds its own property set and values; setting a property it does not hold stores a value
	/// that HasProperty still does not report.
	/// </summary>
	public class Material : Object
	{
		internal readonly HashSet<string> properties = new HashSet<string>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			properties.UnionWith(source.properties);
			values = new Dictionary<string, object>(source.values);
		}

		public Shader shader { get; set; }

		public bool HasProperty(string property) => properties.Contains(property);

		public Texture GetTexture(string property) => Get<Texture>(property, null);

		public void SetTexture(string property, Texture value) => values[property] = value;

		public Vector2 GetTextureScale(string property) => Get(property + ".scale", Vector2.one);

		public void SetTextureScale(string property, Vector2 value) => values[property + ".scale"] = value;

		public Vector2 GetTextureOffset(string property) => Get(property + ".offset", new Vector2(0f, 0f));

		public void SetTextureOffset(string property, Vector2 value) => values[property + ".offset"] = value;

		public Color GetColor(string property) => Get(property, Color.black);

		public void SetColor(string property, Color value) => values[property] = value;

		public void SetFloat(string property, float value) => values[property] = value;

		private T Get<T>(string key, T fallback) => values.TryGetValue(key, out object value) ? (T)value : fallback;
	}

	public class AssetBundle : Object
	{
		private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		/// <summary>
		/// Reads a bundle file; null when there is no such file.
		/// </summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}

			var bundle = new AssetBundle { name = Path.GetFileName(path) };
			var ancestors = new List<GameObject>();
			var defaultItems = new List<(Humanoid, string[])>();
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				if (text.Length == 0 || text[0] == '#')
				{
					continue;
				}

				int depth = (line.Length - line.TrimStart(' ').Length) / 2;
				if (text[0] != '+')
				{
					var gameObject = new GameObject(text);
					ancestors.RemoveRange(depth, ancestors.Count - depth);
					if (depth == 0)
					{
						bundle.prefabs[text] = gameObject;
					}
					else
					{
						gameObject.transform.SetParent(ancestors[depth - 1].transform);
					}

					ancestors.Add(gameObject);
					continue;
				}

				GameObject owner = ancestors[depth - 1];
				string[] words = text.Substring(1).Split(new[] { ' ' }, 2);
				Assembly assembly = typeof(AssetBundle).Assembly;
				Type type = assembly.GetType("UnityEngine." + words[0]) ?? assembly.GetType(words[0], true);
				var component = (Component)Activator.CreateInstance(type);
				component.gameObject = owner;
				owner.components.Add(component);
				string args = words.Length > 1 ? words[1] : string.Empty;
				if (component is Renderer renderer && args.Length > 0)
				{
					renderer.sharedMaterial = ReadMaterial(owner.name, args);
				}
				else if (component is Humanoid humanoid)
				{
					defaultItems.Add((humanoid, args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
				}
			}

			foreach ((Humanoid humanoid, string[] items) in defaultItems)
			{
				humanoid.m_defaultItems = items.Select(bundle.LoadAsset<GameObject>).ToArray();
			}

			return bundle;
		}

		/// <summary>
		/// A color property starts white, "_Prop=1.5" a float, any other a texture named after the
		/// object and the property.
		/// </summary>
		private static Material ReadMaterial(string objectName, string args)
		{
			string[] parts = args.Split(';');
			var material = new Material(Shader.Load(parts[0].Trim())) { name = objectName + "_mat" };
			string[] properties = parts.Length > 1
				? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				: new string[0];
			foreach (string property in properties)
			{
				string[] pair = property.Split('=');
				material.properties.Add(pair[0]);
				if (pair.Length > 1)
				{
					material.SetFloat(pair[0], float.Parse(pair[1], CultureInfo.InvariantCulture));
				}
				else if (pair[0].Contains("Color"))
				{
					material.SetColor(pair[0], new Color(1f, 1f, 1f, 1f));
				}
				else
				{
					material.SetTexture(pair[0], new Texture { name = objectName + pair[0] });
				}
			}

			return material;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return prefabs.TryGetValue(name, out GameObject prefab) ? prefab as T : null;
		}

		public T[] LoadAllAssets<T>() where T : Object
		{
			return prefabs.Values.OfType<T>().ToArray();
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 one => new Vector2(1f, 1f);
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString() => $"({x}, {y}, {z})";
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color black => new Color(0f, 0f, 0f, 1f);
	}

	public static class Mathf
	{
		public static float Max(float a, float b) => a > b ? a : b;
	}
}
