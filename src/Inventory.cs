/*
 * Holds the ordered items a creature carries. The list is created on the first add and set back to
 * null when the last item leaves, so GetCount and the other methods treat null as empty. AddItem
 * and RemoveItem keep each item's parentInventory back-link in step with its membership.
 */
using System;
using System.Collections.Generic;

public class Inventory
{
	public List<Item> items;
	public Creature parentCreature;
	
	public bool AddItem(Item i)
	{
		if(items == null)
		{
			items = new List<Item>();
		}
		
		items.Add(i);
		i.parentInventory = this;
		
		return true;
	}
	
	public void RemoveItem(Item i)
	{
		if(items == null || !items.Contains(i))
		{
			return;
		}
		
		// The creature is notified while the item still points at this inventory.
		if(parentCreature != null) 
			parentCreature.NotifyItemRemove(i);
		
		i.parentInventory = null;
		
		items.Remove(i);
		if(items.Count == 0)
		{
			items = null;
		}
	}
	
	public void SaveItems()
	{
		if(items == null)
			return;
		
		foreach(Item i in items)
		{
			// Stamps every carried item's save record with the owning creature's current tile.
			i.saveData.UpdateTile(parentCreature.parentTile);
		}
	}
	
	/// <summary>
	/// An item not yet present is added first and then moved to index 0.
	/// </summary>
	public void MakeFirst(Item i)
	{
		if(items == null || !items.Contains(i))
		{
			AddItem(i);
		}
		
		items.Remove(i);
		items.Insert(0, i);
	}
	
	public void MakeLast(Item i)
	{
		if(items == null || !items.Contains(i))
		{
			AddItem(i);
			return;
		}
		
		items.Remove(i);
		items.Add(i);
	}
	
	public int GetCount()
	{
		if(items == null)
			return 0;
		return items.Count;
	}
}
