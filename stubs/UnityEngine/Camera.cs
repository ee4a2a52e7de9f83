// Stand-in for the Unity engine: Camera (renders nothing; screen points are plain scaled world points).
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = Screen.height * rect.height / (2f * orthographicSize);
			Vector3 v = p - transform.position;
			return new Vector3(Screen.width * (rect.x + rect.width / 2f) + v.x * unit, Screen.height * (rect.y + rect.height / 2f) + v.y * unit, v.z);
		}
	}
}
