/*
 * Builds a vertical column of Steps clones of a prefab under this object, each placed Scale.y
 * higher than the one before. Every frame it moves each clone by Translation and sets the clone's
 * "_BumpAmt" from how far up the column the clone has climbed. A clone that reaches the top is
 * sent back to this object's origin.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class HeatHazeEffect : MonoBehaviour {
    public int Steps = 10;
    public GameObject HeatHazePrefab;
    public Vector3 Scale;
    public Vector3 Translation;
    public List<GameObject> HazeInstances;

    private bool _isOn;

    private void Start() {
        HazeInstances = new List<GameObject>();

        for (var i = 0; i < Steps; i++) {
            var newClone = UnityEngine.Object.Instantiate(HeatHazePrefab);
            HazeInstances.Add(newClone);

            newClone.transform.localScale = Scale;
            newClone.transform.parent = transform;
            newClone.transform.localPosition = new Vector3(0, i * Scale.y, 0);
        }
    }

    private void Update() {
        for (var i = 0; i < HazeInstances.Count; i++) {
            var obj = HazeInstances[i];

            // This is the clone's height as a fraction of the full column. For example, with
            // Scale.y 2 and Steps 10, a clone at y 10 gives 0.5, so _BumpAmt becomes 64.
            var value = obj.transform.localPosition.y / (Scale.y * Steps);
            if (value >= 1) {
                obj.transform.localPosition = Vector3.zero;
                value = 128 / transform.position.y;
            }
            else {
                obj.transform.Translate(Translation);
            }

            // Renderer.material gives each clone its own material instance, so setting the bump
            // amount on one clone leaves the others alone.
            obj.GetComponent<Renderer>().material.SetFloat("_BumpAmt", 128 - value * 128);
        }
    }
}
