/*
 * Builds the whole item catalogue in one list; each entry is a chained builder whose id is the
 * code's integer value. Small factories set what each group shares: Key and the icon name come
 * from the code, Fuel sets the stack and burn figures, and Burns makes a heat transition. Gun adds
 * the two hit effects with ammo and sound, Hit makes a single -25 effect, and Gear sets the shared
 * ground prefab with the slot. Each call creates fresh item and effect objects.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

/// <summary>
/// The static item catalogue: one item per EItemCode, with name key "Items/" + code and the code
/// as icon name. Materials, ammunition, fuels and coolant stack to the 255 maximum.
/// </summary>
public static class StaticItemBuilder
{
    /// <summary>
    /// Stack size of every stackable entry, the consumable included.
    /// </summary>
    private const int FullStack = 255;

    public static IEnumerable<IItem> BuildStaticItems()
    {
        List<IItem> items = new List<IItem>();

        // Arrow, Bullet and ShotgunShell are listed here as plain resources and are named again
        // below as the guns' ammunition.
        EItemCode[] resources =
        {
            EItemCode.Stone, EItemCode.Flint, EItemCode.Clay, EItemCode.Lime, EItemCode.Amber,
            EItemCode.Magnet, EItemCode.Ash, EItemCode.ShapedIron, EItemCode.ShapedMetal2, EItemCode.ShapedMetal3,
            EItemCode.ShapedMetal4, EItemCode.Leather, EItemCode.AnimalFat, EItemCode.AnimalTendon, EItemCode.ArcticPelt,
            EItemCode.SasquachPelt, EItemCode.Feather1, EItemCode.Feather2, EItemCode.WoodPlank, EItemCode.WeakString,
            EItemCode.StrongString, EItemCode.DetonatorCap, EItemCode.Arrow, EItemCode.Bullet, EItemCode.ShotgunShell
        };
        // The icon name is the enum name, and the name key is Key(code), for example Items/Stone.
        foreach (EItemCode code in resources)
            items.Add(new ResourceItem((int)code, Key(code), code.ToString()).StackSize(FullStack));
        // Limestone kept in a furnace's heat burns to lime.
        items.Add(new ResourceItem((int)EItemCode.LimeStone, Key(EItemCode.LimeStone), "LimeStone").StackSize(FullStack).AddResourceTransition(Burns(500f, EItemCode.Lime)));

        // Burn speed is items per second, so wood lasts 5 s in a fire; temperatures in degrees.
        items.Add(Fuel(EItemCode.Wood, 0.2f, 300f).AddResourceTransition(Burns(200f, EItemCode.Ash)));
        // In the same units, coal lasts 10 s per item at 500 and gasoline lasts 2 s at 700.
        items.Add(Fuel(EItemCode.Coal, 0.1f, 500f));
        items.Add(Fuel(EItemCode.Gasoline, 0.5f, 700f));
        // The coolant figures go straight to its setters: speed 0.05 and temperature -20, below
        // zero unlike every fuel.
        items.Add(new CoolantItem((int)EItemCode.CrudeCoolant, Key(EItemCode.CrudeCoolant), "CrudeCoolant").StackSize(FullStack).SetCoolantSpeed(0.05f).SetCoolantTemp(-20f));
        // Its one effect adds 5 to Health through AddValuePure, where weapon hits use
        // AddValueWithMods.
        items.Add(new ConsumableItem((int)EItemCode.MouldyOwrong, Key(EItemCode.MouldyOwrong), "MouldyOwrong").StackSize(FullStack)
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Health, EEntityEffectFluidModifierType.AddValuePure, 5f)));

        // Pickaxes carry only a MineHealth hit and no Damage effect.
        foreach (EItemCode code in new[] { EItemCode.StonePickaxe, EItemCode.IronPick, EItemCode.QualityIronPick, EItemCode.MondiniumPick, EItemCode.SteelPick })
            items.Add(new MeleeWeaponItem((int)code, Key(code), code.ToString()).AddEffect(Hit(EEntityFluidEffectType.MineHealth)));
        // Spears get the same pair of hits that Gun gives firearms.
        foreach (EItemCode code in new[] { EItemCode.Spear, EItemCode.SpearGreen, EItemCode.SpearIce, EItemCode.SpearMolten })
            items.Add(new SpearItem((int)code, Key(code), code.ToString()).AddEffect(Hit(EEntityFluidEffectType.Damage)).AddEffect(Hit(EEntityFluidEffectType.PlayerToCreatureDamage)));
        // An axe works on a tree's wood, the fir's MineHealth pool.
        foreach (EItemCode code in new[] { EItemCode.StoneHatchet, EItemCode.IronAxe, EItemCode.GoldAxe })
            items.Add(new MeleeWeaponItem((int)code, Key(code), code.ToString()).AddEffect(Hit(EEntityFluidEffectType.MineHealth)));

        // Bows go through Gun like firearms, fire Arrow, and are the only entries given a
        // projectile prefab.
        foreach (EItemCode code in new[] { EItemCode.Bow, EItemCode.PowerBow, EItemCode.PowerBow2 })
            items.Add(Gun(new BowItem((int)code, Key(code), code.ToString()), EItemCode.Arrow, ESoundGroupType.BowFire).ProjectilePrefab("ArrowProjectile"));
        // The item class sets the fire behaviour: plain GunItem for the bolt action and the semi
        // rifle, AutomaticGunItem for the assault rifle and ShotgunItem for the shotgun. Both
        // rifles share one sound group.
        items.Add(Gun(new GunItem((int)EItemCode.BoltAction, Key(EItemCode.BoltAction), "BoltAction"), EItemCode.Bullet, ESoundGroupType.BoltActionFire));
        items.Add(Gun(new GunItem((int)EItemCode.AssaultRifleSemi, Key(EItemCode.AssaultRifleSemi), "AssaultRifleSemi"), EItemCode.Bullet, ESoundGroupType.AssaultRifleFire));
        items.Add(Gun(new AutomaticGunItem((int)EItemCode.AssaultRifle, Key(EItemCode.AssaultRifle), "AssaultRifle"), EItemCode.Bullet, ESoundGroupType.AssaultRifleFire));
        items.Add(Gun(new ShotgunItem((int)EItemCode.Shotgun, Key(EItemCode.Shotgun), "Shotgun"), EItemCode.ShotgunShell, ESoundGroupType.ShotgunFire));

        // The figures of the charge that goes off: 50 damage within 10 m.
        foreach (EItemCode code in new[] { EItemCode.Dynamite, EItemCode.C4Explosive })
            items.Add(new ExplosiveItem((int)code, Key(code), code.ToString()).SetDamage(50f).SetRange(10f).AddTooltipPanel(EToolTipPanel.Damage).SetWorldItem(code.ToString()));

        // The hammer gets no SpecificPrefab, unlike the placeables below.
        items.Add(new ConstructionItem((int)EItemCode.ConstructionHammer, Key(EItemCode.ConstructionHammer), "ConstructionHammer"));
        EItemCode[] placeables =
        {
            EItemCode.OwnershipStake, EItemCode.Workbench, EItemCode.Campfire, EItemCode.FirePit, EItemCode.StorageLocker,
            EItemCode.Blastfurnace, EItemCode.Fridge, EItemCode.AutomaticDrill
        };
        // The prefab name is the code plus a suffix, for example WorkbenchConstructionItem.
        foreach (EItemCode code in placeables)
            items.Add(new ConstructionItem((int)code, Key(code), code.ToString()).SpecificPrefab(code + "ConstructionItem"));
        // Beacon is the only TemplateItem.
        items.Add(new TemplateItem((int)EItemCode.Beacon, Key(EItemCode.Beacon), "Beacon"));

        // The backpack opens the storage slots past the player's base capacity while worn.
        items.Add(Gear(EItemCode.BackPack, ESlotType.BackpackSlot).MeshAttachment(ECharacterMeshAttachment.Backpack)
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.StorageCapacity, EEntityEffectFluidModifierType.AddValuePure, 25f)));
        // CheapoPants and GenericPants use the same mesh piece and differ only by code.
        items.Add(Gear(EItemCode.CheapoPants, ESlotType.LegSlot).BodyPartItem(ECharacterMeshBodyPart.LongLegs, ECharacterMeshBodyPartItem.GenericPants));
        items.Add(Gear(EItemCode.GenericPants, ESlotType.LegSlot).BodyPartItem(ECharacterMeshBodyPart.LongLegs, ECharacterMeshBodyPartItem.GenericPants));
        items.Add(Gear(EItemCode.ShittyTshirt, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.TShirt));
        EItemCode[] tShirts = { EItemCode.TShirt, EItemCode.TShirt2, EItemCode.TShirt3, EItemCode.TShirt4, EItemCode.TShirt5 };
        // The material variant is the array index, from TShirt at 0 to TShirt5 at 4; ShittyTshirt
        // above keeps the default.
        for (int i = 0; i < tShirts.Length; i++)
            items.Add(Gear(tShirts[i], ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.TShirt).MaterialVariant(i));
        items.Add(Gear(EItemCode.GenericTorso, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.GenericTorso));
        items.Add(Gear(EItemCode.LongShirt, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.LongShirt));
        items.Add(Gear(EItemCode.FlannelShirt, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.FlannelShirt));
        items.Add(Gear(EItemCode.Singlet, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.Singlet));
        // Coloured versions reuse the base piece with variant 1.
        items.Add(Gear(EItemCode.SingletBlue, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.Singlet).MaterialVariant(1));
        items.Add(Gear(EItemCode.WinterJacket, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.WinterJacket));
        items.Add(Gear(EItemCode.WinterJacketRed, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.WinterJacket).MaterialVariant(1));
        // Boots take the HighFeet part and sneakers the LowFeet part, both in FeetSlot.
        items.Add(Gear(EItemCode.GenericBoots, ESlotType.FeetSlot).BodyPartItem(ECharacterMeshBodyPart.HighFeet, ECharacterMeshBodyPartItem.GenericBoots));
        items.Add(Gear(EItemCode.Sneakers, ESlotType.FeetSlot).BodyPartItem(ECharacterMeshBodyPart.LowFeet, ECharacterMeshBodyPartItem.Sneakers));
        items.Add(Gear(EItemCode.Sneakers2, ESlotType.FeetSlot).BodyPartItem(ECharacterMeshBodyPart.LowFeet, ECharacterMeshBodyPartItem.Sneakers).MaterialVariant(1));
        EItemCode[] beanies = { EItemCode.Beanie, EItemCode.BluBeanie, EItemCode.OrangeBeanie };
        // Beanie is variant 0, BluBeanie 1 and OrangeBeanie 2.
        for (int i = 0; i < beanies.Length; i++)
            items.Add(Gear(beanies[i], ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.Beanie).MaterialVariant(i));
        items.Add(Gear(EItemCode.StackHat, ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.StackHat));
        items.Add(Gear(EItemCode.AussieHat, ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.AussieHat));
        items.Add(Gear(EItemCode.Mullet, ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.Mullet));
        EItemCode[] emoHair = { EItemCode.EmoHair, EItemCode.Hair2, EItemCode.Hair3 };
        // Hair pieces use the HeadSlot like the hats: EmoHair is variant 0, Hair2 1 and Hair3 2.
        for (int i = 0; i < emoHair.Length; i++)
            items.Add(Gear(emoHair[i], ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.EmoHair).MaterialVariant(i));
        // The medium armour set fills the head, body, hands, legs and feet slots.
        items.Add(Gear(EItemCode.MediumArmorHelmet, ESlotType.HeadSlot).BodyPartItem(ECharacterMeshBodyPart.Head, ECharacterMeshBodyPartItem.MediumArmourHelmet));
        items.Add(Gear(EItemCode.MediumArmorJacket, ESlotType.BodySlot).BodyPartItem(ECharacterMeshBodyPart.Torso, ECharacterMeshBodyPartItem.MediumArmourTorso));
        items.Add(Gear(EItemCode.MediumArmorGloves, ESlotType.HandsSlot).BodyPartItem(ECharacterMeshBodyPart.Hands, ECharacterMeshBodyPartItem.MediumArmourHands));
        items.Add(Gear(EItemCode.MediumArmorPants, ESlotType.LegSlot).BodyPartItem(ECharacterMeshBodyPart.LongLegs, ECharacterMeshBodyPartItem.MediumArmourPants));
        items.Add(Gear(EItemCode.MediumArmorBoots, ESlotType.FeetSlot).BodyPartItem(ECharacterMeshBodyPart.HighFeet, ECharacterMeshBodyPartItem.MediumArmourBoots));

        // Vehicle parts for the vehicles' restricted slots.
        items.Add(new VehicleAttachmentEngineItem((int)EItemCode.RoachEngine, Key(EItemCode.RoachEngine), "RoachEngine").SlotType(ESlotType.Engine)
            .MeshAttachment(EVehicleAttachment.Engine).AddEffect(new EntityEffectFluid(EEntityFluidEffectType.EnginePower, EEntityEffectFluidModifierType.Continuous, 1500f))
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.FuelConsumption, EEntityEffectFluidModifierType.Continuous, 50f)));
        // Three gears and a continuous top speed of 15.
        items.Add(new VehicleAttachmentGearBoxItem((int)EItemCode.RoachGearbox, Key(EItemCode.RoachGearbox), "RoachGearbox").SlotType(ESlotType.Gearbox)
            .MeshAttachment(EVehicleAttachment.Gearbox).GearCount(3)
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.TopSpeed, EEntityEffectFluidModifierType.Continuous, 15f)));
        // A traction of 120 is the motor's full grip; the turn speed is in degrees a second.
        items.Add(new VehicleAttachmentSuspensionItem((int)EItemCode.RoachSuspension, Key(EItemCode.RoachSuspension), "RoachSuspension").SlotType(ESlotType.Suspension)
            .Stiffness(20000f).DampRate(2000f).Distance(0.3f)
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Traction, EEntityEffectFluidModifierType.Continuous, 120f))
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.TurnSpeed, EEntityEffectFluidModifierType.Continuous, 45f)));
        // Paint for the vehicles' paint slot and a mask for the roach's.
        items.Add(new PaintItem((int)EItemCode.RedPaint, Key(EItemCode.RedPaint), "RedPaint", "WorldItem").Color(UnityEngine.Color.red));
        // The mask name is RoachStripes; the mask and the paint share the WorldItem ground prefab.
        items.Add(new PaintMaskItem((int)EItemCode.RoachStripesMask, Key(EItemCode.RoachStripesMask), "RoachStripesMask", "WorldItem").Mask("RoachStripes"));

        // Returned in insertion order; ids are unique only as far as the codes above are.
        return items;
    }

    private static string Key(EItemCode code)
    {
        // Example: EItemCode.Stone gives Items/Stone.
        return "Items/" + code;
    }

    private static FuelItem Fuel(EItemCode code, float burnSpeed, float burnTemperature)
    {
        // No transition is added here; wood attaches its ash transition itself.
        return new FuelItem((int)code, Key(code), code.ToString()).StackSize(FullStack).SetBurnSpeed(burnSpeed).SetBurnTemp(burnTemperature);
    }

    /// <summary>
    /// Turns into the result after 30 s in storage at or above the temperature.
    /// </summary>
    private static EntityStatResourceTransition Burns(float temperature, EItemCode result)
    {
        // Wood's threshold of 200 sits below its own burn temperature of 300, while limestone's
        // 500 equals coal's burn temperature.
        return new EntityStatResourceTransition { SourceEffectType = EEntityFluidEffectType.BodyTemperature, MinValue = temperature, RequiredDuration = 30f, ResultItemId = (int)result };
    }

    private static GunItem Gun(GunItem gun, EItemCode ammo, ESoundGroupType fireSound)
    {
        // Adds to and returns the same instance, so the caller's object carries the effects.
        gun.AddEffect(Hit(EEntityFluidEffectType.Damage)).AddEffect(Hit(EEntityFluidEffectType.PlayerToCreatureDamage));
        return gun.SetAmmoType(ammo).SetFireSoundGroup(fireSound);
    }

    // The catalogue's hit figures are not in the code: one plain figure takes 25 from what a hit works on.
    // Weapons hit through Damage, the stat players, machines, plants, resource nodes and the Roach
    // take (the tooltip shows it), and through PlayerToCreatureDamage, the route a creature's body,
    // head and heart hits take; a player's stats cancel a weapon's PlayerToCreatureDamage hit.
    private static EntityEffectFluid Hit(EEntityFluidEffectType type)
    {
        // A new effect object is made per call, so no two items share one.
        return new EntityEffectFluid(type, EEntityEffectFluidModifierType.AddValueWithMods, -25f);
    }

    private static GearItem Gear(EItemCode code, ESlotType slot)
    {
        // Every gear item uses the WorldItem ground prefab; its appearance comes from the chained
        // calls.
        return new GearItem((int)code, Key(code), code.ToString(), "WorldItem").SlotType(slot);
    }
}
