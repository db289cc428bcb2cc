/*
 * Detects a horizontal swipe that starts near the left edge and raises OpenFormCallback; Update
 * does nothing until Init is called.
 */
using UnityEngine;

public class DebugInfoInitializer : MonoBehaviour 
{
    public Callback OpenFormCallback;

    private bool _inited = false;

    private Vector3 _clickPosition = Vector3.zero;

    private float _xLimitForDebugPanel = 50;

    private float _previousPosition = float.Epsilon;
    private float _movedPosition = float.Epsilon;
    private float _deltaToOpenForm = 50;

    void Update()
    {
        if (!_inited)
            return;

        if (MonoSingleton<TouchControl>.get.touchCount > 0)
        {
            TouchControl.Info touch = MonoSingleton<TouchControl>.get.firstTouch.Value;

            if (touch.phase == TouchControl.Phase.Began)
            {
                _clickPosition = touch.position;
                _previousPosition = _clickPosition.x;
                _movedPosition = _previousPosition;
            }

            // Only touches that began at x ≤ 50 count, and the distance is taken from the
            // touch-down x since _previousPosition is not updated while moving: from x 10 to x 90
            // gives 80, which fires.
            if (_clickPosition.x <= _xLimitForDebugPanel && touch.phase == TouchControl.Phase.Moved)
            {
                _movedPosition = touch.position.x;
                float delta = Mathf.Abs(_previousPosition - _movedPosition);

                // Fires on every Moved update while the distance stays at 50 or more, not once per
                // gesture.
                if (delta >= _deltaToOpenForm && OpenFormCallback != null)
                {
                    OpenFormCallback();
                }
            }

            if (touch.phase == TouchControl.Phase.Ended)
            {
                // Resets the reference point to where the touch ended.
                _clickPosition = touch.position;
                _previousPosition = _clickPosition.x;
                _movedPosition = _previousPosition;
            }
        }
    }

    internal void Init()
    {
        _inited = true;
    }
}
