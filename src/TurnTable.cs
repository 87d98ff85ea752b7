/*
 * Spins the object around one of its local axes at TurnSpeed degrees per second, in the editor
 * too; e.g. TurnSpeed 90 gives a quarter turn each second.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TurnTable : MonoBehaviour
{
    public enum TurntableAxis { X, Y, Z }

    public TurntableAxis Axis;
    public float TurnSpeed;
    void Update()
    {

        switch (Axis)
        {
            case TurntableAxis.X:
                transform.Rotate(new Vector3(TurnSpeed * Time.deltaTime, 0, 0));
                break;

            case TurntableAxis.Y:
                transform.Rotate(new Vector3(0, TurnSpeed * Time.deltaTime, 0));
                break;

            case TurntableAxis.Z:
                transform.Rotate(new Vector3(0, 0, TurnSpeed * Time.deltaTime));
                break;
        }
    }

}
