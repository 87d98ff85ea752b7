/*
 * Crafting window for a workbench. Start sets up the pools and hides the window. OnOpen binds to
 * the target's storage and Workbench, subscribes to its Invalidated event, rebuilds the category
 * and recipe buttons from pooled objects, and then syncs through Invalidated. Invalidated moves
 * the highlight to the workbench's selected recipe, shows only the buttons of that recipe's
 * category, fills the target and material slots, and redraws the queue.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class WorkbenchWindow: InteractionWindowBase, IInteractionWindow
{
    public GameObject CategoryContainer;
    public GameObject CategoryTemplate;

    public ForcePosition ForceRecipePosition;

    public Color SelectedColor;
    public Color NormalColor;

    public GameObject QueueContainer;
    public GameObject QueueTemplate;
     
    public GameObject RecipeContainer;
    public GameObject RecipeTemplate;

    public DisplaySlot[] RequiredMats;

    public GameObject StoragePanel;

    public ItemSlot[] StorageSlots;

    public DisplaySlot TargetItemSprite;
    public Workbench WorkBench;

    private List<GameObject> _categoriesGameObjects;

    /// <summary>
    /// Maps a category name to its button and to the recipe buttons in that category.
    /// </summary>
    private Dictionary<string, KeyValuePair<Button, List<Button>>> _categoryButtonMap;
    private CanvasGroup _canvasGroup;
    private List<GameObject> _queueGameObjects;
    /// <summary>
    /// Maps a recipe index, as passed to SelectRecipe, to its button.
    /// </summary>
    private Dictionary<int, Button> _recipeButtonMap;

    private List<GameObject> _recipesGameObjects;
    private RecipeDefinition _selectedRecipe;
    /// <summary>
    /// Index whose button is currently highlighted; it starts at 0 on each open.
    /// </summary>
    private int _selectedRecipeIndex;
    private IStorable _storage;
    private ItemDragRedirect[] _redirects;
    public override void OnOpen(GameObject target)
    {
        Reset();

        // Clearing the cached recipe makes the Invalidated call below treat any non-null workbench
        // selection as new and redraw it.
        _selectedRecipe = null;
        _selectedRecipeIndex = 0;

        _storage = target.GetComponentByInterface<IStorable>();
        for (var i = 0; i < _redirects.Length; i++)
        {
            // Every drag redirect is pointed at this storage with the values 0 and 9999.
            _redirects[i].SetData(_storage, 0, 9999);
        }

        WorkBench = target.GetComponent<Workbench>();
        WorkBench.Invalidated += Invalidated;
        WorkBench.ClientRequestUpdate();

        // Buttons must exist before Invalidated runs, because it looks them up in the maps.
        PopulateListButtons();

        // Storage slots are bound and refreshed only for a workbench that is not local, and the
        // panel is shown only in that case.
        if (!WorkBench.IsLocal)
        {
            for (var i = 0; i < StorageSlots.Length; i++)
            {
                StorageSlots[i].SetStorage(_storage);
                StorageSlots[i].Refresh();
            }
        }
        StoragePanel.SetActive(!WorkBench.IsLocal);

        _storage.Invalidate(false);

        Invalidated();
        _canvasGroup.alpha = 1f;
    }

    public override void OnClose()
    {
        _canvasGroup.alpha = 0f;
        if (WorkBench != null)
        {
            // Assigning null drops every handler on the event, not only this window's.
            WorkBench.Invalidated = null;
            WorkBench = null;
        }
    }

    public void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;

        _categoriesGameObjects = new List<GameObject>();
        _recipesGameObjects = new List<GameObject>();
        _queueGameObjects = new List<GameObject>();
        _recipeButtonMap = new Dictionary<int, Button>();
        _categoryButtonMap = new Dictionary<string, KeyValuePair<Button, List<Button>>>();
        _redirects = GetComponentsInChildren<ItemDragRedirect>();
    }

    public void Update()
    {
        if (WorkBench != null && (WorkBench.ItemQueue.Count > 0 && _queueGameObjects.Count > 0))
        {
            var queueItem = _queueGameObjects[0].GetComponent<WorkbenchQueueItemDisplay>();
            if (queueItem)
            {
                // Fraction of the first queued item's time already elapsed: a total of 10 with 4
                // left gives 0.6.
                queueItem.Slider.value = (WorkBench.TotalCompletionTime - WorkBench.TimeTilCompletion) /
                                         WorkBench.TotalCompletionTime;
            }
        }
    }

    public void PopulateListButtons()
    {
        // The maps are rebuilt from scratch, while the button objects are reused from the pools.
        _recipeButtonMap.Clear();
        _categoryButtonMap.Clear();

        var categories = WorkBench.GetCategories();
        for ( var i = 0; i < categories.Count; i++ )
        {
            var thisCategoryString = categories [i];

            var button = GetNextCategoryButton(i);
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<Text>().text = LocalizationUtilities.TryTranslation(thisCategoryString);
            button.onClick.RemoveAllListeners();
            // thisCategoryString is declared inside the loop, so each listener captures its own
            // category.
            button.onClick.AddListener(() => { ChangeCategory(thisCategoryString); });

            _categoryButtonMap [thisCategoryString] = new KeyValuePair<Button, List<Button>>(button, new List<Button>());

            ChangeButtonSelected(button, false);
        }
        // Pooled category buttons beyond the current count are hidden, not destroyed.
        for ( var i = categories.Count; i < _categoriesGameObjects.Count; i++ )
        {
            _categoriesGameObjects [i].SetActive(false);
        }

        var recipes = WorkBench.RecipeDefinitions;
        var names = WorkBench.RecipeNames;
        for (var i = 0; i < recipes.Count; i++)

        {
            // RecipeNames is read at the same index as RecipeDefinitions, so it needs at least as
            // many entries.
            var thisRecipe = names[i];

            var button = GetNextRecipeButton(i);
            button.gameObject.SetActive(true);
            button.gameObject.GetComponentInChildren<Text>().text = LocalizationUtilities.TryTranslation(thisRecipe);
            button.onClick.RemoveAllListeners();
            var closureIndex = i; //local copy for the closure
            button.onClick.AddListener(() => { SelectRecipe(closureIndex); });

            // Each recipe's Category must be one of GetCategories, or this indexer throws
            // KeyNotFoundException.
            _categoryButtonMap[recipes[i].Category].Value.Add(button);
            _recipeButtonMap [i] = button;
            // All recipe buttons start hidden; Invalidated shows those of the selected category.
            button.gameObject.SetActive(false);
            ChangeButtonSelected(button, false);
        }
        for ( var i = recipes.Count; i < _recipesGameObjects.Count; i++ )
        {
            _recipesGameObjects [i].SetActive(false);
        }
    }

    private Button GetNextCategoryButton(int categoryIndex)
    {
        // Reuses the pooled button at this index. Callers count up from 0, so a miss always means
        // the index equals the pool size, and the new button lands at that index.
        if (categoryIndex < _categoriesGameObjects.Count)
        {
            return _categoriesGameObjects[categoryIndex].GetComponent<Button>();
        }

        //Create a new one.
        var retButton = GameObject.Instantiate(CategoryTemplate);
        retButton.transform.SetParent(CategoryContainer.transform);

        _categoriesGameObjects.Add(retButton);

        return retButton.GetComponent<Button>();
    }

    private Button GetNextRecipeButton(int recipeIndex)
    {
        // Same pooling rule as GetNextCategoryButton, applied to recipe buttons.
        if (recipeIndex < _recipesGameObjects.Count)
        {
            return _recipesGameObjects[recipeIndex].GetComponent<Button>();
        }

        //Create a new one.
        var retButton = GameObject.Instantiate(RecipeTemplate);
        retButton.transform.SetParent(RecipeContainer.transform);

        _recipesGameObjects.Add(retButton);

        return retButton.GetComponent<Button>();
    }

    public void ChangeCategory(string newCategory)
    {
        // Selecting a category simulates a click on its first recipe button, whose listener calls
        // SelectRecipe with that recipe's index.
        var eventButton = _categoryButtonMap[newCategory].Value.FirstOrDefault();

        if (eventButton == null)
        {
            Debug.Log("Empty category selected, unexpected.");
        }
        else
        {
            eventButton.onClick.Invoke();
        }

        ForceRecipePosition.ForceY( 0f );
    }

    private void Reset()
    {
    }

    public void CraftButtonPressed()
    {
        WorkBench.StartCraftingSelected();
        // Plays the Repair sound group at the workbench's position right after the request.
        Singleton<AudioClipManager>.Instance.PlayClipFromPool(ESoundGroupType.Repair, WorkBench.transform.position);
    }

    public void SelectRecipe(int index)
    {
        // Only forwards the index; the window itself changes when Invalidated runs.
        WorkBench.SetRecipeIndex(index);
    }

    public GameObject AddDisplay(RecipeDefinition item)
    {
        //populate at end
        var queueItem = GameObject.Instantiate(QueueTemplate);
        // Appended as the last child of the queue container; when called from RedrawQueue, this
        // matches its index in _queueGameObjects.
        queueItem.transform.SetParent(QueueContainer.transform);

        var queueItemScript = queueItem.GetComponent<WorkbenchQueueItemDisplay>();
        queueItemScript.UpdateDisplay(item);

        return queueItem;
    }

    private void Invalidated()
    {
        if (WorkBench == null)
        {
            return;
        }

        // The highlight and material display change only when the workbench's selection differs
        // from the cached one, while the queue is redrawn every time.
        var workBenchSelected = WorkBench.GetRecipeByIndex(WorkBench.SelectedRecipeIndex);
        if (_selectedRecipe != workBenchSelected)
        {
            if (_selectedRecipe != null)
            {
                // The old category loses its highlight and its recipe buttons are hidden.
                var oldSelectedCat = _categoryButtonMap[_selectedRecipe.Category];
                ChangeButtonSelected(oldSelectedCat.Key, false);
                for ( var i = 0; i < oldSelectedCat.Value.Count; i++ )
                {
                    oldSelectedCat.Value [i].gameObject.SetActive(false);
                }
            }

            _selectedRecipe = workBenchSelected;

            if (_selectedRecipe != null)
            {
                var newSelectedCat = _categoryButtonMap[_selectedRecipe.Category];
                ChangeButtonSelected(newSelectedCat.Key, true);
                for ( var i = 0; i < newSelectedCat.Value.Count; i++ )
                {
                    newSelectedCat.Value [i].gameObject.SetActive(true);
                }

                TargetItemSprite.SetItem(_selectedRecipe.Generator.GetDisplayItem());
                // Material slots past the recipe's count are cleared: 2 materials in 4 slots set
                // slots 0 and 1 and empty slots 2 and 3.
                for ( var i = 0; i < RequiredMats.Length; i++ )
                {
                    if (i < _selectedRecipe.Materials.Count)
                    {
                        RequiredMats[i].SetItem(_selectedRecipe.Materials[i]);
                    }
                    else
                    {
                        RequiredMats[i].SetItem(null);
                    }
                }
            }

            // Moves the recipe highlight from the last index to the workbench's index; both must
            // be keys in _recipeButtonMap.
            ChangeButtonSelected(_recipeButtonMap[_selectedRecipeIndex], false);

            _selectedRecipeIndex = WorkBench.SelectedRecipeIndex;
            ChangeButtonSelected(_recipeButtonMap[_selectedRecipeIndex], true);
        }
        RedrawQueue();
    }

    private void ChangeButtonSelected(Button button, bool selected)
    {
        var colors = button.colors;
        // ColorBlock is a struct, so it is copied, changed and assigned back for the change to
        // take effect.
        colors.normalColor = selected ? SelectedColor : NormalColor;
        button.colors = colors;
    }

    public void CancelItem(GameObject item)
    {
        // IndexOf gives -1 for an object not in the queue list, and that value is passed on
        // unchanged.
        var index = _queueGameObjects.IndexOf(item);
        WorkBench.ClientCancelItem(index);
    }

    private void RedrawQueue()
    {
        // Queue displays are pooled: existing ones are reused and updated, new ones are appended,
        // and extras are hidden.
        for (var i = 0; i < WorkBench.ItemQueue.Count; i++)
        {
            if (i < _queueGameObjects.Count)
            {
                _queueGameObjects[i].SetActive(true);
                _queueGameObjects[i].GetComponent<WorkbenchQueueItemDisplay>().UpdateDisplay(WorkBench.ItemQueue[i]);
            }
            else
            {
                _queueGameObjects.Add(AddDisplay(WorkBench.ItemQueue[i]));
            }
        }
        for ( var i = WorkBench.ItemQueue.Count; i < _queueGameObjects.Count; i++ )
        {
            _queueGameObjects [i].SetActive(false);
        }
    }
}
