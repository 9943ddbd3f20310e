// Stand-in for the Unity engine: Transform and RectTransform, a real hierarchy with local and world pose.
// World pose = parent pose * local pose (scale is combined per axis, as lossyScale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentT == null ? lp : parentT.Point(lp); }
			set { lp = parentT == null ? value : parentT.InversePoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		internal Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		// The setter keeps the world pose, like SetParent.
		public Transform parent { get { return parentT; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }

		// worldPositionStays: the world pose is kept and the local values recomputed. null moves to the root.
		public void SetParent(Transform p)
		{
			for (var t = p; t != null; t = t.parentT)
				if (ReferenceEquals(t, this)) return;   // no cycles
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			Link(p);
			position = wp;
			rotation = wr;
			ls = p == null ? ws : Div(ws, p.lossyScale);
			Engine.ActiveChanged(go, was);
		}

		// Space.Self: along the object's own axes, scale ignored.
		public void Translate(Vector3 translation) { position = position + rotation * translation; }

		public Transform GetChild(int index) { return children[index]; }   // throws when out of range

		public Transform FindChild(string name)
		{
			foreach (var c in children)
				if (c.name == name) return c;
			return null;
		}

		public void SetAsLastSibling()
		{
			if (parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Add(this);
		}

		// Direct children only.
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		internal void Link(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}

		internal Vector3 Point(Vector3 local) { return position + rotation * Vector3.Scale(lossyScale, local); }
		internal Vector3 InversePoint(Vector3 world) { return Div(Quaternion.Inverse(rotation) * (world - position), lossyScale); }

		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		// AddComponent of a UI type (or of RectTransform) turns the plain Transform into a RectTransform.
		internal RectTransform ToRect()
		{
			if (this is RectTransform r) return r;
			var rt = new RectTransform { go = go, lp = lp, lr = lr, ls = ls };
			if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = rt;
			rt.parentT = parentT;
			foreach (var c in children) { c.parentT = rt; rt.children.Add(c); }
			go.components[0] = rt;
			destroyed = true;
			return rt;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}
}
