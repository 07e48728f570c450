// Stand-in for the Unity engine, which is not here: objects, their components and transforms.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public string name;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return null;
        }

        // The newest object of that name or tag, so that a scene built again is the one found.
        public static GameObject Find(string name) => all.FindLast(o => o.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => all.FindLast(o => o.tag == tag);

        // Calls the method, private or not, on each MonoBehaviour of the object, as the engine calls
        // Start, Update and FixedUpdate.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
                if (component is MonoBehaviour)
                    component.GetType()
                        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.Invoke(component, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 up => rotation * Vector3.up;

        // Turns by angle degrees about axis, taken in the object's own frame.
        public void Rotate(Vector3 axis, float angle)
        {
            rotation = rotation * Quaternion.AngleAxis(angle, axis);
        }
    }
}
