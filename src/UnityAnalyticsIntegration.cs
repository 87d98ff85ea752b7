/*
 * Connects the game to Unity Analytics and crash reporting, and filters analytics events. Start
 * brings up the SDK and, when the Steam client singleton is ready, registers crash reporting with
 * the protocol version and Steam id. Custom events go out only while AnalyticsEnabled is true, and
 * they can be limited to once per device through a PlayerPrefs marker. ParseDeathSourceString
 * reduces free-form death sources to a small fixed set of category names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using UnityEngine.CrashLog;

public class UnityAnalyticsIntegration : Singleton<UnityAnalyticsIntegration>
{
    public bool AnalyticsEnabled;

    void Start()
    {
        AnalyticsResult result = UnityAnalytics.StartSDK ("YOUR_UNITY_PROJECT_ID");
        // Only a NotInitialized result turns analytics off. Any other result leaves
        // AnalyticsEnabled at its current value, so it must already be true for events to be sent.
        if (result == AnalyticsResult.NotInitialized)
        {
            Debug.LogWarning("Analytics failed to initialize!");
            AnalyticsEnabled = false;
        }

	    // Crash reporting needs the Steam id, so it is skipped when the Steam client did not
	    // start.
	    if (Singleton<SteamworksManagerClient>.Instance.InitializedClient)
	    {
	        CrashReporting.Init("YOUR_UNITY_PROJECT_ID", Singleton<GameManager>.Instance.GetProtocolVersion().ToString(), Singleton<SteamworksManagerClient>.Instance.GetSteamId().ToString());
	    }
    }

    /// <summary>
    /// Keeps only the text after the last slash and then maps it to a known category. For example,
    /// "X/Fall Damage" gives "Fall Damage", while "X/SomeName" gives "Player". Null or empty input
    /// gives "Other".
    /// </summary>
    public static string ParseDeathSourceString(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            Debug.LogWarning("Source was empty");
            return "Other";
        }

        //strip leading X/
        int i = s.LastIndexOf('/');
        if (i >= 0)
        {
            s = s.Substring(i + 1);
        }

        switch (s)
        {
            case "Explosives":
            case "Fall Damage":
            case "Damage Over Time":
            case "Radiation Poisoning":
            case "Starvation":
            case "Hypothermia":
            case "Hyperthermia":
            case "Asphyxiation":
            case "Poison":
            case "Burning":
            case "Suicide":
            case "a Vehicle Impact":
                return s;
            
            case "Tokar":
            case "Albino Tokar":
            case "Yeti":
            case "Alpha Shigi":
            case "Shigi":
            case "Bor":
                return s;
            default:
                //can be a player name, or it was an NPC we didnt test for
                return "Player";
        }
    }

    /// <summary>
    /// For unique events, a PlayerPrefs key named after the event marks it as sent. The marker is
    /// written before sending, so an event whose send fails is not tried again.
    /// </summary>
    public void CustomEvent(string customEventName, IDictionary<string, object> eventData, bool unique = false)
    {
        if(!AnalyticsEnabled) return;

        if (unique)
        {
            if (PlayerPrefs.HasKey(customEventName)) return;
            PlayerPrefs.SetInt(customEventName, 0);
        }
        

        AnalyticsResult result = UnityAnalytics.CustomEvent(customEventName, eventData);
        if (result != AnalyticsResult.Ok)
        {
            Debug.LogWarning(string.Format("Custom event {0} failed with error {1}", customEventName, result));
        }
    }

    public void CustomEvent(string customEventName, bool unique = false)
    {
        // Sends the event with no data dictionary.
        CustomEvent(customEventName,null, unique);
    }
}
