using UnityEngine;
using BestHTTP;
using SimpleJSON;

/// <summary>
/// Start and Update are empty, so this component does nothing.
/// </summary>
public class CheckServer : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
