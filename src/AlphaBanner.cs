/*
 * Shows the local date and time in a child Text element, refreshing it immediately on start and
 * then once every sixty seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class AlphaBanner : MonoBehaviour
{

    private Text _text;

    // Use this for initialization
    private void Start()
    {
        _text = GetComponentInChildren<Text>();
        InvokeRepeating("UpdateText", 0f, 60f);
    }

    private void UpdateText()
    {
        _text.text = string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
    }
}
