// Stand-in for Easy Touch Controls: the joystick is a component and ETCInput reads the console's axes.
using UnityEngine;

public class ETCBase : MonoBehaviour { }

public class ETCJoystick : ETCBase { }

public class ETCInput : MonoBehaviour
{
    public static float GetAxis(string axis) => Input.GetAxis(axis);
}
