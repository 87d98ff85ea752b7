using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Client-side look of a vehicle. ApplyPaint paints it again from the paint items now in its
/// storage.
/// </summary>
public class VehicleClientSimple : MonoBehaviour
{
    public void ApplyPaint()
    {
        var manager = GetComponent<VehicleAttachmentManager>();
        var storage = gameObject.GetComponentByInterface<IStorable>();
        if (manager == null || storage == null)
        {
            return;
        }
        for (int i = 0; i < storage.Capacity; i++)
        {
            var item = storage.GetSlot(i);
            if (item != null && item.Item is PaintItem)
            {
                manager.SetPaintColorSlot(((PaintItem)item.Item).GetColor(), i);
            }
        }
    }
}
