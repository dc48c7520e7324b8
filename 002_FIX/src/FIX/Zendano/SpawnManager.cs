/*
 * Spawns and despawns particle effects from the pool named "ParticlePool", through static methods
 * backed by one scene instance.
 */
using UnityEngine;
using PathologicalGames;

namespace FIX.Zendano {
	public class SpawnManager : MonoBehaviour {
		
		private static SpawnManager instance;

		private SpawnPool particlePool;
		
		public static SpawnManager Instance {
			get {
				return instance;
			}
		}
		
		void Awake() {
			// The newest instance wins: an earlier one is destroyed along with its object.
			if(instance != null)
				Destroy(instance.gameObject);
			instance = this;
			particlePool = PoolManager.Pools["ParticlePool"];
		}
		
		public static Transform SpawnParticle(EParticleType particleType, Vector3 position) {
			// Every particle gets a depth of -1, whatever z the caller passed.
			position.z = -1f;
			Transform particlePref = null;
			switch(particleType) {
				case EParticleType.Appear :
					particlePref = DataManager.R.appearParticle;
					break;
				case EParticleType.TakeDamage :
					particlePref = DataManager.R.takeDamageParticle;
					break;
				case EParticleType.Eat :
					particlePref = DataManager.R.eatParticle;
					break;
				case EParticleType.Draw :
					particlePref = DataManager.R.drawParticle;
					break;
				case EParticleType.Die :
					particlePref = DataManager.R.dieParticle;
					break;
				case EParticleType.EmpDead:
					particlePref = DataManager.R.empDeadParticle;
					break;
				// An unlisted type leaves the prefab null, and that null still goes to the pool's
				// Spawn.
				default:
					break;
			}
			// Returns null when no SpawnManager has woken yet, so callers need to check the
			// result.
			return instance ? instance.particlePool.Spawn(particlePref, position, Quaternion.identity) : null;
		}
		
		public static void DespawnParticle(Transform targetParticle) {
			instance.particlePool.Despawn(targetParticle);
		}
	}
}
