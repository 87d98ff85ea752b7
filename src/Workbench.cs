/*
 * Runs a networked crafting bench: the server keeps a queue of recipes, takes their materials from
 * the attached storage and delivers each result when its timer runs out, while clients mirror that
 * state to spin a blade, play dust particles and redraw their UI. Recipes are built once in Awake,
 * and their list positions are the shared vocabulary between peers, since selection, queue
 * contents and cancels all travel as integer indexes. Client calls become server RPCs that first
 * pass an authority check, then mutate the queue and timer. Every server change ends in
 * InvalidateServer, which pushes the selected index, remaining time and queue back to clients
 * through UpdateStateClient.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Workbench : HurtMonoBehavior
{
	/// <summary>
	/// Nothing in this class reads this value; craft timers count down at one second per second
	/// regardless.
	/// </summary>
	public float SpeedMultiplier = 1;
	/// <summary>
	/// When true, state goes only to the owner, and this peer neither spins the blade nor toggles
	/// the dust particles.
	/// </summary>
	public bool IsLocal;

	/// <summary>
	/// Rotated every frame on non-local clients by an angle derived from BladeRPM.
	/// </summary>
	public Transform Blade;
	/// <summary>
	/// Spin speed, raised by 2000 per frame while crafting until it reaches at least 10000, then
	/// multiplied by 0.9 per frame once the timer expires.
	/// </summary>
	float BladeRPM;

	/// <summary>
	/// Raised on the client after each state refresh, so UI can redraw; OnNetInstantiate clears all
	/// subscribers.
	/// </summary>
	public VoidEventHandler Invalidated;

	/// <summary>
	/// Parallel to RecipeDefinitions: entry i is the generator name of recipe i, filled at the end
	/// of BuildRecipies.
	/// </summary>
	public string[] RecipeNames;

	/// <summary>
	/// Maximum number of queued recipes, counting the one in progress; a request that would exceed
	/// it is refused with an alert.
	/// </summary>
	public int QueueLimit = 3;

	/// <summary>
	/// Played while TimeTilCompletion is positive and stopped otherwise, only on non-local peers.
	/// </summary>
	public ParticleSystem SawDustParticles;
	/// <summary>
	/// Index into RecipeDefinitions; the server crafts whatever this holds when a start request
	/// arrives, so clients set it before asking.
	/// </summary>
	public int SelectedRecipeIndex;

	/// <summary>
	/// Built at runtime in Awake rather than saved by Unity, and its order must match on every peer
	/// because indexes are sent over the network.
	/// </summary>
	[System.NonSerialized]
	public List<RecipeDefinition> RecipeDefinitions;

	/// <summary>
	/// Seconds left on the front queue item; counted down on every peer, but only the server acts
	/// when it goes below zero and its value is resent to clients.
	/// </summary>
	public float TimeTilCompletion;

	/// <summary>
	/// Found on the same object in Awake; materials are checked and taken from it, results go into
	/// it, and its Invalidated event triggers a state broadcast.
	/// </summary>
	protected Assets.Scripts.Core.IStorable _storage;
	/// <summary>
	/// May be absent; HasAuthority then refuses anyone who is not the network owner.
	/// </summary>
	IUsable _usable;

	/// <summary>
	/// Front entry is the recipe being crafted; later entries wait. On clients it is rebuilt from
	/// index arrays.
	/// </summary>
	public List<RecipeDefinition> ItemQueue;

	/// <summary>
	/// Duration of the front recipe only, not the sum of the queue, and 0 when nothing is queued;
	/// pair it with TimeTilCompletion to show progress.
	/// </summary>
	public float TotalCompletionTime
	{
		get
		{
			if (ItemQueue.Count < 1)
			{
				return 0f;
			}
			else
			{
				return ItemQueue[0].CraftTime;
			}
		}
	}

	/// <summary>
	/// Order matters: both lists must exist before BuildRecipies fills them, and the storage
	/// component must be present because its event is subscribed unconditionally, so a missing one
	/// throws here.
	/// </summary>
	public virtual void Awake()
	{
		ItemQueue = new List<RecipeDefinition>();
		_storage = GameObjectExtensions.GetComponentByInterface<Assets.Scripts.Core.IStorable>(this);
		_usable = GameObjectExtensions.GetComponentByInterface<IUsable>(this);

		_storage.Invalidated += _storage_Invalidated;

		RecipeDefinitions = new List<RecipeDefinition>();

		BuildRecipies();
	}

	/// <summary>
	/// Each Add appends at the next index, and that index is what peers exchange, so inserting,
	/// removing or reordering entries changes which recipe an index means on every peer and must be
	/// done identically everywhere. Overrides can replace the catalogue but must still fill
	/// RecipeNames.
	/// </summary>
	public virtual void BuildRecipies()
	{
		// Recipes without SetCraftTime keep whatever default RecipeDefinition gives; the materials
		// listed are all required together.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.StoneHatchet, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 5)
			.AddMaterial(EItemCode.Flint, 5)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Workbench, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 20)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetCraftTime(.5f)
			.SetTier(1));


		// Yields 10 * 4 = 40 planks for 20 wood.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.WoodPlank, StackSize = 10 * 4 })
			.AddMaterial(EItemCode.Wood, 20)
			.SetCategory("UI/WorkbenchCategories/Materials")
			.SetCraftTime(.5f)
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.WeakString, StackSize = 1 })
			.AddMaterial(EItemCode.AnimalTendon, 1)
			.SetCategory("UI/WorkbenchCategories/Materials")
			.SetCraftTime(.5f)
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.StrongString, StackSize = 2 })
			.AddMaterial(EItemCode.AnimalTendon, 1)
			.SetCategory("UI/WorkbenchCategories/Materials")
			.SetCraftTime(.5f)
			.SetTier(1));

		// Several recipes consume items made by other recipes here, so crafting chains such as
		// Spear to SpearGreen to SpearIce need each step queued in turn.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Gasoline, StackSize = 5 })
			.AddMaterial(EItemCode.MouldyOwrong, 1)
			.AddMaterial(EItemCode.Ash, 1)
			.SetCategory("UI/WorkbenchCategories/Materials")
			.SetCraftTime(.5f)
			.SetTier(1));



		//ammo
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Arrow, StackSize = 5 })
			.AddMaterial(EItemCode.Wood, 5)
			.AddMaterial(EItemCode.Flint, 3)
			.SetCraftTime(.2f)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));

		// A second Arrow recipe with other inputs and a larger stack; same-item recipes stay
		// distinct entries with their own indexes.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Arrow, StackSize = 10 })
			.AddMaterial(EItemCode.Wood, 5)
			.AddMaterial(EItemCode.ShapedIron, 1)
			.SetCraftTime(.2f)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));


		//melee
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Spear, StackSize = 1 })
			.AddMaterial(EItemCode.Flint, 10)
			.AddMaterial(EItemCode.Wood, 10)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));


		// Consumes a whole Spear as one of its materials, so the earlier tier must be crafted
		// first.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.SpearGreen, StackSize = 1 })
			.AddMaterial(EItemCode.Spear, 1)
			.AddMaterial(EItemCode.ShapedIron, 20)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.SpearIce, StackSize = 1 })
			.AddMaterial(EItemCode.SpearGreen, 1)
			.AddMaterial(EItemCode.Feather1, 20)
			.AddMaterial(EItemCode.Feather2, 20)
			.AddMaterial(EItemCode.ShapedMetal4, 20)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.SpearMolten, StackSize = 1 })
			.AddMaterial(EItemCode.SpearGreen, 1)
			.AddMaterial(EItemCode.Feather1, 20)
			.AddMaterial(EItemCode.Feather2, 20)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));



		//ranged
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Bow, StackSize = 1 })
			.AddMaterial(EItemCode.WeakString, 1)
			.AddMaterial(EItemCode.Wood, 50)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.PowerBow, StackSize = 1 })
			.AddMaterial(EItemCode.Bow, 1)
			.AddMaterial(EItemCode.StrongString, 10)
			.AddMaterial(EItemCode.ShapedMetal2, 5)
			.AddMaterial(EItemCode.Amber, 5)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.PowerBow2, StackSize = 1 })
			.AddMaterial(EItemCode.PowerBow, 1)
			.AddMaterial(EItemCode.StrongString, 10)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.AddMaterial(EItemCode.ShapedMetal4, 20)
			.AddMaterial(EItemCode.Amber, 5)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.BoltAction, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 150)
			.AddMaterial(EItemCode.ShapedMetal2, 50)
			.AddMaterial(EItemCode.Wood, 10)
			.AddMaterial(EItemCode.SasquachPelt, 1)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.AssaultRifleSemi, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 100)
			.AddMaterial(EItemCode.ShapedMetal3, 50)
			.AddMaterial(EItemCode.SasquachPelt, 5)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.AssaultRifle, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 100)
			.AddMaterial(EItemCode.ShapedMetal3, 100)
			.AddMaterial(EItemCode.ArcticPelt, 5)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Shotgun, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 20)
			.AddMaterial(EItemCode.ShapedMetal4, 10)
			.AddMaterial(EItemCode.Leather, 5)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.ShotgunShell, StackSize = 1 })
			.AddMaterial(EItemCode.AnimalFat, 20)
			.AddMaterial(EItemCode.ShapedMetal4, 1)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.C4Explosive, StackSize = 1 })
			.AddMaterial(EItemCode.Amber, 50)
			.AddMaterial(EItemCode.Ash, 20)
			.AddMaterial(EItemCode.DetonatorCap, 1)
			.AddMaterial(EItemCode.AnimalFat, 200)
			.AddMaterial(EItemCode.ShapedMetal3, 60)
			.AddMaterial(EItemCode.ShapedMetal4, 60)
			.SetCategory("UI/WorkbenchCategories/Weapons")
			.SetTier(1));


		// Four Bullet recipes follow with different inputs and yields: 5, 20, 10 and 20 per craft.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Bullet, StackSize = 5 })
			.AddMaterial(EItemCode.AnimalFat, 2)
			.AddMaterial(EItemCode.ShapedIron, 1)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Bullet, StackSize = 20 })
			.AddMaterial(EItemCode.AnimalFat, 8)
			.AddMaterial(EItemCode.ShapedIron, 4)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Bullet, StackSize = 10 })
			.AddMaterial(EItemCode.AnimalFat, 2)
			.AddMaterial(EItemCode.ShapedMetal2, 1)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Bullet, StackSize = 20 })
			.AddMaterial(EItemCode.AnimalFat, 2)
			.AddMaterial(EItemCode.ShapedMetal3, 1)
			.SetCategory("UI/WorkbenchCategories/Ammo")
			.SetTier(1));












		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.StonePickaxe, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 2)
			.AddMaterial(EItemCode.Stone, 5)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.IronPick, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 2)
			.AddMaterial(EItemCode.Wood, 15)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.QualityIronPick, StackSize = 1 })
			.AddMaterial(EItemCode.IronPick, 1)
			.AddMaterial(EItemCode.ShapedMetal2, 5)
			.AddMaterial(EItemCode.Clay, 5)
			.AddMaterial(EItemCode.Amber, 1)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MondiniumPick, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.AddMaterial(EItemCode.QualityIronPick, 1)
			.AddMaterial(EItemCode.Amber, 3)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.SteelPick, StackSize = 1 })
			.AddMaterial(EItemCode.MondiniumPick, 1)
			.AddMaterial(EItemCode.ShapedMetal4, 20)
			.AddMaterial(EItemCode.Amber, 5)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.IronAxe, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 5)
			.AddMaterial(EItemCode.Wood, 20)
			.AddMaterial(EItemCode.Amber, 1)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.GoldAxe, StackSize = 1 })
			.AddMaterial(EItemCode.IronAxe, 1)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.AddMaterial(EItemCode.Amber, 5)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.ConstructionHammer, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 5)
			.AddMaterial(EItemCode.Wood, 20)
			.AddMaterial(EItemCode.Leather, 1)
			.AddMaterial(EItemCode.Amber, 1)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Beacon, StackSize = 1 })
			.AddMaterial(EItemCode.Magnet, 1)
			.AddMaterial(EItemCode.ShapedIron, 10)
			.AddMaterial(EItemCode.Wood, 20)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.OwnershipStake, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 30)
			.AddMaterial(EItemCode.Clay, 10)
			.AddMaterial(EItemCode.Amber, 1)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.BackPack, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 20)
			.AddMaterial(EItemCode.WeakString, 10)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.CheapoPants, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 2)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.ShittyTshirt, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 2)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Mullet, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.SetCategory("UI/WorkbenchCategories/Hair")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.TShirt, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.TShirt2, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.TShirt3, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.TShirt4, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.TShirt5, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.GenericTorso, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 40)
			.AddMaterial(EItemCode.Coal, 1)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.LongShirt, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 40)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Sneakers2, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.GenericBoots, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 1)
			.AddMaterial(EItemCode.Leather, 2)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		// One of the two recipes here with tier 2; nothing in this class reads the tier.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.GenericPants, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 20)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(2));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Sneakers, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Beanie, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 5)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.BluBeanie, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 5)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.OrangeBeanie, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 5)
			.AddMaterial(EItemCode.WeakString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Singlet, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.ShapedMetal2, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.SingletBlue, StackSize = 1 })
			.AddMaterial(EItemCode.Singlet, 1)
			.AddMaterial(EItemCode.ShapedMetal2, 10)
			.AddMaterial(EItemCode.Leather, 10)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.StackHat, StackSize = 1 })
			.AddMaterial(EItemCode.SasquachPelt, 10)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.AddMaterial(EItemCode.ShapedMetal4, 20)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.AussieHat, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 150)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.FlannelShirt, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 50)
			.AddMaterial(EItemCode.ShapedMetal3, 20)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.EmoHair, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 20)
			.AddMaterial(EItemCode.CrudeCoolant, 5)
			.AddMaterial(EItemCode.StrongString, 5)
			.SetCategory("UI/WorkbenchCategories/Hair")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Hair2, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.StrongString, 5)
			.SetCategory("UI/WorkbenchCategories/Hair")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Hair3, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.StrongString, 5)
			.SetCategory("UI/WorkbenchCategories/Hair")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MediumArmorBoots, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal2, 10)
			.AddMaterial(EItemCode.ShapedMetal3, 5)
			.AddMaterial(EItemCode.StrongString, 3)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MediumArmorGloves, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal3, 6)
			.AddMaterial(EItemCode.StrongString, 3)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MediumArmorHelmet, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal3, 7)
			.AddMaterial(EItemCode.ShapedIron, 1)
			.AddMaterial(EItemCode.StrongString, 3)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MediumArmorJacket, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal3, 10)
			.AddMaterial(EItemCode.StrongString, 3)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.MediumArmorPants, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedMetal3, 16)
			.AddMaterial(EItemCode.StrongString, 5)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.WinterJacket, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.SasquachPelt, 20)
			.AddMaterial(EItemCode.ShapedMetal2, 20)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.WinterJacketRed, StackSize = 1 })
			.AddMaterial(EItemCode.Leather, 10)
			.AddMaterial(EItemCode.ShapedMetal4, 40)
			.AddMaterial(EItemCode.ArcticPelt, 20)
			.AddMaterial(EItemCode.WinterJacket, 1)
			.SetCategory("UI/WorkbenchCategories/Gear")
			.SetTier(1));



		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Campfire, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 20)
			.AddMaterial(EItemCode.Flint, 5)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.FirePit, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 20)
			.AddMaterial(EItemCode.Flint, 5)
			.AddMaterial(EItemCode.ShapedIron, 1)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.StorageLocker, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 40)
			.AddMaterial(EItemCode.ShapedIron, 5)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));

		// Craft time 20 seconds, far above the half-second ones; the server will not start the
		// next queued item until this one finishes.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Blastfurnace, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 50)
			.AddMaterial(EItemCode.Clay, 20)
			.SetCraftTime(20f)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));


		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Fridge, StackSize = 1 })
			.AddMaterial(EItemCode.ShapedIron, 60)
			.AddMaterial(EItemCode.Clay, 20)
			.AddMaterial(EItemCode.CrudeCoolant, 5)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));

		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.AutomaticDrill, StackSize = 1 })
			.AddMaterial(EItemCode.Stone, 50)
			.AddMaterial(EItemCode.ShapedMetal2, 20)
			.AddMaterial(EItemCode.ShapedMetal3, 2)
			.AddMaterial(EItemCode.ShapedMetal4, 2)
			.AddMaterial(EItemCode.Amber, 10)
			.SetCraftTime(20f)
			.SetCategory("UI/WorkbenchCategories/Machines")
			.SetTier(1));







		// 20 Lime from 5 LimeStone plus 5 Stone.
		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Lime, StackSize = 20 })
			.AddMaterial(EItemCode.LimeStone, 5)
			.AddMaterial(EItemCode.Stone, 5)
			.SetCategory("UI/WorkbenchCategories/Materials")
			.SetCraftTime(.5f)
			.SetTier(1));



		RecipeDefinitions.Add(new RecipeDefinition(new ItemGeneratorStatic() { ItemId = EItemCode.Dynamite, StackSize = 1 })
			.AddMaterial(EItemCode.Wood, 10)
			.AddMaterial(EItemCode.Coal, 3)
			.AddMaterial(EItemCode.AnimalFat, 5)
			.SetCategory("UI/WorkbenchCategories/Tools")
			.SetTier(2));



		// Array sized exactly to the catalogue, so RecipeNames[i] always describes
		// RecipeDefinitions[i].
		RecipeNames = new string[RecipeDefinitions.Count];
		for (int i = 0; i < RecipeDefinitions.Count; i++)
		{
			RecipeNames[i] = RecipeDefinitions[i].Generator.GetName();
		}
	}


	/// <summary>
	/// Resets the runtime state when the object is network-instantiated, dropping every Invalidated
	/// subscriber along with the queue, timer and blade speed; the recipe catalogue is kept.
	/// </summary>
	public override void OnNetInstantiate()
	{
		BladeRPM = 0;
		Invalidated = null;
		ItemQueue.Clear();
		TimeTilCompletion = 0;
	}

	/// <summary>
	/// Only the server reacts to storage changes by resending state; on clients this handler does
	/// nothing.
	/// </summary>
	void _storage_Invalidated(Assets.Scripts.Core.IStorable storable, EventArgs e)
	{
		if (uLink.Network.isServer)
		{
			InvalidateServer();
		}
	}

	/// <summary>
	/// Every peer runs the timer and blade speed; the split afterwards decides whether this peer
	/// animates or completes crafting.
	/// </summary>
	public void Update()
	{
		if (TimeTilCompletion > 0)
		{
			TimeTilCompletion -= Time.deltaTime;

			// Starting from 0 this adds 2000 on five frames to reach 10000, then stops; the check
			// is before the add, so a value like 9000 ends at 11000.
			if (BladeRPM < 10000)
				BladeRPM += (2000);
		}
		else
		{

			// Exponential spin-down: 10000 becomes 9000, then 8100, and so on each frame.
			BladeRPM *= .9f;
		}
		if (!uLink.Network.isServer)
		{
			if (!IsLocal)
			{
				// RPM / 60 gives revolutions per second, times 360 degrees: at 10000 RPM and a
				// 0.016 s frame that is 10000 / 60 * 360 * 0.016 = 960 degrees this frame.
				Blade.rotation *= Quaternion.AngleAxis((BladeRPM / 60) * 360 * Time.deltaTime, Vector3.forward);
			}
		}
		else if (TimeTilCompletion < 0 && ItemQueue.Count > 0)
		{
			// Completion fires only once the timer is strictly below zero, and only on the server;
			// clients learn the result through the broadcast CompleteCrafting sends.
			CompleteCrafting();
		}

	}

	/// <summary>
	/// Asks the server for a fresh copy of the state; the server answers with InvalidateServer
	/// without checking authority.
	/// </summary>
	public void ClientRequestUpdate()
	{
		this.RPC("RPCClientRequestUpdate", uLink.RPCMode.Server);
	}

	[uLink.RPC]
	public virtual void RPCClientRequestUpdate(uLink.NetworkMessageInfo info)
	{
		InvalidateServer();
	}

	/// <summary>
	/// Pops the front recipe: generates one result with a random value, puts it into storage or
	/// drops it into the world if storage refuses it, then starts the next item's timer and
	/// broadcasts.
	/// </summary>
	void CompleteCrafting()
	{
		if (ItemQueue.Count < 1)
		{
			return;
		}
		ItemInstance resultingItem = ItemQueue[0].Generator.GenerateItem(UnityEngine.Random.value);

		// Slot 0, no upper limit; a false return means the item did not fit, so it is spawned as a
		// world item instead of being lost.
		if (!_storage.GiveItemServer(resultingItem, 0, int.MaxValue, false))
		{
			GlobalItemManager.SpawnWorldItem(resultingItem, _storage);
		}

		ItemQueue.RemoveAt(0);

		// Only the new front item gets its timer; items behind it wait for their own turn.
		if (ItemQueue.Count > 0)
		{
			BeginCrafting();
		}

		InvalidateServer();
	}

	/// <summary>
	/// Gives back every material of a recipe at its full listed amount, one GiveItem call per
	/// material.
	/// </summary>
	void Refund(Assets.Scripts.Core.IStorable storage, RecipeDefinition recipe)
	{
		for (int i = 0; i < recipe.Materials.Count; i++)
		{
			Singleton<GlobalItemManager>.Instance.GiveItem(recipe.Materials[i].Item, recipe.Materials[i].StackSize, storage);
		}
	}

	/// <summary>
	/// Restarts the timer at the full craft time of the front recipe; callers must ensure the queue
	/// is not empty, or the index access throws.
	/// </summary>
	void BeginCrafting()
	{
		TimeTilCompletion = ItemQueue[0].CraftTime;
	}

	/// <summary>
	/// Refreshes local visuals and listeners first, then asks the server to queue whatever
	/// SelectedRecipeIndex the server currently holds, which is why SetRecipeIndex must have
	/// reached it beforehand.
	/// </summary>
	public void StartCraftingSelected()
	{
		InvalidateClient();
		this.RPC("RPCStartCraftingSelected", uLink.RPCMode.Server);
	}


	/// <summary>
	/// Client-side reaction to new state: toggles particles from the timer on non-local peers, then
	/// raises Invalidated for any UI listeners.
	/// </summary>
	void InvalidateClient()
	{
		if (!IsLocal)
		{

			if (TimeTilCompletion > 0)
			{
				SawDustParticles.Play();
			}
			else
			{
				SawDustParticles.Stop();
			}
		}

		if (Invalidated != null)
		{
			Invalidated();
		}
	}

	/// <summary>
	/// Updates the local value immediately without range checks and sends it to the server, whose
	/// broadcast later overwrites it if it was rejected.
	/// </summary>
	public void SetRecipeIndex(int value)
	{
		SelectedRecipeIndex = value;
		this.RPC("RPCSetRecipeIndex", uLink.RPCMode.Server, value);
	}

	/// <summary>
	/// Refused for players without authority; otherwise the value goes through ChangeRecipe and the
	/// result is broadcast, so an out-of-range index still sends the unchanged server value back to
	/// clients.
	/// </summary>
	[uLink.RPC]
	public virtual void RPCSetRecipeIndex(int value, uLink.NetworkMessageInfo info)
	{
		if (!HasAuthority(info.sender)) { Debug.Log("Client trying to do something its not allowed. 18"); return; }
		ChangeRecipe(value);
		InvalidateServer();
	}

	/// <summary>
	/// Ignores indexes outside 0 to Count - 1, leaving the previous selection in place.
	/// </summary>
	void ChangeRecipe(int value)
	{
		if (value < 0 || RecipeDefinitions.Count <= value)
		{ return; }
		SelectedRecipeIndex = value;


		InvalidateServer();
	}

	/// <summary>
	/// Server entry for queueing the selected recipe. Checks happen in a fixed order: authority,
	/// queue capacity, then materials; any failure alerts the sender and rebroadcasts so the
	/// client's view is corrected.
	/// </summary>
	[uLink.RPC]
	public virtual void RPCStartCraftingSelected(uLink.NetworkMessageInfo info)
	{
		if (!HasAuthority(info.sender)) { Debug.Log("Client trying to do something its not allowed. 18"); return; }
		// With the default limit of 3, a fourth request while three are queued is refused here.
		if (ItemQueue.Count >= QueueLimit)
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Queue Full", info.sender);
			InvalidateServer();
			return;
		}
		// Every material is tested before any is touched, and the &= keeps testing even after one
		// fails; a recipe needing 5 Wood and 5 Flint passes only if storage holds both amounts.
		bool hasMaterails = true;
		RecipeDefinition recipe = RecipeDefinitions[SelectedRecipeIndex];
		for (int i = 0; i < recipe.Materials.Count; i++)
		{
			hasMaterails &= _storage.HasItem(recipe.Materials[i].Item.ItemId, recipe.Materials[i].StackSize);
		}

		if (!hasMaterails)
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Resources", info.sender);
			InvalidateServer();
			return;
		}

		// Runs only after every material passed the check above; the return value of FindItem is
		// not used.
		for (int i = 0; i < recipe.Materials.Count; i++)
		{
			_storage.FindItem(recipe.Materials[i].Item.ItemId, recipe.Materials[i].StackSize);
		}

		ItemQueue.Add(recipe);

		// Only the first item in an empty queue starts its timer here; later additions start when
		// CompleteCrafting or a cancel brings them to the front.
		if (ItemQueue.Count == 1)
			BeginCrafting();

		InvalidateServer();
	}

	/// <summary>
	/// Encodes the queue as recipe indexes in a fixed 50-slot array with -1 marking unused slots,
	/// e.g. a queue of recipes 4 and 7 is sent as 4, 7, -1, -1, and so on. The first argument is
	/// always true, and the target is the owner alone for a local bench or all other peers
	/// otherwise.
	/// </summary>
	void InvalidateServer()
	{
		int[] recipeIndexes = new int[50];
		for (int i = 0; i < ItemQueue.Count; i++)
		{
			recipeIndexes[i] = RecipeDefinitions.IndexOf(ItemQueue[i]);
		}
		for (int i = ItemQueue.Count; i < 50; i++)
		{
			recipeIndexes[i] = -1;
		}
		this.RPC("UpdateStateClient", IsLocal ? uLink.RPCMode.Owner : uLink.RPCMode.Others, true, SelectedRecipeIndex, TimeTilCompletion, recipeIndexes);
	}


	/// <summary>
	/// Applies server state on clients, rebuilding ItemQueue by reading indexes until the first
	/// negative one; the server ignores the call so its own queue is never replaced.
	/// </summary>
	[uLink.RPC]
	public virtual void UpdateStateClient(bool powered, int selectedRecipeIndex, float timeTilCompletion, int[] queue, uLink.NetworkMessageInfo info)
	{
		if (uLink.Network.isServer) return;
		TimeTilCompletion = timeTilCompletion;

		SelectedRecipeIndex = selectedRecipeIndex;

		ItemQueue.Clear();
		for (int i = 0; i < 50; i++)
		{
			if (queue[i] < 0) { break; }
			// Relies on both peers having built the same RecipeDefinitions in the same order.
			ItemQueue.Add(RecipeDefinitions[queue[i]]);
		}

		InvalidateClient();
	}

	/// <summary>
	/// A dead player is refused even if they own the bench; the network owner is allowed; anyone
	/// else needs an IUsable component that accepts their current interaction target.
	/// </summary>
	bool HasAuthority(uLink.NetworkPlayer networkPlayer)
	{
		GameObject playerEntity = GameManager.GetPlayerEntity(networkPlayer);
		PlayerStatManager stats = playerEntity.GetComponent<PlayerStatManager>();

		if (stats.Dead)
		{
			return false;
		}

		if (networkView.owner == networkPlayer)
		{
			return true;
		}

		if (_usable == null)
		{
			Debug.LogError("User trying to get permissions on storage without usable");
			return false;
		}

		return _usable.IsAllowed(stats.InteractServer);
	}
	/// <summary>
	/// No bounds check: an index outside the list throws from the List indexer.
	/// </summary>
	public RecipeDefinition GetRecipeByIndex(int index)
	{
		return RecipeDefinitions[index];
	}
	/// <summary>
	/// Returns generator names in catalogue order for an exact category match; recipes sharing an
	/// item, such as the two Arrow entries, may appear with the same name.
	/// </summary>
	public List<string> GetRecipesByCategory(string category)
	{
		List<string> items = new List<string>();
		for (int s = 0; s < RecipeDefinitions.Count; s++)
		{
			if (RecipeDefinitions[s].Category == category)
			{
				items.Add(RecipeDefinitions[s].Generator.GetName());
			}
		}
		return items;
	}
	/// <summary>
	/// Distinct categories in order of first appearance, which for this catalogue gives Tools,
	/// Materials, Ammo, Weapons, Gear, Hair, Machines.
	/// </summary>
	public List<string> GetCategories()
	{
		List<string> items = new List<string>();
		for (int s = 0; s < RecipeDefinitions.Count; s++)
		{
			if (!items.Contains(RecipeDefinitions[s].Category))
			{
				items.Add(RecipeDefinitions[s].Category);
			}
		}
		return items;
	}
	/// <summary>
	/// Does not stop at the first match, so every recipe whose name equals the text triggers
	/// SetRecipeIndex and its own RPC, and the last matching index ends up selected; no match
	/// leaves the selection unchanged.
	/// </summary>
	public void SetRecipeByString(string recipe)
	{
		for (int s = 0; s < RecipeDefinitions.Count; s++)
		{
			if (RecipeDefinitions[s].Generator.GetName() == recipe)
			{
				SetRecipeIndex(s);
			}
		}

	}

	/// <summary>
	/// Sends a queue position, not a recipe index; position 0 is the item in progress.
	/// </summary>
	public void ClientCancelItem(int item)
	{
		this.RPC("RPCCancelItem", uLink.RPCMode.Server, item);
	}

	/// <summary>
	/// Refunds and removes one queued entry. An out-of-range position changes nothing but still
	/// rebroadcasts so the client's view is corrected.
	/// </summary>
	[uLink.RPC]
	public virtual void RPCCancelItem(int itemIndex, uLink.NetworkMessageInfo info)
	{
		if (!HasAuthority(info.sender)) { Debug.Log("Client trying to do something its not allowed. 18"); return; }
		if (itemIndex < 0 || itemIndex >= ItemQueue.Count) { InvalidateServer(); return; }

		Refund(_storage, ItemQueue[itemIndex]);

		ItemQueue.RemoveAt(itemIndex);
		// Only cancelling the front item restarts the timer: in a queue A, B, C cancelling
		// position 0 starts B from its full craft time, while cancelling position 1 leaves A's
		// remaining time running.
		if (ItemQueue.Count > 0 && itemIndex == 0)
		{
			BeginCrafting();
		}

		InvalidateServer();
	}
}
