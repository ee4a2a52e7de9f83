/*
 * Component whose Start and Update are empty.
 */
using UnityEngine;

public class News : MonoBehaviour {

    void Start () {
	}

    void Update () {
	}
}
