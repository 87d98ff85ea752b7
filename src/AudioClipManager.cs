using System;
using System.Collections.Generic;
using UnityEngine.Audio;
using uLink;
using UnityEngine;
using Network = uLink.Network;

#if DUPLICATE_OF_CORE_TYPE
/// <summary>
/// Values are sent over RPC cast to byte, so their order must match on both ends and stay below
/// 256.
/// </summary>
public enum ESoundGroupType
{
    ArrowHit, AutoBulletHit,

    SoftFall, PlayerOuch, PlayerHungry, PlayerWellFed,

    GunBoltPushforward, GunBoltPullback, GunClipHit, GunClipInsert, GunHandleImpact,

    CricketAmbientSounds, GeigerLoop, PoisonHiss, GeigerLoopHalf, AmbientSoundClips,

    BuildPlacement, InventoryOpen, InventoryClose, UIClick
}
#endif

/// <summary>
/// With Copy set, this material reuses the clips of CopyFromMaterial.
/// </summary>
[Serializable]
public class MaterialSoundConfig
{
    public EMaterialType Material;
    public AudioClip[] ImpactSounds;
    public AudioClip[] ImpactSoundMined;
    public bool Copy;
    public EMaterialType CopyFromMaterial;
}

[Serializable]
public class SoundGroupConfig
{
    public ESoundGroupType SoundType;
    public AudioClip[] Sounds;
    public float VolumeMultiplier = 1;
}

public class AudioClipManager : Singleton<AudioClipManager>
{
    public Dictionary<ESoundGroupType, SoundGroupConfig> SoundGroupMap;
    public SoundGroupConfig[] SoundGroups;

    public AudioMixerGroup DefaultMixerGroup;
    public AudioClip[][] FootstepSounds;

    public AudioClip[] GrassFootsteps;
    public AudioClip[] RockFootsteps;
    public AudioClip[] SnowFootsteps;
    public AudioClip[] WoodFootsteps;
    public AudioClip[] DirtFootsteps;
    public MaterialSoundConfig[] MaterialSounds;

    public AudioClip[] WoodMeleHit;
    public AudioClip[] RockMeleHit;
    public AudioClip[] AutoBulletHitClips;
    public AudioClip[] BuildPlacementClips;
    public AudioClip[] UIClickClips;

    private AudioClip[][] _materialSoundConfig;
    private AudioClip[][] _materialSoundConfigMined;

    public override void Awake()
    {
        base.Awake();
        // Tables are indexed by the material's int value and sized by the number of values, which
        // assumes the values run 0 to n-1; materials not assigned here stay null.
        FootstepSounds = new AudioClip[Enum.GetValues(typeof (EMaterialType)).Length][];
        FootstepSounds[(int) EMaterialType.Grass] = GrassFootsteps;
        FootstepSounds[(int) EMaterialType.Wood] = WoodFootsteps;
        FootstepSounds[(int) EMaterialType.Snow] = SnowFootsteps;
        FootstepSounds[(int) EMaterialType.Stone] = RockFootsteps;
        FootstepSounds[(int) EMaterialType.Dirt] = DirtFootsteps;

        _materialSoundConfig = new AudioClip[Enum.GetValues(typeof (EMaterialType)).Length][];
        _materialSoundConfigMined = new AudioClip[Enum.GetValues(typeof (EMaterialType)).Length][];
        foreach (var soundConfig in MaterialSounds)
        {
            _materialSoundConfig[(int) soundConfig.Material] = soundConfig.ImpactSounds;
            // A null mined list falls back to the normal impact clips; an empty array is not null
            // and is handled in GetMeleImpactSound.
            _materialSoundConfigMined[(int) soundConfig.Material] = soundConfig.ImpactSoundMined ?? soundConfig.ImpactSounds;
        }

        // Copies run in a second pass so a source listed later is already filled; copying from an
        // entry that is itself a copy depends on list order.
        foreach (var soundConfig in MaterialSounds)
        {
            if (soundConfig.Copy)
            {
                _materialSoundConfig[(int) soundConfig.Material] = _materialSoundConfig[(int) soundConfig.CopyFromMaterial];
                _materialSoundConfigMined[(int) soundConfig.Material] = _materialSoundConfigMined[(int) soundConfig.CopyFromMaterial];
            }
        }

        SoundGroupMap = new Dictionary<ESoundGroupType, SoundGroupConfig>(new ESoundGroupTypeComparer());
        foreach (var groupConfig in SoundGroups)
        {
            // If two groups share a SoundType, the later one wins.
            SoundGroupMap[groupConfig.SoundType] = groupConfig;
        }
    }

    /// <summary>
    /// Returns null and logs a warning for an unknown group; a known group's Sounds needs at least
    /// one clip.
    /// </summary>
    public AudioClip GetRandomClipFromGroup(ESoundGroupType group)
    {
        SoundGroupConfig groupConfig;
        if (!SoundGroupMap.TryGetValue(group, out groupConfig))
        {
            Debug.LogWarning("Could not find sound group " + group);
            return null;
        }

        return groupConfig.Sounds[UnityEngine.Random.Range(0, groupConfig.Sounds.Length)];
    }

    public AudioClip GetRandomFootstepSound(EMaterialType type)
    {
        var collection = FootstepSounds[(int) type];
        if (collection == null)
        {
            return null;
        }
        // The integer Random.Range excludes its upper bound, so every index is valid.
        return collection[UnityEngine.Random.Range(0, collection.Length)];
    }

    public AudioClip GetMeleImpactSound(EMaterialType type, bool goodHit = false)
    {
        // Falls back to the Default material's normal clips when the type has no entry, and to the
        // type's normal clips when the chosen list is empty.
        var collection = goodHit ? _materialSoundConfigMined : _materialSoundConfig;
        var clipSelection = collection[(int) type] ?? _materialSoundConfig[(int) EMaterialType.Default];

        if (clipSelection.Length == 0)
        {
            clipSelection = _materialSoundConfig[(int) type];
        }
        
        if (clipSelection == null || clipSelection.Length == 0)
        {
            return null;
        }
        return clipSelection[UnityEngine.Random.Range(0, clipSelection.Length)];
    }

    /// <summary>
    /// Plays a one-shot at a position on a pooled source; does nothing on the server or when no
    /// clip is found.
    /// </summary>
    public void PlayClipFromPool(ESoundGroupType type, Vector3 position, float volumeScale = 1, AudioMixerGroup group = null)
    {
        var clip = GetRandomClipFromGroup(type);
        if (clip == null)
        {
            return;
        }

        if (Network.isServer)
        {
            return;
        }
        var pooled = Singleton<GameObjectPool>.Instance.GetPooledObject(EPooledObjectType.PooledAudioSource);
        pooled.transform.position = position;
        pooled.SetActive(true);
        var source = pooled.GetComponent<AudioSource>();
        source.outputAudioMixerGroup = group ?? DefaultMixerGroup;

        source.PlayOneShot(clip, volumeScale);
        // The pooled object is released 0.3 s after the clip ends.
        pooled.GetComponent<PooledAudioSource>().DestroyAfterTime = Time.time + clip.length +0.3f;
    }

    public void PlayClipFromPool(AudioClip clip, Vector3 position, float volumeScale = 1, AudioMixerGroup group = null)
    {
        if (clip == null)
        {
            return;
        }
        if (Network.isServer)
        {
            return;
        }
        var pooled = Singleton<GameObjectPool>.Instance.GetPooledObject(EPooledObjectType.PooledAudioSource);
        pooled.transform.position = position;
        pooled.SetActive(true);
        var source = pooled.GetComponent<AudioSource>();
        source.outputAudioMixerGroup = group ?? DefaultMixerGroup;

        source.PlayOneShot(clip, volumeScale);
        pooled.GetComponent<PooledAudioSource>().DestroyAfterTime = Time.time + clip.length +0.3f;
    }
}
