/*
 * Shows one queued workbench recipe: its output icon, one slot per material, and a progress slider
 * reset to zero. Its cancel button asks the WorkbenchWindow to remove this row's game object.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class WorkbenchQueueItemDisplay : MonoBehaviour
{
    public Text ItemName;
    public DisplaySlot[] Ingredients;
    public DisplaySlot ItemIcon;
    private RecipeDefinition _recipe;
    public Button CancelButton;
    public Slider Slider;
    // Use this for initialization
    private void Start()
    {

    }

    public void UpdateDisplay(RecipeDefinition recipe)
    {
        _recipe = recipe;
        ItemIcon.SetItem(_recipe.Generator.GetDisplayItem());
        // The recipe may have at most Ingredients.Length materials, since each material fills the
        // slot with the same index.
        for (var i = 0; i < _recipe.Materials.Count; i++)
        {
            Ingredients[i].SetItem(_recipe.Materials[i]);
        }
        // Slots past the recipe's material count are set to null, so a reused display shows no
        // leftover ingredients.
        for (var i = _recipe.Materials.Count; i < Ingredients.Length; i++)
        {
            Ingredients[i].SetItem(null);
        }
        // Removing the old listeners first keeps repeated UpdateDisplay calls from stacking Cancel
        // handlers.
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(Cancel);
        Slider.value = 0;
    }

    // Update is called once per frame
    private void Update()
    {

    }

    public void Cancel()
    {
        WorkbenchWindow workbenchWindow = Singleton<UIReferenceTracker>.Instance.GetUiComponent<WorkbenchWindow>("WorkbenchWindow");
        workbenchWindow.CancelItem(gameObject);
    }
}
