using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Networking = UnityEngine.Networking;

namespace FIX.Zendano
{
	/// <summary>
	/// 시야 범위 안의 대상에게만 오브젝트가 보이도록 관찰자를 관리
	/// </summary>
	public class NetworkVisibilityChecker : Networking.NetworkBehaviour
	{
		private Networking.NetworkIdentity networkIdentity;
		private BasePlayer localPlayer;
		private List<BasePlayer> playerList;
		private Coroutine routineRebuildObservers;
		/// <summary>
		/// Radius of the physics query. CheckVisible then applies VisibleRange, so a player must be
		/// within both.
		/// </summary>
		public float visRange = 30f;
		// 동기화 인터벌(단위 : 프레임)
		public int intervalFrame = 30;
		// 처음 한 번만 초기화 플래그로 RebuildObservers 호출
		private bool isFirst = true;

		private void Awake()
		{
			networkIdentity = GetComponent<Networking.NetworkIdentity>();
			localPlayer = GetComponent<BasePlayer>();
		}

		private void OnEnable()
		{
			// initialize is true only on the first enable.
			networkIdentity.RebuildObservers(isFirst);
			isFirst = false;

			routineRebuildObservers = StartCoroutine(CoRebuildObservers());
		}

		private void OnDisable()
		{
			if (routineRebuildObservers != null)
			{
				// This stops every coroutine on this behaviour, not only the rebuild loop.
				StopAllCoroutines();
				routineRebuildObservers = null;
			}
		}

		/// <summary>
		/// 0.5초마다 rebuildObservers 호출하여 오브젝트 표시여부결정
		/// </summary>
		private IEnumerator CoRebuildObservers()
		{
			// The loop ends once the component is destroyed, because of Unity's object truth test.
			while (this)
			{
				yield return new WaitForSeconds(0.5f);

				if (networkIdentity != null)
				{
					networkIdentity.RebuildObservers(isFirst);
				}
			}
		}

		/// <summary>
		/// 새 연결을 관찰자로 추가하지 않음
		/// </summary>
		public override bool OnCheckObserver(Networking.NetworkConnection conn)
		{
			// New connections are never added when they connect; they can only become observers at
			// the next rebuild.
			return false;
		}

		/// <summary>
		/// 시야 범위 안의 플레이어 연결을 관찰자로 추가
		/// 최상위 랭커는 모든 플레이어 연결을 관찰자로 추가
		/// </summary>
		public override bool OnRebuildObservers(HashSet<Networking.NetworkConnection> observers, bool initialize)
		{
			// Only objects with 2D colliders are found.
			var hitColliders = Physics2D.OverlapCircleAll(transform.position, this.visRange);
			// visible 범위의 player만 connection 추가
			foreach (var hitCollider in hitColliders)
			{
				var hitPlayer = hitCollider.GetComponent<BasePlayer>();

				if (hitPlayer != null)
				{
					if (hitPlayer.IsClientOverNetwork)
					{
						if (CheckVisible(hitPlayer))
							if (hitPlayer.networkPlayer.connectionToClient != null)
								observers.Add(hitPlayer.networkPlayer.connectionToClient);
					}
				}
			}

			// 최상위 랭커는 모두에게 보이도록 설정
			if (localPlayer)
			{
				// The first rebuild with a local player only caches the list, so top-ranker
				// observers are added from the second rebuild on.
				if (playerList == null)
				{
					playerList = NetworkGameManager.Instance.baseGameManager.PlayerList;
				}
				else
				{
					if (localPlayer.TopRanker == true)
					{
						for (var i = 0; i < this.playerList.Count; ++i)
						{
							if (this.playerList[i])
							{
								var identity = this.playerList[i].GetComponent<Networking.NetworkIdentity>();
								if (identity.connectionToClient != null)
									observers.Add(identity.connectionToClient);
							}
						}
					}
				}
			}
			// Returning true makes UNet use this set instead of the default observers.
			return true;
		}
		/// <summary>
		/// 보여야하는지 여부 리턴
		/// </summary>
		public bool CheckVisible(BasePlayer player)
		{
			// With a BasePlayer on this object, its own VisibleRange decides; otherwise the other
			// player's range decides.
			if (localPlayer)
			{
				if (ChanzioUtils.CheckVisibleDistance(transform.position, player.transform.position, localPlayer.VisibleRange) == true)
					return true;
			} else
			{
				if (ChanzioUtils.CheckVisibleDistance(transform.position, player.transform.position, player.VisibleRange) == true)
					return true;
			}

			return false;
		}

		private void UNetVersion() { }

		public override bool OnSerialize(Networking.NetworkWriter writer, bool forceAll)
		{
			return false;
		}

		public override void OnDeserialize(Networking.NetworkReader reader, bool initialState)
		{
		}
	}
}
