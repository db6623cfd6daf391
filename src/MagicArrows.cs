/*
 * Drives pulsing arrow hints that register themselves in static per-direction lists, so other code
 * can switch all left, right or down arrows at once through the list extension. The arrows start
 * hidden and never catch pointer input. When turnOffOnPointerDown is set, a single-finger press
 * hides them and the release restores the state they had before. Update cycles every child image
 * between two colors, with images offset in phase.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasGroup))]
public class MagicArrows : MonoBehaviour
{
    public static List<MagicArrows> LEFT = new List<MagicArrows>();
    public static List<MagicArrows> RIGHT = new List<MagicArrows>();
    public static List<MagicArrows> DOWN = new List<MagicArrows>();

    [SerializeField]
    Color colorA = Color.yellow, colorB = Color.red;
    [SerializeField]
    float period = 1f, pause = 1f;
    public Direction_2D direction;

    Image[] arrowImages;
    CanvasGroup cG;

    public bool turnOffOnPointerDown;

    bool isOn, lastState;

    void Awake()
    {
        arrowImages = GetComponentsInChildren<Image>();
        cG = GetComponent<CanvasGroup>();
        cG.interactable = false;
        cG.blocksRaycasts = false;

        // Each instance joins only the list for its serialized direction, and never twice.
        if (direction == Direction_2D.Left && !LEFT.Contains(this))
            LEFT.Add(this);
        else if (direction == Direction_2D.Right && !RIGHT.Contains(this))
            RIGHT.Add(this);
        else if (direction == Direction_2D.Down && !DOWN.Contains(this))
            DOWN.Add(this);

        Toggle(false);

        Lean.LeanTouch.OnFingerDown += LT_OnFingerDown;
        Lean.LeanTouch.OnFingerUp += LT_OnFingerUp;
    }

    private void LT_OnFingerDown(Lean.LeanFinger finger)
    {
        // Multi-finger touches are ignored, so pinches and similar gestures do not hide or restore
        // arrows.
        if (Lean.LeanTouch.Fingers.Count > 1)
            return;

        bool wasOn = isOn;
        if (turnOffOnPointerDown)
        {
            Toggle(false);
            // Toggle(false) has just overwritten lastState, so the state from before the press is
            // written back here for LT_OnFingerUp to restore.
            lastState = wasOn;
        }
    }

    private void LT_OnFingerUp(Lean.LeanFinger finger)
    {
        if (Lean.LeanTouch.Fingers.Count > 1)
            return;

        if (turnOffOnPointerDown)
        {
            Toggle(lastState);
        }
    }

    void OnDestroy()
    {
        if (direction == Direction_2D.Left && LEFT.Contains(this))
            LEFT.Remove(this);
        else if (direction == Direction_2D.Right && RIGHT.Contains(this))
            RIGHT.Remove(this);
        else if (direction == Direction_2D.Down && DOWN.Contains(this))
            DOWN.Remove(this);

        Lean.LeanTouch.OnFingerDown -= LT_OnFingerDown;
        Lean.LeanTouch.OnFingerUp -= LT_OnFingerUp;
    }

    void Update()
    {
        for (int i = 0; i < arrowImages.Length; i++)
        {
            // Each image is shifted by i*period/n seconds within a cycle of period+pause, and the
            // time is scaled so that one pulse spans 0 to 2. Example: period 1, pause 1 gives t in
            // [0,4): colorA to colorB up to 1, back to colorA up to 2, then plain colorA through
            // the pause. With three images, the offsets are 0, 1/3 and 2/3 seconds.
            float t = (Time.time + (i * period) / arrowImages.Length) % (period + pause);
            t /= (period / 2f);

            if (t <= 1f)
                arrowImages[i].color = The_Helper.InterpolateColor(colorA, colorB, t);
            else if (t <= 2f)
                arrowImages[i].color = The_Helper.InterpolateColor(colorA, colorB, 2f - t);
            else
                arrowImages[i].color = colorA;
        }
    }

    public void Toggle(bool on)
    {
        if (cG)
        {
            The_Helper.Toggle(cG, on);
            // Raycast blocking is forced off after The_Helper.Toggle, whatever that call sets, so
            // the arrows never intercept touches.
            cG.blocksRaycasts = false;
        }

        // Both fields follow an explicit toggle, so a later finger release restores this state.
        isOn = lastState = on;
    }
}

public static class MagicArrowsHelperMethods
{
    /// <summary>
    /// Extension that toggles each arrow in the list; a null list is ignored.
    /// </summary>
    public static void Toggle(this IList<MagicArrows> magicArrowsList, bool on)
    {
        if (magicArrowsList == null)
            return;

        foreach (MagicArrows arrows in magicArrowsList)
        {
            arrows.Toggle(on);
        }
    }
}
