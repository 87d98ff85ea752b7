// Stand-in for Amplify Color and Amplify Motion (AmplifyColorEffect, AmplifyMotionEffect); nothing is rendered.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
}

public class AmplifyMotionEffect : MonoBehaviour
{
}
