/*
 * One row of the control page, bound to a single Rewired action by SetData. It shows the
 * translated action name and the current or pending binding, starts a listen in ControlMenuManager
 * on a left click and marks the binding cleared on a right click. Pending changes stay in
 * HasUnappliedChange, ReplaceAction and Override until ControlMenuManager.Apply writes them and
 * calls Reset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionsControlAssigner : MonoBehaviour
{
    public Rewired.InputAction Action;

    public Rewired.ActionElementMap ActionElementMap;

    /// <summary>
    /// The id of the binding at SetData time, or -1. It is kept after a clear nulls
    /// ActionElementMap, so Apply can still delete that binding.
    /// </summary>
    public int ElementMappingID;

    public bool HasUnappliedChange;

    public string DescriptiveName;

    public ControlMenuManager Manager;

    /// <summary>
    /// The element name shown while a change is pending.
    /// </summary>
    public string Override;

    public Rewired.ElementAssignment? ReplaceAction;

    private OptionsAssignerButton _button;

    private Text _buttonText;

    private Text _text;

    private void Start()
    {
        this._text = base.GetComponentInChildren<Text>();
        this._button = base.GetComponentInChildren<OptionsAssignerButton>();
        this._buttonText = this._button.GetComponentInChildren<Text>();
        this._button.OnLeftClick.AddListener(new UnityEngine.Events.UnityAction(this.ListenForNewMapping));
        this._button.OnRightClick.AddListener(new UnityEngine.Events.UnityAction(this.ClearMapping));
    }

    private void ClearMapping()
    {
        // A clear leaves ReplaceAction null with HasUnappliedChange set, which Apply treats as a
        // deletion of ElementMappingID.
        this.HasUnappliedChange = true;
        this.ActionElementMap = null;
        this.ReplaceAction = null;
        this.Override = null;
        this.Manager.SetDirty();
    }

    public void SetData(string descriptiveName, Rewired.InputAction action)
    {
        this.DescriptiveName = descriptiveName;
        this.Action = action;
        this.ActionElementMap = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMappingAction(action.name);
        if (this.ActionElementMap != null)
        {
            this.ElementMappingID = this.ActionElementMap.id;
        }
        else
        {
            this.ElementMappingID = -1;
        }
        this.HasUnappliedChange = false;
        this.Override = null;

        base.gameObject.name = string.Format("ControlAssigner {0}", action.descriptiveName);
    }

    private void Update()
    {
        this._text.text = LocalizationUtilities.TryTranslation(string.Format("UI/Actions/{0}", this.DescriptiveName)).ToUpper();
        // Shows "-" when nothing is pending and the row has no named binding, as after a clear.
        if (this.Override == null && (this.ActionElementMap == null || string.IsNullOrEmpty(this.ActionElementMap.elementIdentifierName)))
        {
            this._buttonText.text = "-";
            return;
        }
        string elementName;
        if (this.HasUnappliedChange)
        {
            elementName = this.Override;
        }
        else
        {
            elementName = this.ActionElementMap.elementIdentifierName;
        }
        // Example: a pending "Space" looks up the term UI/InputElements/Space and falls back to
        // the raw name when there is no translation.
        string term = string.Format("UI/InputElements/{0}", elementName);
        string text;
        if (!I2.Loc.LocalizationManager.TryGetTermTranslation(term, out text, false))
        {
            text = elementName;
        }
        this._buttonText.text = text;
    }

    public void ListenForNewMapping()
    {
        // Only one row can listen at a time.
        if (this.Manager.ListeningForMapping)
        {
            return;
        }
        this.Manager.StartListeningForNewMapping(this);
    }

    public void Reset()
    {
        this.Action = null;
        this.ActionElementMap = null;
        this.ReplaceAction = null;
    }
}
