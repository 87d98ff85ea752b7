/*
 * Loads sprites from several Resources folders and vehicle mask textures into static name-keyed
 * dictionaries once on Awake, then serves them through static lookups. In headless mode nothing is
 * loaded and the dictionaries stay null, so Get and GetPaintMask must not be called there.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteResourceLoader: Singleton<SpriteResourceLoader>
{
    private static Dictionary<string, Sprite> _sprites;
    private static Dictionary<string, Texture2D> _vehicleMask;
    public override void Awake()
    {
        base.Awake();

        if (GameManager.IsHeadlessMode())
        {
            return;
        }

        _sprites = new Dictionary<string, Sprite>();
        _vehicleMask = new Dictionary<string, Texture2D>();
        List<Sprite> sprites = new List<Sprite>();
        sprites.AddRange(Resources.LoadAll<Sprite>("ItemIcons/"));
        sprites.AddRange(Resources.LoadAll<Sprite>("ConstructionPrefabIcons/"));
        sprites.AddRange(Resources.LoadAll<Sprite>("StatBar/"));
        sprites.AddRange(Resources.LoadAll<Sprite>("InteractionVerbs/"));
        sprites.AddRange(Resources.LoadAll<Sprite>("Emotes/"));

        for ( int i = 0; i < sprites.Count; i++ )
        {
            // Dictionary.Add throws if two sprites in these folders share a name.
            _sprites.Add(sprites[ i ].name, sprites[ i ]);
        }

        Texture2D[] mask = Resources.LoadAll<Texture2D>("VehicleRGBMask/");
        for ( int i = 0; i < mask.Length; i++ )
        {
            _vehicleMask.Add(mask[ i ].name, mask[ i ]);
        }
    }

    public static Sprite Get( string spriteName )
    {
        Sprite foundSprite;
        // Unknown names fall back to the sprite named Unknown, so that sprite must be among the
        // loaded ones.
        if ( !_sprites.TryGetValue( spriteName, out foundSprite ))
            return _sprites ["Unknown"];

        return foundSprite;
    }

    public static Texture2D GetPaintMask( string mask )
    {
        // A missing mask yields null rather than a fallback.
        if (!_vehicleMask.ContainsKey(mask))
        {
            return null;
        }
        return _vehicleMask[ mask ];
    }
}
