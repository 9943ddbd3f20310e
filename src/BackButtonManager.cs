/*
 * Keeps an ordered list of back-button handlers that screens register, and sends each back press
 * to the most recently added one only. Init, run after injection, registers this object with the
 * injected service, which then calls HandleBackButtonPress. A handler that returns true is taken
 * off the list. Removals requested while a press is being handled are parked in a second list and
 * applied once that press ends.
 */
using System.Collections.Generic;
using UnityEngine;
using TabTale;

/// <summary>
/// Returning true means the handler consumed the press and should be dropped from the list.
/// </summary>
public delegate bool BackButtonHandlerDelegate();

public class BackButtonManager :IBackButtonListener
{
    [Inject]
    public IBackButtonService backButtonService { get; set; }

    /// <summary>
    /// Registration order is kept, and the last entry is the one a press goes to, so the list acts
    /// like a stack.
    /// </summary>
    private List<BackButtonHandlerDelegate> backButtonHandlers = new List<BackButtonHandlerDelegate>();

    /// <summary>
    /// Holds removals requested while handling is true, so the list is left alone until the running
    /// handler returns.
    /// </summary>
    private List<BackButtonHandlerDelegate> backButtonHandlersRemoved = new List<BackButtonHandlerDelegate>();

    /// <summary>
    /// True only between the start of HandleBackButtonPress and ClearHandlersPendingRemoval.
    /// </summary>
    private bool handling;

    public int numberOfHandlers
    {
        get
        {
            return backButtonHandlers.Count;
        }
    }

    [PostConstruct]
    public void Init()
    {
        backButtonService.AddListener(this);

        handling = false;
    }

    public void clearAll()
    {
        backButtonHandlers.Clear();
        backButtonHandlersRemoved.Clear();
    }

    public void AddBackButtonHandler(BackButtonHandlerDelegate handler)
    {
        // Delegate equality compares target and method, so adding the same method of the same
        // instance twice keeps one entry.
        if (!backButtonHandlers.Contains(handler))
        {
            backButtonHandlers.Add(handler);
        }
    }

    public void RemoveBackButtonHandler(BackButtonHandlerDelegate handler)
    {
        // A handler that removes itself, for example by closing its screen, lands here during a
        // press rather than changing the list under the dispatch.
        if (handling)
        {
            backButtonHandlersRemoved.Add(handler);
        }
        else
        {
            backButtonHandlers.Remove(handler);
        }
    }

    /// <summary>
    /// Ends the handling pass and applies the deferred removals. Removing an entry already removed
    /// by the dispatch is a no-op. The pending list is emptied afterwards.
    /// </summary>
    void ClearHandlersPendingRemoval()
    {
        handling = false;
        int handlersRemovedCount = backButtonHandlersRemoved.Count;

        while (handlersRemovedCount > 0)
        {
            handlersRemovedCount--;
            BackButtonHandlerDelegate handler = backButtonHandlersRemoved[handlersRemovedCount];

            backButtonHandlers.Remove(handler);
        }
        backButtonHandlersRemoved.Clear();
    }

    public void SubscribeToBackButtonEvent()
    {
    }

    public void UnSubscribeFromBackButtonEvent()
    {
    }

    /// <summary>
    /// Returns true whenever a handler exists, whatever that handler returned, and false only when
    /// the list is empty. For example, with handlers [A, B], B is called, and if it returns true
    /// the list becomes [A].
    /// </summary>
    public bool HandleBackButtonPress()
    {
        handling = true;
        if (backButtonHandlers.Count > 0)
        {
            BackButtonHandlerDelegate backButtonHandler = backButtonHandlers[backButtonHandlers.Count - 1];

            if (backButtonHandler())
            {
                backButtonHandlers.Remove(backButtonHandler);
            }
            
            ClearHandlersPendingRemoval();
            return true;
        }
        ClearHandlersPendingRemoval();
        return false;
    }
}
