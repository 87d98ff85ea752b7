/*
 * Starting from Start and for as long as the coroutine runs, every five seconds it writes each
 * RectTransform on this object and below back to its own localPosition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ForcePixelPerfect : MonoBehaviour
{
    private Dictionary<RectTransform, Vector3> _childTransforms;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(EnsurePixelPerfect());
    }
    public IEnumerator EnsurePixelPerfect()
    {
        while (true)
        {
            RectTransform[] childGraphics = GetComponentsInChildren<RectTransform>();
            for(int i = 0;i<childGraphics.Length;i++)
            {
                // An exception from one transform is swallowed so the rest of the pass still runs.
                try
                {
                    Vector3 oldPos = childGraphics[i].localPosition;
                    childGraphics[i].localPosition = oldPos;
                }
                catch (Exception)
                {

                }

            }
            yield return new WaitForSeconds(5);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
