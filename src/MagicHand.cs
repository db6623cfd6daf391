/*
 * Animates an on-screen hand that moves to points, clicks and drags. Each kind of work runs as a
 * pipeline. Static Request_ methods write a pending slot. A buffer coroutine copies it into the
 * active slot once that slot is free and no interrupt is pending. A worker coroutine plays the
 * active request, invokes its callback and clears the slot. Drag-and-drop is built from the other
 * two pipelines: it feeds moves and DragBegin/DragEnd actions into their pending slots and waits
 * on their callbacks. The shared interrupt flag makes Interruptor report false to every active
 * callback and clear all active slots before new work is admitted.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Image))]
[RequireComponent(typeof(RectTransform))]
public class MagicHand : Singleton<MagicHand>
{
    Image image;
    RectTransform rect;
    Animator anim;
    CanvasGroup cG;

    public RectTransform t;

    public enum Actions { Click, DragBegin, DragEnd }

    /// <summary>
    /// Static flag read by every coroutine. While it is set, the buffers admit nothing and the
    /// workers stop waiting. Only Interruptor lowers it.
    /// </summary>
    static bool INTERRUPT_TRIGGER;
    
    /// <summary>
    /// Each kind of work has a pending slot, written by requests or by the drag sequence, and an
    /// active slot, filled by its buffer and read by its worker. A newer request overwrites a
    /// pending one that has not yet been taken.
    /// </summary>
    [NonSerialized]
    MoveToArgs wantedMoveTo;
    [NonSerialized]
    MoveToArgs moveTo;
    [NonSerialized]
    DragAndDropArgs wantedDragAndDrop;
    [NonSerialized]
    DragAndDropArgs dragAndDrop;
    [NonSerialized]
    ActionArgs wantedAction;
    [NonSerialized]
    ActionArgs action;

    protected override void Initialize()
    {
        image = GetComponent<Image>();
        anim = GetComponent<Animator>();
        rect = GetComponent<RectTransform>();

        rect.anchoredPosition = Vector2.zero;

        cG = GetComponent<CanvasGroup>();
        cG.interactable = false;
        cG.blocksRaycasts = false;

        // These coroutines loop for the object's lifetime, poll once per end of frame, and
        // communicate only through the fields above.
        StartCoroutine(_MoveTo());
        StartCoroutine(_DragAndDrop());
        StartCoroutine(_PerformAction());

        StartCoroutine(MoveToBuffer());
        StartCoroutine(DragAndDropBuffer());
        StartCoroutine(ActionBuffer());
        StartCoroutine(Interruptor());

        Toggle(false);
    }

    /// <summary>
    /// Converts the target into the coordinates that SetPosition writes into the anchors, then
    /// queues a plain move.
    /// </summary>
    public static void Request_MoveTo(RectTransform target, float timeTo = 0, Action<bool> callback = null)
    {
        Vector2 pos = target.GetPositionAsScreenPercentile();
        Request_MoveTo(pos.x, pos.y, timeTo, callback);
    }

    public static void Request_DragAndDrop(RectTransform dragTarget, float dropPosX, float dropPosY, float timeToDragPos, float timeToDropPos, Action<bool> callback = null)
    {
        if (!instance)
            return;

        Vector2 pos = dragTarget.GetPositionAsScreenPercentile();
        Request_DragAndDrop(pos.x, pos.y, dropPosX, dropPosY, timeToDragPos, timeToDropPos, callback);
    }

    public static void Request_MoveTo(float x, float y, float timeTo = 0, Action<bool> callback = null)
    {
        if (!instance)
            return;

        instance.wantedMoveTo = new MoveToArgs(x, y, timeTo, callback);
    }

    public static void Request_DragAndDrop(float dragPosX, float dragPosY, float dropPosX, float dropPosY, float timeToDragPos, float timeToDropPos, Action<bool> callback = null)
    {
        if (!instance)
            return;

        // A new drag-and-drop raises the interrupt, so whatever is running, including an earlier
        // drag, is cancelled before the buffer admits the new one.
        INTERRUPT_TRIGGER = true;

        instance.wantedDragAndDrop = new DragAndDropArgs(dragPosX, dragPosY, dropPosX, dropPosY, timeToDragPos, timeToDropPos, callback);
    }

    public static void Request_Action(Actions action, Action<bool> callback = null)
    {
        if (!instance)
            return;

        // Click and DragBegin interrupt running work; DragEnd does not, so it can follow a drag
        // without cancelling it, and it leaves a pending interrupt in place.
        INTERRUPT_TRIGGER |= action == Actions.Click || action == Actions.DragBegin;

        instance.wantedAction = new ActionArgs(action, callback);
    }

    IEnumerator _MoveTo()
    {
        while (true)
        {
            while (moveTo == null)
                yield return new WaitForEndOfFrame();

            // With the anchored offset at zero, the anchors alone fix the hand's place, so
            // anchorMin serves as its current position.
            rect.anchoredPosition = Vector2.zero;

            Vector2 currentPos = rect.anchorMin;
            Vector2 wantedPos = new Vector2(moveTo.x, moveTo.y);
            MoveToArgs tempMoveTo = new MoveToArgs(moveTo);

            // The hand glides linearly. For example, with timeTo 2 and half a second elapsed, it
            // is a quarter of the way to the target. A timeTo of zero or less snaps straight to
            // the end.
            if (tempMoveTo.timeTo > 0)
            {
                for (float t = 0; t < tempMoveTo.timeTo; t += Time.deltaTime)
                {
                    SetPosition(Vector2.Lerp(currentPos, wantedPos, t / tempMoveTo.timeTo));

                    if (INTERRUPT_TRIGGER)
                        break;

                    yield return new WaitForEndOfFrame();
                }
            }

            // If Interruptor cleared the move, it has already reported false, so the snap and the
            // success callback are skipped. Otherwise the callback here receives true.
            if (moveTo == null)
                continue;

            SetPosition(wantedPos);

            if (moveTo.callback != null)
                moveTo.callback(moveTo != null);

            moveTo = null;
        }
    }

    IEnumerator _DragAndDrop()
    {
        while (true)
        {
            while (dragAndDrop == null)
                yield return new WaitForEndOfFrame();

            // The four steps each pass a request to the move or action pipeline with a callback
            // that sets done. After each wait, a null dragAndDrop means Interruptor cancelled the
            // sequence, and the loop starts over.
            bool done = false;

            //DRAG
            wantedMoveTo = new MoveToArgs(dragAndDrop.moveToDrag);
            wantedMoveTo.callback = (a) => done = true;
            while (!done && !INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();
            if (dragAndDrop == null)
                continue;

            done = false;
            wantedAction = new ActionArgs(Actions.DragBegin, (a) => done = true);
            while (!done && !INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();
            if (dragAndDrop == null)
                continue;

            //DROP
            done = false;
            wantedMoveTo = new MoveToArgs(dragAndDrop.moveToDrop);
            wantedMoveTo.callback = (a) => done = true;
            while (!done && !INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();
            if (dragAndDrop == null)
                continue;

            done = false;
            wantedAction = new ActionArgs(Actions.DragEnd, (a) => done = true);
            while (!done && !INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();
            if (dragAndDrop == null)
                continue;

            // The caller is told true only after all four steps finished uncancelled.
            if (dragAndDrop.callback != null)
                dragAndDrop.callback(true);
            dragAndDrop = null;
        }
    }

    IEnumerator _PerformAction()
    {
        while (true)
        {
            while (action == null)
                yield return new WaitForEndOfFrame();

            // The trigger name is the enum value's name, so the Animator needs Click, DragBegin
            // and DragEnd triggers.
            instance.anim.SetTrigger(action.action.ToString());

            // Each action gets a fixed 1.15 seconds. On interrupt, the trigger is reset so that a
            // trigger not yet consumed cannot fire later.
            for (float t = 0; t < 1.15f; t += Time.deltaTime)
            {
                if (INTERRUPT_TRIGGER)
                {
                    anim.ResetTrigger(action.action.ToString());
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            if (action == null)
                continue;

            if (action.callback != null)
                action.callback(true);
            action = null;
        }
    }

    /// <summary>
    /// A duration of zero or less places the hand at once and returns true. Otherwise the move goes
    /// into the pending slot and false is returned; completion is reported later through its
    /// callback.
    /// </summary>
    bool MoveTo(MoveToArgs request)
    {
        if (!instance)
            return false;

        if (request.timeTo <= 0)
        {
            instance.SetPosition(new Vector2(request.x, request.y));
            return true;
        }

        instance.wantedMoveTo = new MoveToArgs(request);

        return false;
    }

    void SetPosition(Vector2 pos)
    {
        // Both anchors are collapsed to one point, so with a zero offset the hand sits at that
        // fraction of its parent; for example, (0.5, 0.5) is the centre.
        rect.anchorMin = rect.anchorMax = pos;
    }

    IEnumerator Interruptor()
    {
        while (true)
        {
            while (!INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();

            //backup strategy
            if (dragAndDrop != null && dragAndDrop.callback != null)
                dragAndDrop.callback(false);
            if (moveTo != null && moveTo.callback != null)
                moveTo.callback(false);
            if (action != null && action.callback != null)
                action.callback(false);

            dragAndDrop = null;
            moveTo = null;
            action = null;

            // The flag stays raised for two more frames, so each coroutine polling once per frame
            // sees it and breaks out before it is lowered.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            INTERRUPT_TRIGGER = false;
        }
    }

    IEnumerator MoveToBuffer()
    {
        while (true)
        {
            // A copy is taken, so later writes to the pending slot cannot alter the running move.
            while (wantedMoveTo == null || moveTo != null || INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();

            moveTo = new MoveToArgs(wantedMoveTo);
            wantedMoveTo = null;
        }
    }

    IEnumerator DragAndDropBuffer()
    {
        while (true)
        {
            while (wantedDragAndDrop == null || dragAndDrop != null || INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();

            dragAndDrop = new DragAndDropArgs(wantedDragAndDrop);
            wantedDragAndDrop = null;
        }
    }

    IEnumerator ActionBuffer()
    {
        while (true)
        {
            while (wantedAction == null || action != null || INTERRUPT_TRIGGER)
                yield return new WaitForEndOfFrame();

            action = new ActionArgs(wantedAction);
            wantedAction = null;
        }
    }

    public static void Toggle(bool on)
    {
        if (!instance)
            return;

        // Only the image is switched; the coroutines keep running while the hand is hidden, and
        // raycast blocking stays off.
        if (instance.image)
            instance.image.enabled = on;

        CanvasGroup cG = instance.GetComponent<CanvasGroup>();
        if (cG)
            cG.blocksRaycasts = false;
    }
}

[System.Serializable]
public class MoveToArgs
{
    public float REQUEST_TIME;

    public float x, y, timeTo;
    public Action<bool> callback;

    /// <summary>
    /// A copy keeps the original REQUEST_TIME and callback delegate, while the value constructor
    /// stamps the current Time.time.
    /// </summary>
    public MoveToArgs(MoveToArgs clone)
    {
        this.x = clone.x;
        this.y = clone.y;
        this.timeTo = clone.timeTo;
        this.callback = clone.callback;

        this.REQUEST_TIME = clone.REQUEST_TIME;
    }

    public MoveToArgs(float x, float y, float timeTo, Action<bool> callback)
    {
        this.x = x;
        this.y = y;
        this.timeTo = timeTo;
        this.callback = callback;

        this.REQUEST_TIME = Time.time;
    }
}

[System.Serializable]
public class DragAndDropArgs
{
    public float REQUEST_TIME;

    public MoveToArgs moveToDrag;
    public MoveToArgs moveToDrop;
    public Action<bool> callback;

    /// <summary>
    /// Both legs are cloned and the outer callback is shared. The legs carry no callback until
    /// _DragAndDrop attaches one to its own copy of each.
    /// </summary>
    public DragAndDropArgs(DragAndDropArgs clone)
    {
        this.moveToDrag = new MoveToArgs(clone.moveToDrag);
        this.moveToDrop = new MoveToArgs(clone.moveToDrop);
        this.callback = clone.callback;

        this.REQUEST_TIME = clone.REQUEST_TIME;
    }

    public DragAndDropArgs(float dragX, float dragY, float dropX, float dropY, float timeToDrag, float timeToDrop, Action<bool> callback)
    {
        this.moveToDrag = new MoveToArgs(dragX, dragY, timeToDrag, null);
        this.moveToDrop = new MoveToArgs(dropX, dropY, timeToDrop, null);
        this.callback = callback;

        this.REQUEST_TIME = Time.time;
    }


}

[System.Serializable]
public class ActionArgs
{
    public float REQUEST_TIME;

    public MagicHand.Actions action;
    public Action<bool> callback;

    /// <summary>
    /// As with the other argument types, a clone keeps the original request timestamp.
    /// </summary>
    public ActionArgs(ActionArgs clone)
    {
        this.action = clone.action;
        this.callback = clone.callback;

        this.REQUEST_TIME = clone.REQUEST_TIME;
    }

    public ActionArgs(MagicHand.Actions action, Action<bool> callback)
    {
        this.action = action;
        this.callback = callback;

        this.REQUEST_TIME = Time.time;
    }
}
