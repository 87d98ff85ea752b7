/*
 * The base for option widgets, each bound by GroupName and VariableName to a field inside a field
 * of the OptionsConfiguration held by the ancestor OptionsMenu. Awake finds the menu before
 * OnEnable, which runs Init if needed and then reloads the widget from the config every time the
 * object is enabled. GetVar and SetVar reach the field by reflection and match names exactly; a
 * missing name logs a message.
 */
using System;
using System.Reflection;
using UnityEngine;

public abstract class OptionsComponent : MonoBehaviour
{
    public string GroupName;

    public string VariableName;

    protected OptionsMenu _optionsMenu;

    protected bool _isInit;

    protected abstract void Init();

    public abstract void UpdateValueFromConfig();

    private void Awake()
    {
        this._optionsMenu = transform.GetComponentInAncestors<OptionsMenu>();
    }

    private void Start()
    {
        if (!this._isInit)
        {
            this.Init();
        }
    }

    private void OnEnable()
    {
        if (!this._isInit)
        {
            this.Init();
        }
        this.UpdateValueFromConfig();
    }

    /// <summary>
    /// Returns the boxed value, or null when either name is missing; subclasses cast the result to
    /// their own value type.
    /// </summary>
    protected object GetVar()
    {
        FieldInfo[] fields = typeof(OptionsConfiguration).GetFields();
        OptionsConfiguration config = this._optionsMenu.GetConfig();
        foreach (FieldInfo fieldInfo in fields)
        {
            if (fieldInfo.Name == this.GroupName)
            {
                Type fieldType = fieldInfo.FieldType;
                fields = fieldType.GetFields();
                object value = fieldInfo.GetValue(config);
                foreach (FieldInfo fieldInfo2 in fields)
                {
                    if (fieldInfo2.Name == this.VariableName)
                    {
                        return fieldInfo2.GetValue(value);
                    }
                }
                Debug.Log("Could not find settings variable " + this.VariableName + " in group " + this.GroupName);
                return null;
            }
        }
        Debug.Log("Could not find settings container " + this.GroupName);
        return null;
    }

    protected void SetVar(object val)
    {
        FieldInfo[] fields = typeof(OptionsConfiguration).GetFields();
        // OptionsConfiguration is a value type, so it is boxed here; SetValue then edits the box
        // instead of a temporary copy.
        ValueType valueType = this._optionsMenu.GetConfig();
        foreach (FieldInfo fieldInfo in fields)
        {
            if (fieldInfo.Name == this.GroupName)
            {
                Type fieldType = fieldInfo.FieldType;
                fields = fieldType.GetFields();
                object value = fieldInfo.GetValue(valueType);
                foreach (FieldInfo fieldInfo2 in fields)
                {
                    if (fieldInfo2.Name == this.VariableName)
                    {
                        fieldInfo2.SetValue(value, val);
                        // If the group is a struct, GetValue returned a boxed copy, so the edited
                        // copy must be written back into the config box, which then replaces the
                        // menu's working copy.
                        fieldInfo.SetValue(valueType, value);
                        this._optionsMenu.SetConfig((OptionsConfiguration)valueType);
                        return;
                    }
                }
                Debug.Log("Could not find settings variable " + this.VariableName + " in group " + this.GroupName);
                return;
            }
        }
        Debug.Log("Could not find settings container " + this.GroupName);
    }
}
