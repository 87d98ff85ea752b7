/*
 * A singleton popup that shows the current interaction prompt. OpenOverlay stores the display data
 * and either builds a localized text line, when OldInteractionText is set, or shows a verb or item
 * icon with an optional circle wipe. While a hold-to-use interaction is under way, Update fills
 * the wipe from the hold start and end times. CloseOverlay only hides the root.
 */
using Assets.Scripts.Core.Animations;
using UnityEngine;
using UnityEngine.UI;


public class InteractPopupOverlay : Singleton<InteractPopupOverlay>
{
    public GameObject Root;
    public Image BackgroundImage;
    public Image CircleWipe;
    public Image CircleWipeBackground;
    public Image Icon;
    public Text InteractText;

    public InteractionDisplayData Data;
    private Color _interactionVerbColor;

    public bool OldInteractionText = true;

    public void Start()
    {
        InteractText.gameObject.SetActive(false);
        Root.SetActive(false);
        // Keeps the inspector colour of the icon so that verb icons can restore it after an item
        // icon has set it to white.
        _interactionVerbColor = Icon.color;
    }

    public void OpenOverlay(InteractionDisplayData data)
    {
        InteractText.gameObject.SetActive(OldInteractionText);
        CircleWipe.gameObject.SetActive(!OldInteractionText);
        CircleWipeBackground.gameObject.SetActive(!OldInteractionText);
        Icon.gameObject.SetActive(!OldInteractionText);
        BackgroundImage.gameObject.SetActive(!OldInteractionText);
        Data = data;

        if (OldInteractionText)
        {
            // Localizes the name of the input bound to the Use action, which fills placeholder {0}
            // in each template.
            var useKey = LocalizationUtilities.TryTranslation(string.Format("UI/InputElements/{0}", Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("Use")));
            if (data.InteractionVerb != EInteractionVerb.ItemIconDefer)
            {
                string template;
                if (Data.HoldToUse)
                    template = LocalizationUtilities.TryTranslation("InteractionPopup/Hold To Use Format");
                else
                    template = LocalizationUtilities.TryTranslation("InteractionPopup/Press To Use Format");
                var verb = LocalizationUtilities.TryTranslation(string.Format("InteractionPopup/InteractionVerbs/{0}", data.InteractionVerb));
                // The template receives the input name as {0} and the localized verb as {1}, and
                // the result is uppercased.
                InteractText.text = string.Format(template, useKey, verb).ToUpper();
            }
            else
            {
                var template = LocalizationUtilities.TryTranslation("InteractionPopup/Press to Pickup Format");
                var size = data.ItemStackSize;
                var itemName = LocalizationUtilities.TryTranslation(Singleton<GlobalItemManager>.Instance.GetItem((int)data.ItemIcon).GetNameKey());

                var interactText = string.Format(template, useKey, itemName);
                // The stack size is appended only for stacks above one, giving text such as "NAME
                // (5)".
                if (size > 1)
                {
                    interactText = string.Format("{0} ({1})", interactText, size);
                }
                InteractText.text = interactText.ToUpper();
            }

            // A blocked reason replaces the whole prompt, and that text is not uppercased.
            if (Data.BlockedReason != EInteractionBlockedReason.None)
            {
                var blockedText = string.Format("InteractionPopup/BlockedReasons/{0}", Data.BlockedReason);
                InteractText.text = LocalizationUtilities.TryTranslation(blockedText);
            }
        }
        else
        {
            // In icon mode the wipe and its background show only for hold-to-use interactions.
            CircleWipe.gameObject.SetActive(data.HoldToUse);
            CircleWipeBackground.gameObject.SetActive(data.HoldToUse);

            if (data.InteractionVerb == EInteractionVerb.ItemIconDefer)
            {
                Icon.sprite = SpriteResourceLoader.Get(Singleton<GlobalItemManager>.Instance.GetItem((int)data.ItemIcon).GetIconName());
                Icon.color = Color.white;
            }
            else
            {
                Icon.sprite = SpriteResourceLoader.Get(Data.InteractionVerb.ToString());
                Icon.color = _interactionVerbColor;
            }
        }

        Root.SetActive(true);
    }

    public void CloseOverlay()
    {
        Root.SetActive(false);
    }


    public void Update()
    {
        // Without data, or for a press interaction, the wipe is left as OpenOverlay set it.
        if (Data == null || !Data.HoldToUse)
            return;

        if (Data.HoldStartTime > 0)
        {
            CircleWipe.gameObject.SetActive(true);
            var time = Time.time;
            // InverseLerp clamps to 0..1; with a start of 10, an end of 12 and a time of 11, the
            // fill is 0.5.
            CircleWipe.fillAmount = (Data.HoldStartTime > 0) ? (Mathf.InverseLerp(Data.HoldStartTime, Data.HoldEndTime, time)) : 0;
        }
        else
        {
            CircleWipe.gameObject.SetActive(false);
        }
    }



}
