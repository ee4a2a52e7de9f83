// Stand-in for the Unity engine: AudioSource (no sound device: nothing plays).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public bool isPlaying { get { return false; } }
		public void Play() { }
	}
}
