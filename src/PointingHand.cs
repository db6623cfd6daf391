/*
 * Registers each pointing hand under a static property chosen by its serialized position. Menu and
 * Button each hold the latest hand to awake, and Container hands collect in a list created on
 * first use. Hands start hidden and unregister on destroy. Toggle goes through The_Helper.Toggle
 * and then keeps raycast blocking off, so the hands never catch input.
 */
using UnityEngine;
using System.Collections.Generic;

public class PointingHand : MonoBehaviour
{
    public static PointingHand TOP_HAND_UPGRADES { get; private set; }
    public static PointingHand BUTTON_HAND_UPGRADES { get; private set; }
    public static List<PointingHand> CONTAINER_HANDS_UPGRADES { get; private set; }

    public enum Position { Menu, Button, Container }

    [SerializeField]
    Position position = Position.Container;

    void Awake()
    {
        if (position == Position.Menu)
            TOP_HAND_UPGRADES = this;
        else if (position == Position.Button)
            BUTTON_HAND_UPGRADES = this;
        else if (position == Position.Container)
        {
            if (CONTAINER_HANDS_UPGRADES == null)
                CONTAINER_HANDS_UPGRADES = new List<PointingHand>();
            CONTAINER_HANDS_UPGRADES.Add(this);
        }

        Toggle(false);
    }

    void OnDestroy()
    {
        // A slot is cleared only if it still holds this object, so destroying an older hand leaves
        // a newer registration in place.
        if (TOP_HAND_UPGRADES == this)
            TOP_HAND_UPGRADES = null;
        else if (BUTTON_HAND_UPGRADES == this)
            BUTTON_HAND_UPGRADES = null;
        else if (CONTAINER_HANDS_UPGRADES != null && CONTAINER_HANDS_UPGRADES.Contains(this))
            CONTAINER_HANDS_UPGRADES.Remove(this);
    }

    public void Toggle(bool on)
    {
        The_Helper.Toggle(GetComponent<CanvasGroup>(), on);
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
}
