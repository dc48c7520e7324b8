/*
 * Hooks the pool calls on an object's components at spawn and at despawn.
 */
namespace FIX
{
public interface IPoolableGameObject {
    void OnSpawn(GameObjectPool pool);
    void OnDespawn(GameObjectPool pool);
}

}//namespace
