/*
 * Network-side singleton that wraps BaseGameManager: on server start it spawns the
 * asyncDataManager object, and its methods pass block choice, battle code and particle requests
 * on.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
	public class NetworkGameManager : NetworkBehaviour
	{
		private static NetworkGameManager instance;

		public static NetworkGameManager Instance { get { return instance; } }

		public BaseGameManager baseGameManager;

		private void Awake()
		{
			// The most recently awoken instance becomes Instance.
			instance = this;
		}
		public override void OnStartServer()
		{
			NetworkServer.Spawn(baseGameManager.asyncDataManager.gameObject);
			InitServerEvent();
			
		}
		
		public virtual void InitServerEvent()
		{

		}

		public void ChoiceRandomBlock(BaseBlock block)
		{
			if (!NetworkManagerController.IsServer)
				return;
			baseGameManager.ChoiceRandomBlock(block);
			
		}
		public int GetBattleCode()
		{
			return baseGameManager.GetBattleCode();
		}

		public void SpawnParticle(NetworkPlayer owner,EParticleType particleType, Vector3 pos)
		{
			owner.RpcSpawnParticle((int)particleType, pos);
		}

		public void OnSpawnParticle(EParticleType particleType, Vector3 pos)
		{
			// Sends one RPC through the local player as soon as any non-null player entry is
			// found; with no such entry nothing is sent.
			for (int i = 0; i < baseGameManager.PlayerList.Count; i++)
			{
				if (baseGameManager.PlayerList[i])
				{
					DataManager.networkLocalPlayer.RpcSpawnParticle((int)particleType,pos);
					break;
				}
			}
		}
	}
}
