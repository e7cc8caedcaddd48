// Stand-in for the Unity engine's GameObject, Component, Transform, RectTransform, Behaviour and
// MonoBehaviour. The messages (Awake, OnEnable, Start, ...) are sent by EngineHost.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isRoot;

        public Transform transform { get; internal set; }
        public bool activeSelf => activeSelfValue;

        /// <summary>A new object is a root of the scene being built or run.</summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool addToScene)
        {
            this.name = name;
            transform = new Transform();
            transform.owner = this;
            components.Add(transform);
            if (addToScene) EngineHost.AddRoot(this);
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                Transform parent = transform.parent;
                if (parent != null) return parent.gameObject.activeInHierarchy;
                return isRoot && EngineHost.SceneLive;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            EngineHost.ChangeHierarchy(this, () => activeSelfValue = value);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)EngineHost.AddComponent(this, typeof(T));
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>()
        {
            T found = owner.GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;

        public Transform parent => parentValue;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            EngineHost.ChangeHierarchy(gameObject, () => EngineHost.Attach(gameObject, newParent));
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax = new Vector2(1f, 1f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledNow;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
    }
}
