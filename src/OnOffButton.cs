/*
 * Sets a renderer's _EmissionStrength just before each render: Luminance while Lit, zero
 * otherwise.
 */
using UnityEngine;

public class OnOffButton : MonoBehaviour
{
    /// <summary>
    /// Static, so all instances share one block that each Awake replaces; every renderer writes its
    /// own value just before using it.
    /// </summary>
    private static MaterialPropertyBlock _materialPropertyBlock;
    public bool IsOnButton;
    public bool Lit;
    public float Luminance = 3;
    private Renderer _renderer;

    void Awake() {
        _renderer = GetComponent<Renderer>();
        _materialPropertyBlock = new MaterialPropertyBlock();
    }

    public void SetLit(bool lit) {
        Lit = lit;
    }

    void OnWillRenderObject() {
        _materialPropertyBlock.SetFloat("_EmissionStrength", Lit ? Luminance : 0f);
        _renderer.SetPropertyBlock(_materialPropertyBlock);
    }
}
