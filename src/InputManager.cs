/*
 * Binds up to three drag callbacks to the static DragProcessor events and turns dragging on; Clear
 * turns it off and removes only the callbacks this instance added.
 */
using System;
using UnityEngine;

public class InputManager : DragProcessor
{
    private Action<Vector3> m_actionInputStart = null;
    private Action<Vector3> m_actionInputEnd = null;
    private Action<Vector3> m_actionInputIng = null;

    public void SetEvent(Action<Vector3> inputStart, Action<Vector3> inputIng, Action<Vector3> inputEnd)
    {
        // Clearing first removes the previous set, so repeated SetEvent calls never stack
        // handlers; null callbacks are skipped.
        Clear();

		DragProcessor.IsActivated = true;
        m_actionInputStart = inputStart;
        m_actionInputEnd = inputEnd;
        m_actionInputIng = inputIng;

        if (m_actionInputStart != null)
        {
            DragProcessor.OnDragStart += m_actionInputStart;
        }

        if (m_actionInputIng != null)
        {
            DragProcessor.OnDragging += m_actionInputIng;
        }

        if (m_actionInputEnd != null)
        {
            DragProcessor.OnDragEnd += m_actionInputEnd;
        }
    }

    public void Clear()
    {
		// IsActivated is static, so clearing here turns dragging off for every DragProcessor user.
		DragProcessor.IsActivated = false;
        if (m_actionInputStart != null)
        {
            DragProcessor.OnDragStart -= m_actionInputStart;
            m_actionInputStart = null;
        }

        if (m_actionInputIng != null)
        {
            DragProcessor.OnDragging -= m_actionInputIng;
            m_actionInputIng = null;
        }

        if (m_actionInputEnd != null)
        {
            DragProcessor.OnDragEnd -= m_actionInputEnd;
            m_actionInputEnd = null;
        }
    }
}
