/*
 * On click, sends message with no to target, ignoring missing receivers.
 */
using UnityEngine;

public class ButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string message;
	public int no;

	void OnClick ()
	{
		if (target) target.SendMessage(message, no, SendMessageOptions.DontRequireReceiver);
	}
}
