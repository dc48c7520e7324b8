/*
 * Bot player whose setup splits by side. On the server, Start spawns it over the network, pushes
 * nearby bodies away, plays an appear effect and sets its collider radius; on clients it only
 * loads client data. It is destroyed one second after death.
 */
using UnityEngine.Networking;

using UnityEngine;
using Snart;


namespace FIX.Zendano {
	public class NetworkAIBot : NetworkPlayer {
		public BaseAIBot baseAIBot;


		override protected void Awake() {
			base.Awake();

			baseAIBot = GetComponentInParent<BaseAIBot>();
		}


		public override void OnStartServer() {
			// skip from client side call!
			if (NetworkManagerController.IsClient) {
				return;
			}

			// For Local Network Object
			InitServerEvent();
			// level default data.
			InitServerData();
		}

		public override void Start() {
			if (NetworkManagerController.IsClient) {
				InitClientData();
			} else {
				NetworkServer.Spawn(gameObject);
				Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, 6f);

				foreach (Collider2D col in cols) {
					if (col.attachedRigidbody) {
						// Impulse of 3 pointing away from the bot, e.g. a body 3 right and 4 up
						// gets (1.8, 2.4).
						col.attachedRigidbody.AddForce((col.transform.position - transform.position).normalized * 3f, ForceMode2D.Impulse);
					}
				}

				RpcSpawnParticle((int)EParticleType.Appear, transform.position);

				basePlayer.mainCollider.radius = 0.55f;
			}
		}

		public override void OnDead(BaseBlock attacker) {

			base.OnDead(attacker);
			// Remove after a certain seconds
			Destroy(gameObject, 1f);
		}

		#region UNetVersion
		private void UNetVersion() { }
		public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
			return base.OnSerialize(writer, forceAll);
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState) {
			base.OnDeserialize(reader, initialState);
			return;
		}
		#endregion
	}
}
