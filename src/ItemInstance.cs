using System;
using Assets.Scripts.Core;
using UnityEngine;
using System.Collections.Generic;

//The actual items in the game. There are more allocated ItemInstances than can actually ever exist in the game 
//due to the fact that the game can never have all slots full of more then one item at a time
//This is partly due to the server logic where only one client can have inventory achess at a time
//and partyl due to the unity scripts being events. The net result is a reusable item instance cache to 
//greatly reduce memory footprint of the game
public class ItemInstance
{
	/// <summary>
	/// One accumulator per transition index. Items with more transitions than this would index past
	/// the list.
	/// </summary>
	private const int AccumulatorSlotCount = 40;

	public ItemInstance(IItem item, int stackSize)
	{
		SetData(item, stackSize);
	}

	public ItemInstance()
	{
		
	}

	/// <summary>
	/// Buffers are allocated only once and reused. Accumulators are reset so a reused instance
	/// starts with no progress.
	/// </summary>
	public void SetData(IItem item, int stackSize)
	{
		if(_eventSource == null)
		{
			_eventSource = new EntityEffectSourceData();
			_transitionAccumulatorList = new List<float>( AccumulatorSlotCount );
		}

		StackSize = stackSize;
		Item = item;
		ClearAccumulators();
	}
	
	private void ClearAccumulators()
	{
		_transitionAccumulatorList.Clear();
		for(int i = 0; i < AccumulatorSlotCount; i++)
		{
			_transitionAccumulatorList.Add(0);
		}
	}

	//Accumulates each transition that is satisfied. Is also state sycned
	private List<float> _transitionAccumulatorList;
	//To avoid allocation and cleanup on each event. Should call SetData first
	private EntityEffectSourceData _eventSource;
	public object ItemState;

    //Extra single byte data with no logic to exchange in
    //serialisation for WeaponItem attachments
    public byte AuxData;

	public bool StacksWith(ItemInstance iteminstance)
	{
		return iteminstance.Item.StacksWith(Item);
	}

    public IItem Item { get; set; }

    public int StackSize { get; set; }

	public ItemInstance SplitStack()
	{
		// The new stack takes the rounded-down half. For example, 7 leaves 4 here and returns 3.
		int countSplit = StackSize / 2; //Bags... =/ grr
		ReduceStackSize(countSplit);
		return new ItemInstance(Item, countSplit);
	}
	
	public ItemInstance AddToStack(ItemInstance otherItem)
	{
		// This moves only as much as fits. For example, with max 20, this stack at 15 and the
		// other at 10, this becomes 20 and the other 5 is returned. It returns null when fully
		// absorbed.
		StackSize += otherItem.ReduceStackSize(Item.MaxStackSize - StackSize);
		if(otherItem.StackSize == 0)
			otherItem = null;
		return otherItem;
	}
	
	public int ReduceStackSize(int amount)
	{
		// The amount is clamped to StackSize. A stack that reaches exactly zero is destroyed.
		int trueAmount = Math.Min(amount, StackSize);
		StackSize -= trueAmount;
		if(StackSize == 0)
		{
			GlobalItemManager.DestroyItem(this);
		}
		return trueAmount;
	}
	
	//Should be called from inventory or world item interact.
	public void ApplyEffectTick(IStorable storage, float deltaTime)
	{
		// At most one transition fires per tick. Transitions after it keep their accumulators
		// untouched that tick.
		List<EntityStatResourceTransition> transitions = Item.ResourceTransitions;
		for(int i = 0; i < transitions.Count; i++)
		{
			EntityStats stats = storage.GetEntityStats();
			
			EntityStatResourceTransition transition = transitions[i];
			IEntityFluidEffect fluid = stats.GetFluidEffect(transition.SourceEffectType);
			//This happens when the player has no instance for a fluid effect, such as not being connected if a blood effect is set.
			//Or, due to the server destroying the effect when now required
			if(fluid == null && transition.SourceEffectType != EEntityFluidEffectType.None)
				continue;
			// With no source effect the value is 0, so the range must include 0 for the transition
			// to fire.
			float fluidvalue = transition.SourceEffectType == EEntityFluidEffectType.None ? 0 : fluid.GetValue();
				
			float accumulator = _transitionAccumulatorList[i];
			//Valid to undergo a transition
			if( fluidvalue <= transition.MaxValue && fluidvalue >= transition.MinValue )
			{
				accumulator += deltaTime;

				if( accumulator >= transition.RequiredDuration )
				{
                    //Raise the event only on the logic server. Emulate being from this player
                    if(transition.RaiseOnTransition != null)
                    {
                        _eventSource.EntitySource = stats.gameObject;
                        _eventSource.Location = stats.gameObject.transform.position;
                        _eventSource.Normal = Vector3.forward;

                        stats.HandleEvent(transition.RaiseOnTransition, _eventSource);
                    }


					//There is no forced sync since the amount of remaining effect is intentionally fluid
					int currentSize = StackSize;
					if(transition.DestroySelf)
					{
                        //Deduct stack as normal. Item Transitions when the source destroys are independant of the stack size
                        //Hooray for more boolean algebra
                        ReduceStackSize(transition.TransitionStack ? currentSize : 1);
						// The forced invalidate clears an emptied slot even while sync is
						// suspended.
						storage.Invalidate(true);
					}

					if(transition.ResultItemId != 0)
					{
						IItem item = Singleton<GlobalItemManager>.Instance.GetItem(transition.ResultItemId);
						Singleton<GlobalItemManager>.Instance.GiveItem(item, transition.TransitionStack ? currentSize : 1, storage);
					}

					_transitionAccumulatorList[i] = 0;
					break;
				}
			}
			//Begin easing out of the accumulator
			else if(transition.FallOff > 0 && accumulator > 0)
			{
				// For example, 2 minus a delta of 3 times a FallOff of 0.5 gives 0.5. The result
				// is floored at 0 below.
				accumulator -= deltaTime * transition.FallOff;
			}
			//Easy out of accumulator
			else if(transition.FallOff < 0)
			{
				accumulator = 0;
			}
			
			//Save the local accumulator back to our data structure
			_transitionAccumulatorList[i] = Mathf.Max(0, accumulator);
		}
	}

	//Used when the player has an item in hand, the player throws it and they get the preview
	//model back in a pool
	public void ChangeItem( IItem newItem )
	{
		Item = newItem;
	}
}
