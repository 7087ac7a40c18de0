// Stand-in for Unity's Transform and RectTransform: a plain stand-in holding the hierarchy and the local
// position, rotation and scale, with world values composed through the parents as Unity does.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale {
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Vector3 TransformPoint(Vector3 _point)
		{
			return position + rotation * Vector3.Scale(lossyScale, _point);
		}

		public Vector3 InverseTransformPoint(Vector3 _point)
		{
			return Divide(Quaternion.Inverse(rotation) * (_point - position), lossyScale);
		}

		/// <summary>
		/// Divides component by component; a zero scale (a Vector2 assigned to localScale) divides by 1.
		/// </summary>
		private static Vector3 Divide(Vector3 _value, Vector3 _scale)
		{
			return new Vector3(_scale.x == 0 ? _value.x : _value.x / _scale.x, _scale.y == 0 ? _value.y : _value.y / _scale.y, _scale.z == 0 ? _value.z : _value.z / _scale.z);
		}

		public void Translate(Vector3 _translation)
		{
			position = position + rotation * _translation;
		}

		public void SetParent(Transform _parent)
		{
			SetParent(_parent, true);
		}

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if(parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = _parent;
			if(_parent != null) {
				_parent.children.Add(this);
			}
			if(_worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				localScale = Divide(worldScale, _parent == null ? Vector3.one : _parent.lossyScale);
			}
			if(wasActive != gameObject.activeInHierarchy) {
				EngineLoop.ActivationChanged(gameObject, !wasActive);
			}
		}

		public Transform GetChild(int _index)
		{
			return children[_index];
		}

		/// <summary>
		/// Finds a descendant by a path of child names ("A/B"), inactive ones included.
		/// </summary>
		public Transform Find(string _path)
		{
			Transform result = this;
			foreach(string part in _path.Split('/')) {
				result = result.children.Find(child => child.name == part);
				if(result == null) {
					return null;
				}
			}
			return result;
		}

		public IEnumerator GetEnumerator()
		{
			return children.GetEnumerator();
		}
	}

	public class RectTransform : Transform
	{
	}
}
