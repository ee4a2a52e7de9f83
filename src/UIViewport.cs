using UnityEngine;

/// <summary>
/// Sample script showing how easy it is to implement a screen-space UI that's always positioned relative to some point in the world.
/// </summary>
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	void Start()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			if(topLeft.gameObject.activeInHierarchy)
			{
				Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

                // Viewport rect is normalized 0..1 with y growing upward, so x comes from the
                // top-left anchor and y from the bottom-right. E.g. tl=(100,500), br=(300,200) on
                // 1000x1000 gives (0.1, 0.2, 0.2, 0.3).
                var npos = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
                // Orthographic size follows the viewport height so world scale stays constant,
                // e.g. fullSize 1 and height 0.3 give 0.3.
                float newSize = fullSize * npos.height;
                
				if (npos != mCam.rect) mCam.rect = npos;
				if (mCam.orthographicSize != newSize) mCam.orthographicSize = newSize;
				mCam.enabled = true;
			}
			else
			{
				// While the anchor is inactive the camera stays off.
				mCam.enabled = false;
			}
		}
	}
	
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
	Camera mCam;
}
