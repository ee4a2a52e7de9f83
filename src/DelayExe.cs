using UnityEngine;

/// <summary>
/// Calls a method of a behaviour by name after a delay in seconds.
/// </summary>
public static class DelayExe
{
	public static void Delay(int seconds, MonoBehaviour target, string method)
	{
		target.Invoke(method, seconds);
	}
}
