/*
 * Runs an on-screen chat panel through its static singleton instance. Each message is a copy of a
 * template text item placed under the message list. Unless the panel is always on, a new message
 * shows the panel and restarts a 30-second coroutine that hides it again. Showing and hiding use
 * either Animator "Show"/"Hide" triggers or an alpha cross-fade of every child Image. The list is
 * cleared on initialization and on every level load.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChatPanel : Singleton<ChatPanel>
{
    /// <summary>
    /// True while the event system has the chat input field selected.
    /// </summary>
    public static bool IS_TYPING { get { return EventSystem.current.currentSelectedGameObject == instance.chatInputField.gameObject; } }

    public bool alwaysOn;
    public bool disabled;
    public ChatShowHideType showHideType;

    public RectTransform messageListContentTransform;
    public CanvasGroup root;
    public Text textItem;
    public Button sendButton;
    public InputField chatInputField;

    VerticalLayoutGroup layout;

    public static void Focus(bool on)
    {
        if (on)
            EventSystem.current.SetSelectedGameObject(instance.chatInputField.gameObject);
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
            ShowHide(true);
            // The running timer is stopped by name before a new one starts, so only one hide timer
            // is pending and it counts a full 30 seconds from the latest call.
            instance.StopCoroutine("DelayedShowHide");
            instance.StartCoroutine("DelayedShowHide", false);
        }
    }

    public static void ShowHide(bool on)
    {
        if (!instance)
            return;
        instance._ShowHide(on);
    }

    public void _ShowHide(bool on)
    {
        if (alwaysOn)
            return;

        if (showHideType == ChatShowHideType.Animator && GetComponent<Animator>())
            GetComponent<Animator>().SetTrigger(on ? "Show" : "Hide");
        else if (showHideType == ChatShowHideType.Fade)
        {
            Image[] images = GetComponentsInChildren<Image>();
            for (int i = 0; i < images.Length; i++)
                images[i].CrossFadeAlpha(on ? 0.5f : 0, .7f, true);
        }
    }

    protected override void Initialize()
    {
        // When the Animator mode is not selected, an attached Animator is disabled, so only the
        // chosen mechanism changes the panel.
        if (showHideType != ChatShowHideType.Animator && GetComponent<Animator>())
            GetComponent<Animator>().enabled = false;

        ShowHide(false);

        layout = messageListContentTransform.GetComponent<VerticalLayoutGroup>();

        Clear();
        chatInputField.interactable = false;
    }

    void OnLevelWasLoaded()
    {
        Clear();
    }

    public static void Clear()
    {
        if (!instance)
            return;

        instance._Clear();
    }

    void _Clear()
    {
        The_Helper.Genocide<RectTransform>(messageListContentTransform);
    }

    public static void Toggle(bool on)
    {
        if (!instance)
            return;

        // The disabled flag only blocks turning the panel on; turning it off always goes through.
        if (instance.disabled && on)
            return;

        The_Helper.Toggle(instance.root, on);
    }

    void Update()
    {
        if (layout)
            layout.childAlignment = (Time.frameCount % 2 == 0) ? TextAnchor.UpperCenter : TextAnchor.UpperLeft;

        if (Input.GetButtonUp("Submit"))
            ShowHide(true);
    }

    public void AddChatMessage(string message)
    {
        GameObject new_ChatText = GameObject.Instantiate(textItem.gameObject);
        new_ChatText.transform.SetParent(messageListContentTransform, false);
        // The last argument is false, so the copy keeps its local layout values relative to the
        // message list rather than its world position.
        new_ChatText.GetComponent<Text>().text = message;

        if (!alwaysOn)
        {
            ShowHide(true);
            StopCoroutine("DelayedShowHide");
            StartCoroutine("DelayedShowHide", false);
        }
    }

    IEnumerator DelayedShowHide(bool on)
    {
        yield return new WaitForSeconds(30);
        ShowHide(on);
    }
}
