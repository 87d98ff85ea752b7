/*
 * Turns the object to face the main camera every frame; with YOnly set, only yaw is kept so it
 * stays upright.
 */
using UnityEngine;

public class RotateTowardsCamera : MonoBehaviour
{
    private Transform _camera;
    public bool YOnly = true;
    void Start()
    {
        _camera = Camera.main.transform;
    }

    void Update()
    {
        transform.LookAt(_camera.position);
        if(YOnly)
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
    }

}
