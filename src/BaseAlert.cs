/*
 * Common state of pooled alert panels: the merge key, the expiry time and the count.
 */
using UnityEngine;

public class BaseAlert : MonoBehaviour
{
    public string AlertHash;
    public float ExpireTime;
    public int ItemCount;
}
