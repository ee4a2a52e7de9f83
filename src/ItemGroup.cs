/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class ItemGroup : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
