/*
 * Keeps reusable instances of original GameObjects. Spawn hands out an idle instance of the given
 * original, or instantiates a new one, and Despawn deactivates an instance and returns it to its
 * original's idle set. Each instance is tracked in three structures, and every mutating method
 * updates them together: the per-original idle sets, the instance-to-original map and the deployed
 * set. Components implementing IPoolableGameObject are told of each spawn and despawn. A listener
 * component added to each new instance detaches it from the pool when Unity destroys it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace FIX
{

public class GameObjectPool
{

    //| __idle |, __deployed
    //가 같이 수정될 대는  반드시 같이 수정되언 한다.
    protected Dictionary<GameObject, HashSet<GameObject>> __idle = new Dictionary<GameObject, HashSet<GameObject>>();
    /// <summary>
    /// Maps each instance this pool created, idle or deployed, until it is detached or shrunk away.
    /// Despawn rejects any object that is not in this map.
    /// </summary>
    protected Dictionary<GameObject, GameObject> __originalMap = new Dictionary<GameObject, GameObject>();
    protected HashSet<GameObject> __deployed = new HashSet<GameObject>();

    protected static IPoolableGameObject[] __getPoolables(GameObject o) => o.GetComponents<IPoolableGameObject>();
    

    public uint DeployedCount { get => (uint)__deployed.Count; }
    /// <summary>
    /// Sums the sizes of the idle sets for all originals, so each read walks the whole of __idle.
    /// </summary>
    public uint IdleCount { get {
        uint r = 0;
        foreach(var kv in __idle)
        { r += (uint)kv.Value.Count; }
        return r;
    } }
    public uint TotalCount { get => DeployedCount + IdleCount; }

    public GameObject Spawn(GameObject original) {
        HashSet<GameObject> idle_set;
        if (!__idle.TryGetValue(original, out idle_set))
        {
            idle_set = new HashSet<GameObject>();
            __idle[original] = idle_set;
        }

        GameObject o;
        // HashSet has no order, so whichever idle instance the enumerator yields first is the one
        // reused.
        var e = idle_set.GetEnumerator();
        if (e.MoveNext()) {
            //Idle 중에서 하나 꺼냄.
            o = e.Current;
            idle_set.Remove(o);
            if (idle_set.Count <= 0)
            { __idle.Remove(original); }
        }
        else {
            //Idle 에 남아있는 오브젝트가없다. 새로 만든다.
            o = GameObject.Instantiate(original);
            //Add sentinl to detect destroy.
            o.AddComponent<PooledObjectEventListener>().SetPool(this);

            // Only fresh instances are mapped here; a reused instance keeps the entry it got when
            // it was created.
            __originalMap[o] = original;
        }
        __deployed.Add(o);

        // These hooks run for reused and new instances alike, after the object is already counted
        // as deployed.
        foreach(var poolable in __getPoolables(o)) {
            poolable.OnSpawn(this);
        }

        return o;
    }

    public void Despawn(GameObject spawnedObject) {
        var original = __getOriginal(spawnedObject);
        if (original == null) {
            throw new ArgumentException("이 풀에서 생성한 오브젝트가 아님.");
        }

        HashSet<GameObject> idle_set;
        if (!__idle.TryGetValue(original, out idle_set)) {
            idle_set = new HashSet<GameObject>();
            __idle[original] = idle_set;
        }

        // Only deployed instances go idle, so despawning an instance that is already idle changes
        // nothing.
        if (__deployed.Contains(spawnedObject)) {
            foreach(var poolable in __getPoolables(spawnedObject)) {
                poolable.OnDespawn(this);
            }

            spawnedObject.gameObject.SetActive(false);
            __deployed.Remove(spawnedObject);
            idle_set.Add(spawnedObject);
        }
    }

    public void Detach(GameObject spawnedObject) {
        var original = __getOriginal(spawnedObject);
        if (original) {
            HashSet<GameObject> idle;
            __idle.TryGetValue(original, out idle);
            if (idle != null) { idle.Remove(spawnedObject); }
            __originalMap.Remove(spawnedObject);

            __idle.Remove(spawnedObject);
            __deployed.Remove(spawnedObject);
        }
    }

    //init 이후 사용되지 않고 idle 되어있는 잉여 리소스들을 정리한다.
    public void ShrinkToFit()
    {
        foreach(var kv in __idle)
        {
            foreach(var o in kv.Value)
            {
                // The map entry is removed right away, but Unity destroys the object later in the
                // frame. When the listener's Detach call runs, it finds no original and does
                // nothing.
                GameObject.Destroy(o);
                __originalMap.Remove(o);
            }
        }
        __idle.Clear();
    }

    //모든 오브젝트를 일단 숨김.
    public void DespawnAll() {
        // Iterates over a copy because Despawn removes from __deployed, and changing a HashSet
        // while enumerating it throws.
        foreach(var o in new HashSet<GameObject>(__deployed)) {
            this.Despawn(o);
        }
    }


    /// <summary>
    /// Returns null for any object this pool did not create or has already detached.
    /// </summary>
    protected GameObject __getOriginal(GameObject instance) =>
        __originalMap.TryGetValue(instance, out GameObject r) ? r : null;

}



class PooledObjectEventListener : MonoBehaviour {

    protected GameObjectPool __pool = null;
    public void SetPool(GameObjectPool pool) {
        // A listener belongs to at most one pool; a second SetPool call throws.
        if (__pool != null) { throw new Exception(); }
        __pool = pool;
    }
    protected virtual void OnDestroy()
    {
        // Stops the pool from keeping a destroyed instance in its idle or deployed sets.
        __pool.Detach(gameObject);
    }
}


}//namespace
