/*
 * Marker for one ownership cell. SetCell snaps it to the cell's minimum corner on x and z and
 * shows it, and Update then eases its height toward the given value.
 */
using UnityEngine;

public class OwnershipCellVisuasiation : MonoBehaviour {
	public GameObject RegionMarkerPrefab;
	Transform _transform;

	public void Awake() {
		_transform = transform;
	}

    float yTarget;
	Vector3 currentPosition;
	public void Update() {
		if(!Mathf.Approximately(yTarget, currentPosition.y)) {
			// Each frame it moves 5 * deltaTime of the remaining gap, so the approach slows as it
			// nears the target.
			currentPosition.y = Mathf.Lerp(currentPosition.y, yTarget, 5f * Time.deltaTime);
			_transform.position = currentPosition;
        }
    }

	public void SetCell(int cell, float height) {
		var cellMin = ConstructionManager.GetOwnershipCellMin (cell);
		currentPosition = VectorExtensions.x0z(cellMin, currentPosition.y);
		_transform.position = currentPosition;
        yTarget = height;
		gameObject.SetActive (true);
	}

	public void Disable() {
		gameObject.SetActive (false);
	}
}
