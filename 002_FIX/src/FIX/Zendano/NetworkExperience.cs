/*
 * Replicates a BaseExperience's attack, health, speed, experience and level from server to clients
 * with SyncVars. On the server, change events from the experience object write the matching
 * SyncVar, and InitServerData seeds all six values at start. On clients, each hook writes both the
 * experience object and the field. At Start only clients that do not own this player copy the
 * synced values in, so the local player's own experience object keeps its values.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
	public class NetworkExperience : NetworkBehaviour
	{
		[SyncVar(hook = "SyncAttack")]
		public float networkAttack;
		[SyncVar(hook = "SyncHealth")]
		public float networkHealth;
		[SyncVar(hook = "SyncSpeed")]
		public float networkSpeed;
		[SyncVar(hook = "SyncExp")]
		public int networkExp;		//현재 경험치
		[SyncVar(hook = "SyncLevelUpExp")]
		public int networkLevelUpExp;	//레벨업에 필요한 경험치
		[SyncVar(hook = "SyncLevel")]
		public int networkLevel;		//현재 레벨
		
		/// <summary>
		/// Taken from this object or a parent in Awake and needed by every other method.
		/// </summary>
		public BaseExperience baseExperience;

		private void Awake()
		{
			baseExperience = GetComponentInParent<BaseExperience>();
		}
		public override void OnStartServer()
		{
			if (NetworkManagerController.IsClient) return;
			InitServerEvent();
			InitServerData();
		}
		//클라이언트 동기화
		private void Start()
		{
			if (NetworkManagerController.IsClient)
			{
				// The local player skips the initial copy and keeps its own values; remote players
				// take the server's.
				if (!isLocalPlayer)
				{
					InitClientData();
				}
			}
		}
		/// <summary>
		/// Server-only wiring; each handler only sets its SyncVar so UNet sends it.
		/// </summary>
		public void InitServerEvent()
		{
			baseExperience.EventChangeAttack += OnChangeAttack;
			baseExperience.EventChangeHealth += OnChangeHealth;
			baseExperience.EventChangeSpeed += OnChangeSpeed;
			baseExperience.EventChangeExp += OnChangeExp;
			baseExperience.EventChangeLevelUpExp += OnChangeLevelUpExp;
			baseExperience.EventChangeLevel += OnChangeLevel;
		}
		public void InitServerData()
		{
			networkAttack = baseExperience.Attack;
			networkHealth = baseExperience.Health;
			networkSpeed = baseExperience.Speed;
			networkExp = baseExperience.Exp;
			networkLevelUpExp = baseExperience.LevelUpExp;
			networkLevel = baseExperience.Level;
		}
		public void InitClientData()
		{
			baseExperience.Attack = networkAttack;
			baseExperience.Health = networkHealth;
			baseExperience.Speed = networkSpeed;
			baseExperience.Exp = networkExp;
			baseExperience.LevelUpExp = networkLevelUpExp;
			baseExperience.Level = networkLevel;
		}
		public void SyncAttack(float attack)
		{
			baseExperience.Attack = attack;
			networkAttack = attack;
		}
		public void OnChangeAttack(float attack)
		{
			networkAttack = attack;
		}
		public void SyncHealth(float health)
		{
			baseExperience.Health = health;
			networkHealth = health;
		}
		public void OnChangeHealth(float health)
		{
			networkHealth = health;
		}
		public void SyncSpeed(float speed)
		{
			baseExperience.Speed = speed;
			networkSpeed = speed;
		}
		public void OnChangeSpeed(float speed)
		{
			networkSpeed = speed;
		}
		/// <summary>
		/// The hook sets the field itself, since UNet leaves a hooked field unchanged.
		/// </summary>
		public void SyncExp(int exp)
		{
			baseExperience.Exp = exp;
			networkExp = exp;
		}
		public void OnChangeExp(int exp)
		{
			networkExp = exp;
		}
		public void SyncLevelUpExp(int levelUpExp)
		{
			baseExperience.LevelUpExp = levelUpExp;
			networkLevelUpExp = levelUpExp;
		}
		public void OnChangeLevelUpExp(int levelUpExp)
		{
			networkLevelUpExp = levelUpExp;
		}
		public void SyncLevel(int level)
		{
			baseExperience.Level = level;
			networkLevel = level;
		}
		public void OnChangeLevel(int level)
		{
			networkLevel = level;
		}



	}
}
