/// <summary>
/// Value struct grouping user settings into language, graphics and sound containers, all nested
/// structs, so assigning a configuration copies every field. Graphics mixes boolean effect toggles
/// with integer levels and float distances or densities; sound holds four float volumes and a
/// chat-sound toggle. Because these are structs, an unset configuration has every number at zero,
/// every toggle false and the language string null.
/// </summary>
public struct OptionsConfiguration
{
    public LanguageContainer Language;
    public GraphicsContainer Graphics;
    public SoundContainer Sound;


    public struct GraphicsContainer
    {
        public float FoV;
        public bool Fullscreen;
        public int Resolution;
        public bool SSAOOn;
        public bool GodRaysOn;
        public bool MotionBlurOn;
        public bool BloomOn;
        public bool AntiAliasingOn;
        public int VSync;
        public float ShadowDistance;
        public int ShadowCascades;
        public int ShadowResolution;
        public int ShadowProjection;
        public int TextureResolution;
        public float TreeBillboardDistance;
        public float TerrainDetailDensity;
        public int MaxBlendWeights;
        public bool SoftParticles;
        public bool RealtimeReflectionProbes;
        public bool PixelPerfectCanvas;
        public bool AnistropicFiltering;
        public int MaxQueuedFrames;
        public int TreeShaderQuality;
        public int TerrainQuality;
        public int MaxPixelLights;

        public int UISize;
    }

    public struct LanguageContainer
    {
        public string CurrentLanguage;
    }

    public struct SoundContainer
    {
        public float FXVolume;
        public float MasterVolume;
        public float VoiceChatVolume;
        public float MicrophoneVolume;
        public bool EnableChatSounds;
    }

}
