// Stand-in for the Joystick Pack: the host sets the touch input.
using UnityEngine;

public class VariableJoystick : MonoBehaviour
{
    public float Horizontal { get; set; }
    public float Vertical { get; set; }
}
