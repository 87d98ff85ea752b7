/*
 * On Start, spawns the effector prefab as a sibling of this object at the parent's origin. It then
 * removes this component, so the spawn happens once.
 */
using UnityEngine;

public class PlayerWeatherEffectInstantiater : MonoBehaviour {
    public GameObject EffectorPrefab;

    private void Start() {
        var newWeatherEffector = (GameObject) Instantiate(EffectorPrefab, Vector3.zero, Quaternion.identity);
        newWeatherEffector.transform.parent = transform.parent;
        newWeatherEffector.transform.localPosition = Vector3.zero;

        Destroy(this);
    }
}
