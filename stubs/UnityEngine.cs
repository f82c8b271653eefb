/*
 * Plain stand-in for the Unity engine: objects with a name that can be instantiated under a parent
 * transform, components with their transform, sprites, and the WaitForSeconds a coroutine yields.
 */
namespace UnityEngine;

public class Object {
    public string name;

    /// <summary>A copy of the original whose transform hangs under the given parent.</summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object {
        T clone = (T)original.MemberwiseClone();
        if (clone is Component component)
            component.transform = new Transform { parent = parent };
        return clone;
    }
}

public class Transform {
    public Transform parent;
}

public class Component : Object {
    public Transform transform = new();
}

public class MonoBehaviour : Component { }

public class Sprite : Object { }

public sealed class WaitForSeconds(float seconds) {
    public readonly float seconds = seconds;
}
