/*
 * Dims the child scrollbar's CanvasGroup to 0.1 while the handle fills the whole track, when there
 * is nothing to scroll, and shows it fully otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class SmartScrollbar : MonoBehaviour
{
    private Scrollbar _scrollbar;
    private CanvasGroup _canvasGroup;

    void Awake()
    {
        _scrollbar = GetComponentInChildren<Scrollbar>();
        _canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    void Update()
    {
        _canvasGroup.alpha = Mathf.Approximately(_scrollbar.size, 1f) ? 0.1f : 1f;
    }
}
