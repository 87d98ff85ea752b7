/*
 * Leaves a trail of markers behind this object. Start creates NumberOfMarkers instances up front,
 * and Update moves the oldest one to this object's pose and renames it, using them as a ring
 * buffer. OnDestroy destroys them all.
 */
using UnityEngine;

public class MarkerDropper : MonoBehaviour
{
    public GameObject MarkerPrefab;
    public int NumberOfMarkers = 48;
    public string NamePrefix = "Marker";
    public float DropsPerSecondTarget = 24;

    private GameObject[] _buffer;
    private Transform[] _transBuffer;
    private float _nextDropTime;
    private int _currentIndex;
    private Transform _transform;

    // Use this for initialization
    public void Start()
    {
        _buffer = new GameObject[NumberOfMarkers];
        _transBuffer = new Transform[NumberOfMarkers];
        _transform = transform;
        for (var i = 0;i < NumberOfMarkers; i++)
        {
            var go = Instantiate(MarkerPrefab);
            _buffer[i] = go;
            _transBuffer[i] = go.transform;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        _nextDropTime -= Time.deltaTime;
        if (_nextDropTime < 0)
        {
            // At 24 drops per second, the countdown resets to about 0.0417 s; at most one marker
            // moves per frame, so low frame rates drop fewer.
            _nextDropTime = 1f / DropsPerSecondTarget;
            _transBuffer[_currentIndex].position = _transform.position;
            _transBuffer[_currentIndex].rotation = _transform.rotation;
            _buffer[_currentIndex].name = NamePrefix + "_" + Time.time.ToString("F");

            // Wraps the ring index; with 48 markers, 47 goes back to 0.
            _currentIndex = (_currentIndex + 1)%NumberOfMarkers;
        }
    }

    public void OnDestroy()
    {
        for (var i = 0;i < NumberOfMarkers; i++)
        {
            Destroy(_buffer[i]);
        }
    }
}
