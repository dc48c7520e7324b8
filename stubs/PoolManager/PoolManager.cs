// Stand-in for PoolManager: pools by name that spawn, reuse and despawn instances and send OnSpawned/OnDespawned.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    // A pool is found by its name (its object's name unless set) among the pools in the loaded scenes.
    public class SpawnPoolsDict
    {
        public SpawnPool this[string key]
            => Object.FindObjectsOfType<SpawnPool>().FirstOrDefault(p => (p.poolName == "" ? p.name : p.poolName) == key);
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        readonly Dictionary<Transform, Stack<Transform>> idle = new Dictionary<Transform, Stack<Transform>>();

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            Transform inst = null;
            if (idle.TryGetValue(prefab, out var stack))
                while (stack.Count > 0 && inst == null) inst = stack.Pop();
            if (inst == null)
            {
                inst = Instantiate(prefab, pos, rot, transform);
                prefabOf[inst] = prefab;
            }
            inst.position = pos;
            inst.rotation = rot;
            inst.gameObject.SetActive(true);
            inst.gameObject.SendMessage("OnSpawned");
            return inst;
        }

        public void Despawn(Transform instance)
        {
            // An instance this pool never spawned is ignored silently; PoolManager itself logs an
            // error for it.
            if (!prefabOf.TryGetValue(instance, out var prefab) || !instance.gameObject.activeSelf) return;
            instance.gameObject.SendMessage("OnDespawned");
            instance.gameObject.SetActive(false);
            if (!idle.TryGetValue(prefab, out var stack)) idle[prefab] = stack = new Stack<Transform>();
            stack.Push(instance);
        }
    }
}
