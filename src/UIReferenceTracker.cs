/*
 * Singleton registry that finds UI objects by string key in an inspector-filled list and returns a
 * component from the match; it also has a helper for playing 2D sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIReferenceTracker : Singleton<UIReferenceTracker>
{
    [Serializable]
    public struct StringGameobjectPair
    {
        public string String;
        public GameObject GameObject;
    }

    public List<StringGameobjectPair> Mappings;
    public AudioSource SoundSource;
    
    public T GetUiComponent<T>(string s) where T : Component
    {
        // Linear scan in which the first mapping with an equal key wins, so duplicate keys hide
        // later entries. A missing key logs an error and returns null.
        for (int i = 0; i < Mappings.Count; i++)
        {
            var mapping = Mappings[i];

            if (mapping.String == s)
            {
                return mapping.GameObject.GetComponent<T>();
            }
        }

        Debug.LogError(string.Format("Could not find object of string {0}", s));
        return null;
    }

    /// <summary>
    /// Same lookup, but the constraint is only class, so T1 can be an interface implemented by a
    /// component.
    /// </summary>
    public T1 GetUiComponentByInterface<T1>(string s) where T1 : class
    {
        for (int i = 0; i < Mappings.Count; i++)
        {
            var mapping = Mappings[i];

            if (mapping.String == s)
            {
                return mapping.GameObject.GetComponent<T1>();
            }
        }

        Debug.LogError(string.Format("Could not find object of string {0}", s));
        return null;
    }

    public void PlaySound(ESoundGroupType soundGroup)
    {
        // Plays a random clip from the group on the ambient source with PlayOneShot, so
        // overlapping sounds do not cut each other off.
        Non3DSoundManager.Instance.BackgroundAmbientSource.PlayOneShot(AudioClipManager.Instance.GetRandomClipFromGroup(soundGroup));
    }
}
