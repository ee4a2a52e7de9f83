/*
 * Holds one shared stack of open windows, found in the scene or, failing that, created and kept
 * across scene loads. Windows are pushed as they open and peeked or popped when going back; the
 * stack is made on the first push, so peeks and pops before that return null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneDepthStack : MonoBehaviour {
	private static SceneDepthStack _instance;
	
	private Stack<CWindows> _Stack;

	public static SceneDepthStack Instance
	{
		get
		{
			if(!_instance) {
				_instance = FindObjectOfType(typeof(SceneDepthStack)) as SceneDepthStack;
				if(!_instance){ 
					GameObject obj = new GameObject();
					obj.name = "SceneDepthStack"; 
					_instance = obj.AddComponent(typeof(SceneDepthStack)) as SceneDepthStack;
					DontDestroyOnLoad(_instance);
				}
			}
			return _instance;
		}
	}

	public void PushDepth(CWindows window) {
		if( _Stack == null)
			_Stack = new Stack<CWindows>();
		_Stack.Push( window );
	}

	public CWindows PeekDepth() {
		if( _Stack != null && _Stack.Count > 0 )
			return _Stack.Peek();
		return null;
	}

	public void Clear () {
		if( _Stack != null ) {
			while( _Stack.Count > 0 ) {
				CWindows cw = _Stack.Pop();
				// Clear destroys the parent object of every popped window except the main one.
				if( cw.UID != UIDS.Main ) {
					if( cw.Window != null ) {
						NGUITools.DestroyImmediate(cw.Window.transform.parent.gameObject);
					}
				}
			}
			_Stack.Clear();
		}
	}

	public bool IsFirstStack () {
		if( _Stack != null && _Stack.Count == 1)
			return true;
		return false;
	}

	public CWindows PopDepth () {
		if( _Stack != null && _Stack.Count > 0 ) 
			return _Stack.Pop();
		return null;
	}

	
}
