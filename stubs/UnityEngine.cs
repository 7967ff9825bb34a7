// Stand-in for the game engine (UnityEngine, UnityEngine.UI, TMPro, UnityEngine.InputSystem): only the
// members that the plug-in uses and a host needs to drive it. No physics, rendering or input devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public record struct Vector2(float x, float y);

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
    }

    /// <summary>The host that plays the frames sets deltaTime.</summary>
    public static class Time
    {
        public static float deltaTime;
    }

    public class Object
    {
        /// <summary>Destroying a GameObject calls OnDestroy on its components.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                gameObject.SendMessage("OnDestroy");
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeInHierarchy { get; private set; } = true;

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        /// <summary>Attaches a new component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        /// <summary>Calls the named method on each component that has it, as the engine calls Start or Update.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
                Call(component, methodName);
        }

        public void SetActive(bool value)
        {
            activeInHierarchy = value;
            SendMessage(value ? "OnEnable" : "OnDisable");
        }

        private static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class Component : Object
    {
        public GameObject gameObject = null!;
        public Transform transform => gameObject.transform;
        public T? GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour { }

    public class Sprite : Object { }

    public class CharacterController : Component
    {
        public void Move(Vector3 motion) => transform.position += motion;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite? sprite;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public bool triggered;
    }

    public class KeyControl
    {
        public bool wasPressedThisFrame;
    }

    /// <summary>current stays null, as with no keyboard, unless the host sets it.</summary>
    public class Keyboard
    {
        public static Keyboard? current;
        public readonly KeyControl spaceKey = new KeyControl();
    }
}
