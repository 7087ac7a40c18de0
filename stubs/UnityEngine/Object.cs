// Stand-in for the Unity engine's objects and components (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): a plain stand-in that lets the game's scripts live as they do in Unity, with the
// life cycle (Awake, OnEnable, OnDisable, coroutines) run by EngineLoop. Instantiate clones a hierarchy as
// Unity does: every component is copied field by field (public and [SerializeField] fields), and references
// into the original hierarchy are pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Object, this class overloads neither == nor the conversion to bool. So a
	/// reference to a destroyed GameObject, or to a component on one, still compares unequal to
	/// null; inside the stubs, check destroyed instead.
	/// </summary>
	public class Object
	{
		private string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static GameObject Instantiate(GameObject _original, Transform _parent)
		{
			return Clone(_original, null, null, _parent);
		}

		/// <summary>
		/// The first active component of that type in the scene.
		/// </summary>
		public static Object FindObjectOfType(Type _type)
		{
			foreach(GameObject gameObject in EngineLoop.objects) {
				if(!gameObject.destroyed && gameObject.activeInHierarchy) {
					foreach(Component component in gameObject.components) {
						if(_type.IsInstanceOfType(component)) {
							return component;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only a GameObject is destroyed here; any other Object, such as a component, is left as
		/// it is, whereas Unity removes it. The object is also deactivated, marked destroyed with
		/// its children and unparented at once, while Unity waits until the end of the current
		/// frame.
		/// </summary>
		public static void Destroy(Object _object)
		{
			GameObject gameObject = _object as GameObject;
			if(gameObject == null || gameObject.destroyed) {
				return;
			}
			if(gameObject.activeInHierarchy) {
				EngineLoop.ActivationChanged(gameObject, false);
			}
			gameObject.SetActiveSilently(false);
			gameObject.MarkDestroyed();
			gameObject.transform.SetParent(null, false);
		}

		/// <summary>
		/// The stand-in's own: clones the hierarchy inactive, lets _setup see it (PhotonNetwork gives the
		/// view its owner there), then activates it as the original was, which wakes its components.
		/// </summary>
		internal static GameObject Clone(GameObject _original, Vector3? _position, Quaternion? _rotation, Transform _parent, Action<GameObject> _setup = null)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> copies = new List<Component>();
			GameObject copy = CopyObject(_original, map, copies);
			copy.SetActiveSilently(false);
			copy.transform.SetParent(_parent, false);
			if(_position.HasValue) {
				copy.transform.position = _position.Value;
				copy.transform.rotation = _rotation.Value;
			}
			foreach(Component component in copies) {
				CopyFields(component.original, component, map);
				component.original = null;
			}
			copy.name = _original.name + "(Clone)";
			if(_setup != null) {
				_setup(copy);
			}
			copy.SetActive(_original.activeSelf);
			return copy;
		}

		private static GameObject CopyObject(GameObject _original, Dictionary<Object, Object> _map, List<Component> _copies)
		{
			GameObject copy = new GameObject(_original.name, _original.transform is RectTransform ? new Type[] { typeof(RectTransform) } : new Type[0]);
			copy.SetActiveSilently(_original.activeSelf);
			copy.tag = _original.tag;
			copy.layer = _original.layer;
			_map[_original] = copy;
			_map[_original.transform] = copy.transform;
			copy.transform.localPosition = _original.transform.localPosition;
			copy.transform.localRotation = _original.transform.localRotation;
			copy.transform.localScale = _original.transform.localScale;
			foreach(Component component in _original.components) {
				if(component is Transform) {
					continue;
				}
				Component clone = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
				clone.original = component;
				_map[component] = clone;
				_copies.Add(clone);
			}
			foreach(Transform child in _original.transform) {
				CopyObject(child.gameObject, _map, _copies).transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		private static void CopyFields(Component _from, Component _to, Dictionary<Object, Object> _map)
		{
			if(_from is Behaviour) {
				((Behaviour)_to).enabled = ((Behaviour)_from).enabled;
			}
			for(Type type = _from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType) {
				foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// As in Unity, a field of a plain class is not copied: each copy keeps what its own constructor made.
					Type fieldType = field.FieldType;
					// When Unity instantiates, it also copies serialized List<T> fields and fields
					// whose type is a [Serializable] class. Here those fields are not copied, so
					// the clone keeps what its own constructor and field initializers made.
					bool copied = fieldType.IsValueType || fieldType.IsArray || fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType);
					if(copied && (field.IsPublic || field.IsDefined(typeof(SerializeField), false))) {
						field.SetValue(_to, Remap(field.GetValue(_from), _map));
					}
				}
			}
		}

		private static object Remap(object _value, Dictionary<Object, Object> _map)
		{
			Object reference = _value as Object;
			if(reference != null && _map.ContainsKey(reference)) {
				return _map[reference];
			}
			Array array = _value as Array;
			if(array != null) {
				Array copy = (Array)array.Clone();
				for(int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(copy.GetValue(i), _map), i);
				}
				return copy;
			}
			return _value;
		}
	}

	public class Component : Object
	{
		internal GameObject attachedTo;
		internal bool awoken;
		internal bool started;
		internal Component original;

		public GameObject gameObject { get { return attachedTo; } }
		public Transform transform { get { return attachedTo.transform; } }
		public string tag { get { return attachedTo.tag; } }
		public override string name { get { return attachedTo.name; } set { attachedTo.name = value; } }

		public T GetComponent<T>()
		{
			return attachedTo.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return attachedTo.GetComponents<T>();
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if(isEnabled != value) {
					isEnabled = value;
					if(this is MonoBehaviour && awoken && gameObject.activeInHierarchy) {
						EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
					}
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Returns nothing, whereas Unity's returns a Coroutine. A coroutine started here from an
		/// IEnumerator gets no name, so a StopCoroutine call given a method name never stops it.
		/// </summary>
		public void StartCoroutine(IEnumerator _routine)
		{
			EngineLoop.StartCoroutine(this, _routine, null);
		}

		public void StartCoroutine(string _methodName, object _value = null)
		{
			EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.Send(this, _methodName, _value == null ? new object[0] : new[] { _value }), _methodName);
		}

		public void StopCoroutine(string _methodName)
		{
			EngineLoop.StopCoroutines(this, _methodName);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;
		private bool isActive = true;

		public string tag = "Untagged";
		public int layer;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return isActive; } }
		public bool activeInHierarchy { get { return isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject(string _name, params Type[] _components)
		{
			name = _name;
			transform = (Transform)Attach(Array.IndexOf(_components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
			EngineLoop.objects.Add(this);
			foreach(Type type in _components) {
				if(type != typeof(RectTransform)) {
					AddComponent(type);
				}
			}
		}

		public static GameObject Find(string _path)
		{
			foreach(GameObject gameObject in EngineLoop.objects) {
				if(!gameObject.destroyed && gameObject.activeInHierarchy && gameObject.HasPath(_path)) {
					return gameObject;
				}
			}
			return null;
		}

		private bool HasPath(string _path)
		{
			int slash = _path.LastIndexOf('/');
			if(slash < 0) {
				return name == _path;
			}
			return name == _path.Substring(slash + 1) && transform.parent != null && transform.parent.gameObject.HasPath(_path.Substring(0, slash));
		}

		public void SetActive(bool _value)
		{
			if(isActive != _value) {
				bool wasActive = activeInHierarchy;
				isActive = _value;
				if(wasActive != activeInHierarchy) {
					EngineLoop.ActivationChanged(this, !wasActive);
				}
			}
		}

		internal void SetActiveSilently(bool _value)
		{
			isActive = _value;
		}

		public T GetComponent<T>()
		{
			foreach(Component component in components) {
				if(component is T) {
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach(Component component in components) {
				if(component is T) {
					result.Add((T)(object)component);
				}
			}
			return result.ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type _type)
		{
			Component component = Attach((Component)Activator.CreateInstance(_type, true));
			if(activeInHierarchy) {
				EngineLoop.Wake(component);
			}
			return component;
		}

		internal Component Attach(Component _component)
		{
			_component.attachedTo = this;
			components.Add(_component);
			return _component;
		}

		internal void MarkDestroyed()
		{
			destroyed = true;
			foreach(Transform child in transform) {
				child.gameObject.MarkDestroyed();
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string _header)
		{
			header = _header;
		}
	}
}
