// Small working replacement for the EasyTouch asset (HedgehogTeam): a component that reads Input
// each frame and raises swipes, their end, and double taps.
using System;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	/// <summary>
	/// Gesture carries only the swipe direction; the asset's Gesture also holds touch positions,
	/// timing and more.
	/// </summary>
	public class Gesture
	{
		public EasyTouch.SwipeDirection swipe;
	}

	public class EasyTouch : MonoBehaviour
	{
		public enum SwipeDirection { None, Left, Right, Up, Down }

		public static event Action<Gesture> On_Swipe, On_SwipeEnd, On_DoubleTap;

		public float _SwipeDistance = 20;
		public float _DoubleTapTime = 0.3f;

		Vector3 _TouchStart;
		bool _Swiping;
		float _LastTap = -1;

		void Update()
		{
			Vector3 drag = Input.mousePosition - _TouchStart;
			if (Input.GetMouseButtonDown(0)) {
				_TouchStart = Input.mousePosition;
				_Swiping = false;
			} else if (Input.GetMouseButton(0)) {
				if (_Swiping || drag.magnitude > _SwipeDistance) {
					_Swiping = true;
					On_Swipe?.Invoke(Swipe(drag));
				}
			} else if (Input.GetMouseButtonUp(0)) {
				if (_Swiping) {
					On_SwipeEnd?.Invoke(Swipe(drag));
				} else if (Time.time - _LastTap <= _DoubleTapTime) {
					_LastTap = -1;
					On_DoubleTap?.Invoke(new Gesture());
				} else {
					_LastTap = Time.time;
				}
			}
		}

		static Gesture Swipe(Vector3 drag)
		{
			SwipeDirection direction = Math.Abs(drag.x) >= Math.Abs(drag.y)
				? (drag.x < 0 ? SwipeDirection.Left : SwipeDirection.Right)
				: (drag.y < 0 ? SwipeDirection.Down : SwipeDirection.Up);
			return new Gesture { swipe = direction };
		}
	}
}
