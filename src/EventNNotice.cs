/*
 * A tabbed panel that holds the event, notice and patch lists. When the show animation finishes,
 * OnStart sets up the three lists one after another and then selects a tab. A pending MoveTab wins
 * and is reset to NONE; otherwise the remembered CurrentTab is restored. OnToggle recolours the
 * tab label, records the tab, logs an analytics event, and fades the chosen panel in while fading
 * the other two out.
 */
using UnityEngine;
using System.Collections;

public class EventNNotice : MonoBehaviour {

	/// <summary>
	/// A one-shot tab request, cleared after OnStart applies it. Only EVENT and PATCH are acted on;
	/// NONE or NOTICE falls through to CurrentTab.
	/// </summary>
	public static TAB MoveTab = TAB.NONE;
	/// <summary>
	/// Static, so the last chosen tab survives between openings of the panel.
	/// </summary>
	public static TAB CurrentTab = TAB.NOTICE;

	[SerializeField] EventList _eventList;

	[SerializeField] NoticeList _noticeList;

	[SerializeField] PatchList _patchList;


	[SerializeField] GameObject _NoticeGroup;
	
	[SerializeField] UIToggle _tgNotice;
	
	[SerializeField] UIToggle _tgEvent;
	
	[SerializeField] UIToggle _tgPatch;
	
	public void OnShowNotify(bool finisedanim)
	{
		if(finisedanim)
		{
			StartCoroutine(OnStart());
		}
	}

	public IEnumerator OnStart()
	{
			// Each AsyncInit finishes before the next starts, and a tab is selected only after all
			// three.
			yield return StartCoroutine(_eventList.AsyncInit ());
			yield return StartCoroutine(_noticeList.AsyncInit ());
			yield return StartCoroutine(_patchList.AsyncInit());

		if(MoveTab == TAB.EVENT)
		{
			_tgEvent.Set(true);
			MoveTab = TAB.NONE;
			yield break;
		}
		else if(MoveTab == TAB.PATCH)
		{
			_tgPatch.Set(true);
			MoveTab = TAB.NONE;
			yield break;
		}
		else
		{
			// A CurrentTab of NONE selects no tab at all.
			if(CurrentTab == TAB.NOTICE)
			{
				_tgNotice.Set(true);	
			}
			else if(CurrentTab == TAB.EVENT)
			{
				_tgEvent.Set(true);
			}
			else if(CurrentTab == TAB.PATCH)
			{
				_tgPatch.Set(true);
			}
		}

	}

	public void OnHideNotify(bool finisedanim)
	{
		
	}
	
	public void OnToggle(UIToggle current)
	{	
		if(current.value)
		{
			// Selected labels turn red-orange (255, 30, 0); deselected labels turn grey (153, 153,
			// 153) in the else branch.
			current.GetComponentInChildren<UILabel>().color = Utils.GetVecterToColor(255, 30, 0);

			// Tabs are matched by substring of their GameObject name, checked in order. A name
			// containing both "Event" and "Notice" is treated as Event.
			if(current.name.Contains("Event"))
			{
				CurrentTab = TAB.EVENT;

				AnalyticsBox.ClickAnalytics("ON_NOTICE_TAB_TO_EVENT");

				TweenAlpha.Begin(_eventList.gameObject, 0.2f, 1);
				TweenAlpha.Begin(_NoticeGroup, 0.2f, 0);
				TweenAlpha.Begin(_patchList.gameObject, 0.2f, 0);

				//Save Last Event Index
				if(EventList._CurrentLastIndex > 0) 
					PrefsApplicationData.SetLastEventIndex(EventList._CurrentLastIndex);
			}
			else if(current.name.Contains("Notice"))
			{
				AnalyticsBox.ClickAnalytics("ON_NOTICE_TAB_TO_NOTICE");

				CurrentTab = TAB.NOTICE;
				TweenAlpha.Begin(_eventList.gameObject, 0.2f, 0);
				// The notice tab fades _NoticeGroup, not _noticeList itself.
				TweenAlpha.Begin(_NoticeGroup.gameObject, 0.2f, 1);
				TweenAlpha.Begin(_patchList.gameObject, 0.2f, 0);

			}
			else if(current.name.Contains("Patch"))
			{
				CurrentTab = TAB.PATCH;

				AnalyticsBox.ClickAnalytics("ON_NOTICE_TAB_TO_PATCH");

				TweenAlpha.Begin(_patchList.gameObject, 0.2f, 1);
				TweenAlpha.Begin(_eventList.gameObject, 0.2f, 0);
				TweenAlpha.Begin(_NoticeGroup.gameObject, 0.2f, 0);

			}

		}
		else
		{
			current.GetComponentInChildren<UILabel>().color = Utils.GetVecterToColor(153, 153, 153);
		}
	}

	public enum TAB
	{
		NONE,
		NOTICE,
		EVENT,
		PATCH
	}
}
