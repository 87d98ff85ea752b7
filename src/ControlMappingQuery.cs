using System.Collections.Generic;
using Rewired;

/// <summary>
/// Cached lookup from an input action name to the local player's current binding. The cache is
/// cleared whenever the bindings or the language change.
/// </summary>
public class ControlMappingQuery
{
    private readonly Dictionary<string, ActionElementMap> _mappings = new Dictionary<string, ActionElementMap>();

    public void Clear(string language)
    {
        this._mappings.Clear();
    }

    /// <summary>
    /// The first enabled element map bound to the action, or null when the action is unbound.
    /// </summary>
    public ActionElementMap GetMappingAction(string actionName)
    {
        ActionElementMap map;
        if (!this._mappings.TryGetValue(actionName, out map))
        {
            map = Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.GetFirstElementMapWithAction(actionName, true);
            this._mappings[actionName] = map;
        }
        return map;
    }

    /// <summary>
    /// The bound element's name (e.g. "E"), which callers translate under UI/InputElements; empty
    /// when the action is unbound.
    /// </summary>
    public string GetMapping(string actionName)
    {
        ActionElementMap map = this.GetMappingAction(actionName);
        return map == null ? string.Empty : map.elementIdentifierName;
    }
}
