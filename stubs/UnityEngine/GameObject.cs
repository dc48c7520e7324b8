// Stand-in for UnityEngine.GameObject: components, activation and look-up by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownerScene;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownerScene = Runtime.SceneForNewObject();
            var t = new Transform();
            Attach(t);
            Runtime.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public Scene scene => transform.parent ? transform.root.gameObject.scene : ownerScene;
        /// <summary>
        /// Any value is kept, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => Alive(this) && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Runtime.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(Alive).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(Alive).OfType<T>().ToArray();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = Runtime.ActiveSubtree(this);
            active = value;
            Runtime.ActivationChanged(this, before);
        }

        /// <summary>
        /// Names are matched whole, so a path such as "Parent/Child", which Unity's Find follows,
        /// finds only an object with that exact name.
        /// </summary>
        public static GameObject Find(string name)
            => Runtime.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal void MoveToScene(Scene target)
        {
            if (transform.parent) transform.SetParent(null);
            ownerScene = target;
        }

        public void SendMessage(string methodName) => Runtime.SendMessage(this, methodName);
    }
}
