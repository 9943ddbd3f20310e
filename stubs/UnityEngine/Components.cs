// Stand-in for the Unity engine: renderer, camera, animator, particle, texture and download parts as plain data
// holders (nothing is drawn, played or downloaded), and the attributes the scripts use.
using System;
using System.IO;

namespace UnityEngine
{
	public class Renderer : Component { }
	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class Animator : Behaviour
	{
		/// <summary>Host side (not Unity API): the trigger set last, null if none.</summary>
		public string lastTrigger { get; private set; }
		public void SetTrigger(string name) { lastTrigger = name; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		internal float fieldOfView { get; } = 60f;

		/// <summary>A ray from the camera through a pixel of the screen (Screen.width x Screen.height).</summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			var t = transform;
			float w = Screen.width, h = Screen.height, aspect = w / h;
			float nx = pos.x / w * 2f - 1f, ny = pos.y / h * 2f - 1f;
			if (orthographic)
				return new Ray(t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize), t.forward);
			float k = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Ray(t.position, t.forward + t.right * (nx * k * aspect) + t.up * (ny * k));
		}
	}

	public class ParticleSystem : Component
	{
		bool _playing;

		public bool loop { get; set; } = true;
		public bool isPlaying { get { return _playing; } }

		// The no-argument forms include the child systems, as in Unity.
		public void Play() { foreach (var p in Tree()) p._playing = true; }
		public void Stop() { foreach (var p in Tree()) p._playing = false; }
		public void Clear() { }

		ParticleSystem[] Tree() { return GetComponentsInChildren<ParticleSystem>(true); }
	}

	public class Material : Object { }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { name = texture != null ? texture.name : "" };
		}
	}

	/// <summary>No network: a download is done at once, without a texture; a local file (a path or file:// URL) is read,
	/// and a PNG gives a texture of its size.</summary>
	public sealed class WWW
	{
		public WWW(string url)
		{
			string path = url != null && url.StartsWith("file://") ? url.Substring(7) : url;
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
			byte[] b = File.ReadAllBytes(path);
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				texture = new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]) { name = Path.GetFileNameWithoutExtension(path) };
		}

		internal bool isDone { get { return true; } }
		public Texture2D texture { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	// Unity names it without the Attribute suffix; it only adds components in the editor.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
