/*
 * Mixes non-positional looping ambient sounds. The background loop is a Normalize source created
 * in Awake, and other effects add Overlay sources through CreateAmbientSource and then set their
 * Weight and Enabled. Each Update scales every source's weight by a game-state multiplier and
 * writes the result to its volume. Start picks a random background clip and keeps the ambience
 * silent until the game state changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using uLink;
using Network = uLink.Network;

public class Non3DSoundManager : Singleton<Non3DSoundManager>
{
    public AudioMixerGroup SFXGroup;

    public AudioSource BackgroundAmbientSource;
    /// <summary>
    /// The product of this field and _ambientVolumeMenuMutliplier is the master ambient volume: it
    /// is 1 only in ClientReady and 0 in every other state, Hosting included.
    /// </summary>
    private float _menuVolumeMultiplier = 1;
    private List<WeightedAudioSource> _ambientSources;
    private float _ambientVolumeMenuMutliplier = 1f;

    public override void Awake()
    {
        base.Awake();
        _ambientSources = new List<WeightedAudioSource>
        {
            new WeightedAudioSource(BackgroundAmbientSource, WeightedAudioSource.AmbientBlendType.Normalize, 1f)
        };
    }

    // Use this for initialization
    public void Start()
    {
        BackgroundAmbientSource.clip = Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.AmbientSoundClips);
        BackgroundAmbientSource.Play();
        BackgroundAmbientSource.volume = 0;
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
        ChangeMusic();
        // The multiplier stays 0 until OnGameStateChange reports ClientReady.
        _ambientVolumeMenuMutliplier = 0f;
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientReady)
        {
            _ambientVolumeMenuMutliplier = 1;
        }
        else
        {
            _ambientVolumeMenuMutliplier = 0;
        }

        if (newState == EGameState.Hosting)
        {
            _menuVolumeMultiplier = 0;
        }
        else
        {
            _menuVolumeMultiplier = 1;
        }
    }

    public void ChangeMusic()
    {
    }

    // Update is called once per frame
    public void Update()
    {
        var ambientVolume = _menuVolumeMultiplier*_ambientVolumeMenuMutliplier;

        UpdateAmbient(ambientVolume);
    }

    private void UpdateAmbient(float ambientVolume)
    {
        if (_ambientSources == null)
        {
            return;
        }

        // Enabled Normalize weights add to scaleTotal and enabled Greedy weights add to
        // clampSubtractTotal; Overlay sources count in neither.
        float scaleTotal = 0;
        float clampSubtractTotal = 0;
        for (var i = 0; i < _ambientSources.Count; i++)
        {
            if (!_ambientSources[i].Enabled)
            {
                continue;
            }
            if (_ambientSources[i].Type == WeightedAudioSource.AmbientBlendType.Normalize)
            {
                scaleTotal +=_ambientSources[i].Weight;
            }
            else if (_ambientSources[i].Type == WeightedAudioSource.AmbientBlendType.Greedy)
            {
                clampSubtractTotal += _ambientSources[i].Weight;
            }
        }
        // With no enabled Normalize weight, source 0 (the background) is reset to weight 1, and no
        // volume is written this frame.
        if (Mathf.Approximately(scaleTotal, 0))
        {
            _ambientSources[0].Weight = 1f;
            return;
        }
        for (var i = 0; i < _ambientSources.Count; i++)
        {
            if (!_ambientSources[i].Enabled)
            {
                _ambientSources[i].Weight = 0;
                continue;
            }
        
            if (_ambientSources[i].Type != WeightedAudioSource.AmbientBlendType.Normalize)
            {
                continue;
            }

            var weight = _ambientSources[i].Weight;
            // Normalize weights are written back normalized, minus the Greedy total. Example: a
            // background weight of 1 with a Greedy weight of 0.3 gives 1/1 - 0.3 = 0.7, and the
            // next frame gives 0.7/0.7 - 0.3 = 0.7 again.
            _ambientSources[i].Weight = Mathf.Clamp((weight/scaleTotal)- clampSubtractTotal, 0, 1);
        }

        for (var i = 0; i < _ambientSources.Count; i++)
        {
            // Overlay sources keep their own weight, so a weight of 0.5 plays at half the master
            // volume.
            _ambientSources[i].Source.volume = _ambientSources[i].Weight * ambientVolume;
        }
    }

    public WeightedAudioSource CreateAmbientSource(AudioClip clip)
    {
        // Each call adds a new AudioSource component to this object, which loops on the SFX group
        // with no doppler and no 3D. It starts playing silently as an Overlay at weight 0, and the
        // returned handle is what RemoveAmbientSource takes.
        var source = gameObject.AddComponent<AudioSource>();

        source.clip = clip;
        source.loop = true;
        source.volume = 0f;
        source.Play();
        source.dopplerLevel = 0f;
        source.spatialBlend = 0f;

        source.outputAudioMixerGroup = SFXGroup;
        var item = new WeightedAudioSource(source, WeightedAudioSource.AmbientBlendType.Overlay, 0f);
        _ambientSources.Add(item);

        return item;
    }

    public void RemoveAmbientSource(WeightedAudioSource source)
    {
        _ambientSources.Remove(source);
        if (source.Source != null)
        {
            Destroy(source.Source);
        }
    }
}
