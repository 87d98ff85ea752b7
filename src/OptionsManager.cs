/*
 * Loads player options from PlayerPrefs, applies them to Unity quality, screen, localization and
 * input settings, and saves them back. Start loads the stored values, falling back to
 * GetDefaultOptionsConfiguration, which also raises OnInvalidated, and then commits them to prefs
 * and the audio mixer. SetNewConfiguration replaces the current options, commits them and raises
 * OnInvalidated again. The OnInvalidated listener added in Awake applies graphics, resolution and
 * language, and a language change clears ControlMappingQuery through OnLanguageChanged. Awake has
 * to run before Start so that the event and the query exist when loading triggers them.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using Rewired;

public class OptionsManager : Singleton<OptionsManager>
{
	public delegate void OnLanguageChangedEvent(string lang);
	
	/// <summary>
	/// LoadFromPrefs writes this field directly through its out parameter, and SetNewConfiguration
	/// replaces it.
	/// </summary>
	private OptionsConfiguration _currentOptions;
	public ControlMappingQuery ControlMappingQuery;
	public OptionsConfiguration CurrentOptions { get { return this._currentOptions; } }

	public AudioMixer Mixer;

	/// <summary>
	/// Invalidated raises this event with the current options, and the listener added in Awake
	/// applies them to the engine.
	/// </summary>
	public ConfigurationAction OnInvalidated;
	/// <summary>
	/// Raised with the new language before LocalizationManager switches to it; Awake subscribes
	/// ControlMappingQuery.Clear to it.
	/// </summary>
	public OnLanguageChangedEvent OnLanguageChanged;
	
	public override void Awake()
	{
		// The event and the query are created here, before Start loads prefs and invokes them.
		base.Awake();
		this.OnInvalidated = new ConfigurationAction();
		this.OnInvalidated.AddListener((newOptions) => OnOptionsInvalidated(newOptions));
		
		this.ControlMappingQuery = new ControlMappingQuery();
		this.OnLanguageChanged += this.ControlMappingQuery.Clear;
	}
	
	private void OnOptionsInvalidated(OptionsConfiguration newOptions)
	{	
		// The shadow resolution option doubles as a quality level index, so it must name a valid
		// level. The assignments that follow then override parts of that level.
		QualitySettings.SetQualityLevel(newOptions.Graphics.ShadowResolution); 
		
		QualitySettings.anisotropicFiltering = newOptions.Graphics.AnistropicFiltering ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Disable;
		// The option counts from 1, so the default of 1 becomes 0 queued frames.
		QualitySettings.maxQueuedFrames = newOptions.Graphics.MaxQueuedFrames - 1;
		// The option steps in twos: 0 gives 0 cascades, 1 gives 2, and the default 2 gives 4.
		QualitySettings.shadowCascades = newOptions.Graphics.ShadowCascades * 2;
		QualitySettings.shadowDistance = newOptions.Graphics.ShadowDistance;
		// 0 selects CloseFit; any other value selects StableFit.
		QualitySettings.shadowProjection = newOptions.Graphics.ShadowProjection == 0 ? ShadowProjection.CloseFit : ShadowProjection.StableFit; 
	
		// GetResolution clamps the index, so the default of -1 lands on the last filtered entry.
		var resolution = GetResolution(newOptions.Graphics.Resolution);
		this.SetResolution(resolution, newOptions.Graphics.Fullscreen);
		
		// 0 means four bones, 1 means two, and any other value means one.
		switch(newOptions.Graphics.MaxBlendWeights)
		{
			case 0:
				QualitySettings.blendWeights = BlendWeights.FourBones;
				break;
			case 1:
				QualitySettings.blendWeights = BlendWeights.TwoBones;
				break;
			default:
				QualitySettings.blendWeights = BlendWeights.OneBone;
				break;
		}	
		
		QualitySettings.realtimeReflectionProbes = newOptions.Graphics.RealtimeReflectionProbes;
		QualitySettings.softParticles = newOptions.Graphics.SoftParticles;
		QualitySettings.masterTextureLimit = newOptions.Graphics.TextureResolution;
		QualitySettings.vSyncCount = newOptions.Graphics.VSync;
		QualitySettings.pixelLightCount = newOptions.Graphics.MaxPixelLights;

        var lang = newOptions.Language.CurrentLanguage;
        // Only a real change is applied; an unsupported language is logged and the current one is
        // kept.
        if (lang != I2.Loc.LocalizationManager.CurrentLanguage)
        {
            if (I2.Loc.LocalizationManager.HasLanguage(lang, true, true))
            {
                // Listeners run before the switch, while CurrentLanguage still holds the old
                // value.
                this.OnLanguageChanged(lang);
                I2.Loc.LocalizationManager.CurrentLanguage = lang;
            }
            else
            {
                Debug.LogWarning(string.Format("Language \"{0}\" is not supported.", lang));
            }
        }

        // The mapping query is cleared on every apply, with or without a language change.
        this.ControlMappingQuery.Clear(string.Empty);
    }

	public static Resolution[] GetResolutions()
	{
		var possibilities = new List<Resolution>(Screen.resolutions);

        // Walks backwards so that RemoveAt does not shift entries not yet checked; anything
        // narrower than 1024 or shorter than 768 is dropped.
        for (int i = possibilities.Count - 1; i >= 0; i--)
        {
            if (possibilities[i].width < 1024 || possibilities[i].height < 768)
            {
                possibilities.RemoveAt(i);
            }
        }

		return possibilities.ToArray();
	}

	private static Resolution GetResolution(int index)
	{
		var possibilities = GetResolutions();

		// Any out-of-range index, including -1, falls back to the last entry. An empty list leaves
		// the index at -1, and the array access throws.
		if (index < 0 || index > possibilities.Length - 1)
		{
			index = possibilities.Length - 1;
		}

		return possibilities[index];
	}
	
	private void SetResolution(Resolution r, bool full)
	{
		Screen.SetResolution(r.width, r.height, full);
	}

	private void Start()
	{
		// Passing the field as out lets LoadFromPrefs assign it before it calls Invalidated, so
		// listeners see the loaded options. The commit then writes them back and sets the mixer.
		this.LoadFromPrefs(out this._currentOptions);
		this.CommitConfiguration(this._currentOptions);
	}
	
	private void LoadFromPrefs(out OptionsConfiguration config)
	{
		// Every key missing from PlayerPrefs falls back to the matching default. Options the
		// defaults leave unset, such as VSync, ShadowProjection, TextureResolution,
		// MaxBlendWeights, TreeShaderQuality and UISize, fall back to 0.
		var defaults = this.GetDefaultOptionsConfiguration();
		config = new OptionsConfiguration();

		config.Graphics = new OptionsConfiguration.GraphicsContainer
						  	  {
								  FoV = PlayerPrefs.GetFloat("HWConfig_FoV", defaults.Graphics.FoV),
							  	  AntiAliasingOn = int2bool(PlayerPrefs.GetInt("HWConfig_AAOn", bool2int(defaults.Graphics.AntiAliasingOn))),
							  	  BloomOn = int2bool(PlayerPrefs.GetInt("HWConfig_BloomOn", bool2int(defaults.Graphics.BloomOn))),
							  	  GodRaysOn = int2bool(PlayerPrefs.GetInt("HWConfig_GodRaysOn", bool2int(defaults.Graphics.GodRaysOn))),
							  	  MotionBlurOn = int2bool(PlayerPrefs.GetInt("HWConfig_MotionBlurOn", bool2int(defaults.Graphics.MotionBlurOn))),
							  	  SSAOOn = int2bool(PlayerPrefs.GetInt("HWConfig_SSAOOn", bool2int(defaults.Graphics.SSAOOn))),
							  	  VSync = PlayerPrefs.GetInt("HWConfig_VSync", defaults.Graphics.VSync),
							  	  PixelPerfectCanvas = int2bool(PlayerPrefs.GetInt("HWConfig_PixelPerfectCanvas", bool2int(defaults.Graphics.PixelPerfectCanvas))),
							  	  ShadowDistance = PlayerPrefs.GetFloat("HWConfig_ShadowDistance", defaults.Graphics.ShadowDistance),
							  	  ShadowCascades = PlayerPrefs.GetInt("HWConfig_ShadowCascades", defaults.Graphics.ShadowCascades),
							  	  ShadowProjection = PlayerPrefs.GetInt("HWConfig_ShadowProjection", defaults.Graphics.ShadowProjection),
							  	  ShadowResolution = PlayerPrefs.GetInt("HWConfig_ShadowResolution", defaults.Graphics.ShadowResolution),
							  	  SoftParticles = int2bool(PlayerPrefs.GetInt("HWConfig_SoftParticles", bool2int(defaults.Graphics.SoftParticles))),
							  	  TextureResolution = PlayerPrefs.GetInt("HWConfig_TextureResolution", defaults.Graphics.TextureResolution),
							  	  TreeBillboardDistance = PlayerPrefs.GetFloat("HWConfig_TreeBillboardDistance", defaults.Graphics.TreeBillboardDistance),
							  	  MaxBlendWeights = PlayerPrefs.GetInt("HWConfig_MaxBlendWeights", defaults.Graphics.MaxBlendWeights),
							  	  RealtimeReflectionProbes =
									  int2bool(PlayerPrefs.GetInt("HWConfig_RealtimeReflectionProbes",
																  bool2int(defaults.Graphics.RealtimeReflectionProbes))),
							  	  MaxQueuedFrames = PlayerPrefs.GetInt("HWConfig_MaxQueuedFrames", defaults.Graphics.MaxQueuedFrames),
							  	  AnistropicFiltering =
									  int2bool(PlayerPrefs.GetInt("HWConfig_AnistropicFiltering", bool2int(defaults.Graphics.AnistropicFiltering))),
							  	  TreeShaderQuality = PlayerPrefs.GetInt("HWConfig_TreeShaderQuality", defaults.Graphics.TreeShaderQuality),
							  	  TerrainQuality = PlayerPrefs.GetInt("HWConfig_TerrainQuality", defaults.Graphics.TerrainQuality),
							  	  MaxPixelLights = PlayerPrefs.GetInt("HWConfig_MaxPixelLights", defaults.Graphics.MaxPixelLights),
							  	  Fullscreen = int2bool(PlayerPrefs.GetInt("HWConfig_Fullscreen", bool2int(defaults.Graphics.Fullscreen))),
							  	  Resolution = PlayerPrefs.GetInt("HWConfig_Resolution", defaults.Graphics.Resolution),
							  	  UISize = PlayerPrefs.GetInt("HWConfig_UISize", defaults.Graphics.UISize),
							  	  TerrainDetailDensity = PlayerPrefs.GetFloat("HWConfig_TerrainDetailDensity", defaults.Graphics.TerrainDetailDensity)
						  	  };

		// EnableChatSounds is stored under the DisableChatSounds key, but CommitConfiguration
		// writes it the same way, so a stored 1 means enabled.
		config.Sound = new OptionsConfiguration.SoundContainer
		               	{
			               FXVolume = PlayerPrefs.GetFloat("HWConfig_FXVolume", defaults.Sound.FXVolume),
			               MasterVolume = PlayerPrefs.GetFloat("HWConfig_MasterVolume", defaults.Sound.MasterVolume),
			               VoiceChatVolume = PlayerPrefs.GetFloat("HWConfig_VoiceChatVolume", defaults.Sound.VoiceChatVolume),
			               MicrophoneVolume = PlayerPrefs.GetFloat("HWConfig_MicrophoneVolume", defaults.Sound.MicrophoneVolume),
			               EnableChatSounds = int2bool(PlayerPrefs.GetInt("HWConfig_DisableChatSounds", bool2int(defaults.Sound.EnableChatSounds)))
		               	};

        // The default language is the one LocalizationManager already uses, so a missing key
        // causes no switch.
        config.Language = new OptionsConfiguration.LanguageContainer
        {
            CurrentLanguage = PlayerPrefs.GetString("HWConfig_Language", defaults.Language.CurrentLanguage)
        };

        // Saved input behaviour and keyboard or mouse maps are imported only when present;
        // CommitConfiguration writes none of them.
        if (PlayerPrefs.HasKey("HWConfig_InputBehaviour"))
			ReInput.mapping.GetInputBehavior( 0, 0 ).ImportXmlString( PlayerPrefs.GetString( "HWConfig_InputBehaviour" ) );
		
		if (PlayerPrefs.HasKey("HWConfig_KeyboardMapping"))
		{
			// This will cause the maps to be built since it has not been done yet. Once we re-add our controller mappings,
			// everything will be floating about free in memory. This seemed the more efficient route than building it
			// and now rebuilding it.
			Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ClearMaps(ControllerType.Keyboard, true);
			Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.AddMapFromXml<KeyboardMap>(0, PlayerPrefs.GetString("HWConfig_KeyboardMapping"));
		}
		
		if (PlayerPrefs.HasKey("HWConfig_MouseMapping"))
		{
			// This will cause the maps to be built since it has not been done yet. Once we re-add our controller mappings,
			// everything will be floating about free in memory. This seemed the more efficient route than building it
			// and now rebuilding it.
			Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ClearMaps(ControllerType.Mouse, true);
			Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.AddMapFromXml<MouseMap>(0, PlayerPrefs.GetString("HWConfig_MouseMapping"));
		}
		
		// Runs the OnInvalidated listener, so the loaded options are applied before Start commits
		// them.
		this.Invalidated();
	}
	
	private void CommitConfiguration(OptionsConfiguration config)
	{
		// Bools are stored as 1 or 0 through bool2int, so LoadFromPrefs can read them back with
		// int2bool.
		PlayerPrefs.SetInt("HWConfig_AAOn", bool2int(config.Graphics.AntiAliasingOn));
		PlayerPrefs.SetInt("HWConfig_BloomOn", bool2int(config.Graphics.BloomOn));
		PlayerPrefs.SetInt("HWConfig_GodRaysOn", bool2int(config.Graphics.GodRaysOn));
		PlayerPrefs.SetInt("HWConfig_MotionBlurOn", bool2int(config.Graphics.MotionBlurOn));
		PlayerPrefs.SetInt("HWConfig_SSAOOn", bool2int(config.Graphics.SSAOOn));
		PlayerPrefs.SetInt("HWConfig_VSync", config.Graphics.VSync);
		PlayerPrefs.SetInt("HWConfig_PixelPerfectCanvas", bool2int(config.Graphics.PixelPerfectCanvas));
		PlayerPrefs.SetInt("HWConfig_SoftParticles", bool2int(config.Graphics.SoftParticles));
		PlayerPrefs.SetInt("HWConfig_RealtimeReflectionProbes", bool2int(config.Graphics.RealtimeReflectionProbes));
		PlayerPrefs.SetInt("HWConfig_AnistropicFiltering", bool2int(config.Graphics.AnistropicFiltering));
		
		PlayerPrefs.SetFloat("HWConfig_ShadowDistance", config.Graphics.ShadowDistance);
		PlayerPrefs.SetFloat("HWConfig_FoV", config.Graphics.FoV);
		PlayerPrefs.SetInt("HWConfig_ShadowProjection", config.Graphics.ShadowProjection);
		PlayerPrefs.SetFloat("HWConfig_TreeBillboardDistance", config.Graphics.TreeBillboardDistance);
		
		PlayerPrefs.SetInt("HWConfig_TextureResolution", config.Graphics.TextureResolution);
		PlayerPrefs.SetInt("HWConfig_MaxBlendWeights", config.Graphics.MaxBlendWeights);
		PlayerPrefs.SetInt("HWConfig_MaxQueuedFrames", config.Graphics.MaxQueuedFrames);
		PlayerPrefs.SetInt("HWConfig_TreeShaderQuality", config.Graphics.TreeShaderQuality);
		PlayerPrefs.SetInt("HWConfig_TerrainQuality", config.Graphics.TerrainQuality);
		PlayerPrefs.SetInt("HWConfig_MaxPixelLights", config.Graphics.MaxPixelLights);
		PlayerPrefs.SetInt("HWConfig_ShadowCascades", config.Graphics.ShadowCascades);
		PlayerPrefs.SetInt("HWConfig_ShadowResolution", config.Graphics.ShadowResolution);
		PlayerPrefs.SetInt("HWConfig_Fullscreen", bool2int(config.Graphics.Fullscreen));
		PlayerPrefs.SetInt("HWConfig_Resolution", config.Graphics.Resolution);
		PlayerPrefs.SetInt("HWConfig_UISize", config.Graphics.UISize);
		
		PlayerPrefs.SetFloat("HWConfig_TerrainDetailDensity", config.Graphics.TerrainDetailDensity);
		PlayerPrefs.SetFloat("HWConfig_FXVolume", config.Sound.FXVolume);
		PlayerPrefs.SetFloat("HWConfig_MasterVolume", config.Sound.MasterVolume);
		PlayerPrefs.SetFloat("HWConfig_MicrophoneVolume", config.Sound.MicrophoneVolume);
		PlayerPrefs.SetFloat("HWConfig_VoiceChatVolume", config.Sound.VoiceChatVolume);
		PlayerPrefs.SetInt("HWConfig_DisableChatSounds", bool2int(config.Sound.EnableChatSounds));

		// Volumes on the 0 to 100 scale are converted to mixer attenuation; Voice gets 5 added on
		// top of its converted value.
		this.Mixer.SetFloat("SFX", ConvertToAttenuation(config.Sound.FXVolume));
		this.Mixer.SetFloat("Master", ConvertToAttenuation(config.Sound.MasterVolume));
		this.Mixer.SetFloat("Voice", ConvertToAttenuation(config.Sound.VoiceChatVolume) + 5.0f);
		
		PlayerPrefs.SetString("HWConfig_Language", config.Language.CurrentLanguage);
	}
	
	public void Invalidated()
	{
		if (this.OnInvalidated != null)
		{
			// A listener exception is logged and then rethrown with throw;, which keeps its
			// original stack trace.
			try
			{
				this.OnInvalidated.Invoke(this._currentOptions);
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.Message);
				throw;
			}
		}
	}

	public static float ConvertToAttenuation(float scale)
	{
		// scale / 100 is fed to the curve, and curve * 80 - 80 turns a curve result of 1 into 0
		// and a result of 0 into -80.
		return (Mathfx.EaseOutCurve(scale / 100.0f) * 80.0f) - 80.0f;
	}

	private bool int2bool(int i)
	{
		// Any non-zero value counts as true.
		return !(i == 0);
	}
	
	private int bool2int(bool b)
	{
		return b ? 1 : 0;
	}
	
	public void SetNewConfiguration(OptionsConfiguration config)
	{
		// Unlike Start, which applies the options before saving them, this saves first and then
		// raises OnInvalidated.
		this._currentOptions = config;
		this.CommitConfiguration(this._currentOptions);
		this.Invalidated();
	}

    public OptionsConfiguration GetDefaultOptionsConfiguration()
    {
        // When applied, Resolution -1 becomes the last entry from GetResolutions, MaxQueuedFrames
        // 1 becomes 0 queued frames, and ShadowCascades 2 becomes 4 cascades.
        return new OptionsConfiguration
               	{
               		Graphics = new OptionsConfiguration.GraphicsContainer
               		           	{
               		           		AntiAliasingOn = true,
               		           		BloomOn = true,
               		           		FoV = 90.0f,
               		           		GodRaysOn = true,
               		           		MotionBlurOn = true,
               		           		PixelPerfectCanvas = true,
               		           		RealtimeReflectionProbes = true,
               		           		ShadowDistance = 100.0f,
               		           		ShadowCascades = 2,
               		           		ShadowResolution = 2,
               		           		TreeBillboardDistance = 100.0f,
               		           		SSAOOn = true,
               		           		SoftParticles = true,
               		           		AnistropicFiltering = true,
               		           		MaxQueuedFrames = 1,
               		           		TerrainQuality = 2,
                                    MaxPixelLights = 4,
                                    Fullscreen = true,
                                    Resolution = -1,
               		           		TerrainDetailDensity = 1.0f
               		           	},
               		Sound = new OptionsConfiguration.SoundContainer
               		        	{
               		        		FXVolume = 100.0f,
               		        		MasterVolume = 100.0f,
               		        		VoiceChatVolume = 100.0f,
               		        		MicrophoneVolume = 100.0f
               		        	},
                    Language = new OptionsConfiguration.LanguageContainer
                    {
                        CurrentLanguage = I2.Loc.LocalizationManager.CurrentLanguage
                    }
               	};
    }
}

/// <summary>
/// A concrete subclass of the generic UnityEvent, since Unity needs a non-generic type to serialize
/// the event and show it in the inspector.
/// </summary>
public class ConfigurationAction : UnityEngine.Events.UnityEvent<OptionsConfiguration> { }
