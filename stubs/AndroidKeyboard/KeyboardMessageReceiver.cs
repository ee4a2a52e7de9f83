// Stand-in for the Android keyboard plugin's receiver of the native keyboard height: no device keyboard, so it stays 0.
using UnityEngine;

public class KeyboardMessageReceiver : MonoBehaviour
{
    public static float KeyBoardHeight { get; private set; }
}
