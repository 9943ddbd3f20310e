// Stand-in for the Unity engine: colliders, Rigidbody, Physics (Raycast, trigger detection) and RaycastHit.
// Nothing is simulated: boxes are axis-aligned world boxes, and each frame pairs that start to overlap get OnTriggerEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		/// <summary>The world-space axis-aligned box.</summary>
		public Bounds bounds { get { return WorldBounds(); } }
		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// center and size are local: scaled by the lossy scale; a rotated box gives the box around it.
		internal override Bounds WorldBounds()
		{
			var t = transform;
			Quaternion r = t.rotation;
			Vector3 e = Vector3.Scale(size, t.lossyScale) * 0.5f;
			Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
			var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.Point(center), ext * 2f);
		}
	}

	public class Rigidbody : Component { }

	public struct RaycastHit
	{
		/// <summary>null when nothing was hit.</summary>
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		internal const int DefaultRaycastLayers = ~(1 << 2);   // all but "Ignore Raycast"
		internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		/// <summary>The nearest hit; triggers count; colliders the ray starts inside are not hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			float best = maxDistance;
			foreach (var c in Live())
			{
				if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
				Bounds b = c.WorldBounds();
				float d;
				if (b.Contains(ray.origin) || !b.IntersectRay(ray, out d) || d > best) continue;
				best = d;
				hitInfo = new RaycastHit { collider = c };
			}
			return hitInfo.collider != null;
		}

		// Enabled colliders on active scene objects.
		static List<Collider> Live()
		{
			var list = new List<Collider>();
			foreach (var g in Engine.objects)
				if (g.activeInHierarchy)
					foreach (var c in g.components)
						if (c is Collider col && col.enabled) list.Add(col);
			return list;
		}

		static bool HasBody(Collider c)
		{
			for (var t = c.transform; t != null; t = t.parentT)
				if (t.go.GetComponent<Rigidbody>() != null) return true;
			return false;
		}

		// Called by Host.Step: pairs that start to overlap, where one side has a Rigidbody on itself or a parent, get
		// OnTriggerEnter(other) on every MonoBehaviour of each side's GameObject.
		internal static void CheckTriggers()
		{
			var cols = Live();
			var boxes = cols.ConvertAll(c => c.WorldBounds());
			var now = new HashSet<(Collider, Collider)>();
			var enters = new List<(Collider, Collider)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					if (!boxes[i].Intersects(boxes[j])) continue;
					var pair = (cols[i], cols[j]);
					now.Add(pair);
					if (!touching.Contains(pair) && !touching.Contains((cols[j], cols[i])) && (HasBody(cols[i]) || HasBody(cols[j])))
						enters.Add(pair);
				}
			touching = now;
			foreach (var (a, b) in enters)
			{
				Deliver(a, b);
				Deliver(b, a);
			}
		}

		static void Deliver(Collider self, Collider other)
		{
			if (self.destroyed || !self.go.activeInHierarchy) return;
			foreach (var c in self.go.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, "OnTriggerEnter", typeof(Collider), other);
		}
	}
}
