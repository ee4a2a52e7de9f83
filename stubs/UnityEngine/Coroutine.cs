// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _root;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		object _wait;
		float _until;
		int _frame;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_root = routine;
			_stack.Push(routine);
		}

		// may it go on in this pass of the frame loop (endOfFrame: the pass after LateUpdate)
		internal bool Ready(bool endOfFrame)
		{
			if (_wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (_wait is WaitForSeconds) return Time.frameCount > _frame && Time.time >= _until;
			if (_wait is Coroutine c) return c._done;
			if (_wait is AsyncOperation op) return op.isDone;
			// Any other yielded value, WaitForFixedUpdate and null included, resumes in a later
			// frame's update pass, while Unity resumes WaitForFixedUpdate after the physics step.
			return Time.frameCount > _frame;
		}

		internal void Step()
		{
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					_done = true;
					return;
				}
				if (_done) return;
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0) _done = true;
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator nested)
				{
					_stack.Push(nested);
					continue;
				}
				_wait = cur;
				_frame = Time.frameCount;
				if (cur is WaitForSeconds w) _until = Time.time + w._seconds;
				return;
			}
		}
	}
}
