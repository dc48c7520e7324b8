using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Small helpers for the scene and prefab setups: an object, a component on a new object, a
    /// button wired to its handler and named after it.
    /// </summary>
    static class Build
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
            => Obj(name, parent, active).AddComponent<T>();

        public static Button Button(string handler, UnityAction onClick, Transform parent)
        {
            var b = Add<Button>(handler, parent);
            b.onClick.AddListener(onClick);
            return b;
        }

        public static T Label<T>(string name, Component owner) where T : Component => Add<T>(name, owner.transform);
    }
}
