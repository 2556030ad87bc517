/*
 * Detects sideways swipes of mouse button 0 by remembering where the press began and checking the
 * travel on release.
 */
using System;
using UnityEngine;

namespace Cysavan.Flowerpop.GUI.HelpMenu
{
    /// <summary>
    /// Raises Swipe when the pointer is pressed, dragged sideways at least MinDistance pixels and
    /// released.
    /// </summary>
    public class SwipeDetector : SweetMonoBehaviour
    {
        public float MinDistance = 50f;
        public event Action<SwipeEventArgs> Swipe;
        private Vector3 start;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                start = Input.mousePosition;
            }
            // With no subscribers the release is ignored, so Swipe is never invoked as null.
            if (!Input.GetMouseButtonUp(0) || Swipe == null)
            {
                return;
            }
            Vector3 delta = Input.mousePosition - start;
            // A drag of (-80, 30) is a left swipe; (40, 10) is too short with the default 50.
            if (Mathf.Abs(delta.x) >= MinDistance && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                Swipe(new SwipeEventArgs { Direction = delta.x < 0 ? SwipeDirection.Left : SwipeDirection.Right });
            }
        }
    }
}
