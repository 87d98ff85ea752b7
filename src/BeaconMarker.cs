/*
 * Each frame, places a UI marker over a world point and shows the point's rounded distance from
 * the main camera together with a name.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class BeaconMarker : MonoBehaviour
{

    public Text DistanceText;
    public Text TerritoryName;

    public Vector3 CurrentPosition;
    public string CurrentName;
    private Camera _mainCamera;
    private RectTransform _rectTransform;
    private CanvasGroup _canvasGroup;

    // Use this for initialization
    private void Start()
    {
        _mainCamera = Camera.main;
        _rectTransform = GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
        var img = GetComponent<Image>();
        img.enabled = false;
        img.enabled = true;
    }

    private void Update()
    {
        float distance = Mathf.Round(Vector3.Distance(_mainCamera.transform.position, CurrentPosition));
        var maxDistance = 20f;
        // Fades markers near the camera: opacity grows linearly with distance up to 20, so 5 gives
        // 0.25 and 20 or more gives 1.
        var alphaMultiplier = (Mathf.Clamp(distance, 0f, maxDistance) / maxDistance);
        DistanceText.text = string.Format("{0}m", distance.ToString());
        Vector3 pos = _mainCamera.WorldToScreenPoint(CurrentPosition);
        pos = new Vector3(pos.x, pos.y, Mathf.Clamp(pos.z, -10f, 10f));
        _rectTransform.position = pos;
        // Points behind the camera get a negative screen z, and below -1 the marker is made fully
        // transparent.
        _canvasGroup.alpha = (pos.z < -1f ? 0 : 1) * alphaMultiplier;
        TerritoryName.text = CurrentName;
    }
}
