using System;
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Shows and hides a vehicle's part meshes (RegisterVehicleMesh children, registered in Awake) and
/// paints them. A default mesh shows in its slot while no other part shows there. Paint goes to
/// per-vehicle copies of the paintable materials: channel i is the colour "_PaintColor{i}", and
/// PaintSlots[i] is the storage slot whose paint item sets it.
/// </summary>
public class VehicleAttachmentManager : MonoBehaviour, IPaintableMeshManager
{
    private struct RegisteredMesh
    {
        public RegisterVehicleMesh Mesh;
        public EVehicleAttachment Attachment;
        public int Slot;
        public bool IsDefault;
    }

    public int[] PaintSlots = new int[0];
    public Color DefaultPaintColor = Color.white;
    public string DefaultMask = string.Empty;

    private readonly List<RegisteredMesh> _meshes = new List<RegisteredMesh>();
    private readonly Dictionary<Material, Material> _paintMaterials = new Dictionary<Material, Material>();

    private void Awake()
    {
        foreach (var mesh in GetComponentsInChildren<RegisterVehicleMesh>(true))
        {
            mesh.Register(this);
        }
        foreach (var registered in _meshes)
        {
            if (registered.IsDefault)
            {
                SetVisible(registered.Mesh, true);
            }
        }
    }

    /// <summary>
    /// One copy per shared material, so painting this vehicle leaves the others alone.
    /// </summary>
    public Material RegisterPaintableMaterial(Material sharedMaterial)
    {
        if (sharedMaterial == null)
        {
            return null;
        }
        Material instance;
        if (!_paintMaterials.TryGetValue(sharedMaterial, out instance))
        {
            instance = new Material(sharedMaterial);
            _paintMaterials[sharedMaterial] = instance;
        }
        return instance;
    }

    public void RegisterMeshAttachment(RegisterVehicleMesh mesh, EVehicleAttachment attachment, int slotMapping, bool isDefault)
    {
        _meshes.Add(new RegisteredMesh { Mesh = mesh, Attachment = attachment, Slot = slotMapping, IsDefault = isDefault });
    }

    /// <summary>
    /// Meshes registered for slot -1 follow their attachment in every slot.
    /// </summary>
    public void SetAttachmentVisible(EVehicleAttachment attachment, bool visible, int slot)
    {
        if (attachment == EVehicleAttachment.None)
        {
            return;
        }
        foreach (var registered in _meshes)
        {
            if (registered.Attachment == attachment && (registered.Slot == slot || registered.Slot == -1))
            {
                SetVisible(registered.Mesh, visible);
            }
            else if (registered.IsDefault && registered.Slot == slot)
            {
                SetVisible(registered.Mesh, !visible);
            }
        }
    }

    /// <summary>
    /// A suspension part acts on every wheel, whatever its slot.
    /// </summary>
    public SuspensionGroupMapping GetSuspensionGroupMapping(int slot)
    {
        var motor = GetComponent<VehicleMotor4Wheel>();
        var all = new SuspensionGroupMapping { WheelIndexList = new int[motor != null ? motor.WheelArray.Length : 0] };
        for (int i = 0; i < all.WheelIndexList.Length; i++)
        {
            all.WheelIndexList[i] = i;
        }
        return all;
    }

    public void SetPaintColor(Color color, int channel)
    {
        foreach (var material in _paintMaterials.Values)
        {
            material.SetColor("_PaintColor" + channel, color);
        }
    }

    public void SetPaintColorSlot(Color color, int slot)
    {
        SetPaintColor(color, Math.Max(0, Array.IndexOf(PaintSlots, slot)));
    }

    public void SetPaintColorSlotDefault(int slot)
    {
        SetPaintColorSlot(DefaultPaintColor, slot);
    }

    public void SetMask(string maskName)
    {
        var mask = Resources.Load<Texture>(maskName);
        foreach (var material in _paintMaterials.Values)
        {
            material.SetTexture("_PaintMask", mask);
        }
    }

    public void SetDefaultMask()
    {
        SetMask(DefaultMask);
    }

    private static void SetVisible(RegisterVehicleMesh mesh, bool visible)
    {
        foreach (var renderer in mesh.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = visible;
        }
    }
}
