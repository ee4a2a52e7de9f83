/*
 * Holds an Inspector-assigned title label and a private event delegate.
 */
using UnityEngine;

public class ContextPopupMenuItem : MonoBehaviour
{
	[SerializeField]
	private UILabel _lbTitle;

	private UIEventListener.VoidDelegate _EventListener;
}
