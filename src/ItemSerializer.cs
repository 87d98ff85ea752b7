using uLink;

/// <summary>
/// Writes an item instance as its item id, stack size and aux byte. Id 0 stands for no instance.
/// </summary>
public static class ItemSerializer
{
    public static void WriteItemInstance(BitStream stream, ItemInstance instance)
    {
        if (instance == null || instance.Item == null)
        {
            stream.WriteInt32(0);
            return;
        }
        stream.WriteInt32(instance.Item.ItemId);
        stream.WriteInt32(instance.StackSize);
        stream.WriteByte(instance.AuxData);
    }

    public static ItemInstance ReadItemInstance(BitStream stream)
    {
        int itemId = stream.ReadInt32();
        if (itemId == 0)
        {
            return null;
        }
        ItemInstance instance = new ItemInstance(Singleton<GlobalItemManager>.Instance.GetItem(itemId), stream.ReadInt32());
        instance.AuxData = stream.ReadByte();
        return instance;
    }
}
