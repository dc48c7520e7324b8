/*
 * Mirrors a BaseBlock's stats and state across the network with UNet SyncVars. On the server,
 * InitServerEvent subscribes to the block's change events so each OnChange handler copies the new
 * value into its SyncVar, and InitServerData seeds all SyncVars once. On clients, InitClientData
 * copies the values already received into the block at Start, and the Sync hooks keep it current
 * afterwards. Damage, healing and death requests reach the block only on the server, while visual
 * effects such as the death shrink reach clients through ClientRpc calls.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
	public class NetworkBlock : NetworkBehaviour
	{
		[SyncVar(hook = "SyncMaxHP")]
		public int networkMaxHP = 1;
		[SyncVar(hook = "SyncHP")]
		public int networkHP = 1;
		[SyncVar(hook = "SyncDamage")]
		public float networkDamage = 10f;
		[SyncVar(hook = "SyncIsRotating")]
		public bool networkIsRotating;
		[SyncVar(hook = "SyncIsDead")]
		public bool networkIsDead;
		[SyncVar(hook = "SyncScaleType")]
		public EScaleType networkScaleType = EScaleType.None;
		[SyncVar(hook = "SyncShapeType")]
		public EShapeType networkShapeType = EShapeType.None;

		/// <summary>
		/// Found on this object or a parent in Awake; every other method assumes it is non-null.
		/// </summary>
		public BaseBlock baseBlock;

		protected virtual void Awake()
		{
			baseBlock = GetComponentInParent<BaseBlock>();
		}
		public override void OnStartServer()
		{
			// Skipped when NetworkManagerController reports a client, so event wiring and seeding
			// happen only in a server process.
			if (NetworkManagerController.IsClient) return;
			InitServerEvent();
			InitServerData();
		}
		//클라이언트 동기화
		public virtual void Start()
		{
			// Clients pull the values already held in the SyncVars into the block; the server
			// instead spawns the object so clients receive it.
			if (NetworkManagerController.IsClient)
			{
				InitClientData();
				return;
			}
			else if (NetworkManagerController.IsServer)
			{
				NetworkServer.Spawn(gameObject);
			}
		}
		/// <summary>
		/// Each OnChange handler only writes its SyncVar, which UNet then sends to clients.
		/// </summary>
		public virtual void InitServerEvent()
		{
			baseBlock.EventChangeMaxHP += OnChangeMaxHP;
			baseBlock.EventChangeHP += OnChangeHP;
			baseBlock.EventChangeDamage += OnChangeDamage;
			baseBlock.EventChangeIsRotating += OnChangeIsRotating;
			baseBlock.EventChangeIsDead += OnChangeIsDead;
			baseBlock.EventChangeScaleType += OnChangeScaleType;
			baseBlock.EventChangeShapeType += OnChangeShapeType;
			baseBlock.EventDead += OnDead;
		}
		public virtual void InitServerData()
		{
			networkMaxHP = baseBlock.MaxHP;
			networkHP = baseBlock.HP;
			networkDamage = baseBlock.Damage;
			networkIsRotating = baseBlock.IsRotating;
			networkIsDead = baseBlock.IsDead;
			networkScaleType = baseBlock.ScaleType;
			networkShapeType = baseBlock.ShapeType;
		}
		public virtual void InitClientData()
		{
			baseBlock.MaxHP = networkMaxHP;
			baseBlock.HP = networkHP;
			baseBlock.Damage = networkDamage;
			baseBlock.IsRotating = networkIsRotating;
			baseBlock.IsDead = networkIsDead;
			baseBlock.ScaleType = networkScaleType;
			baseBlock.ShapeType = networkShapeType;
		}

		
		/// <summary>
		/// Each hook sets its field as well as the block, because in UNet a field with a hook is
		/// not updated automatically when the hook runs.
		/// </summary>
		public void SyncMaxHP(int maxHP)
		{
			baseBlock.MaxHP = maxHP;
			networkMaxHP = maxHP;
		}
		/// <summary>
		/// Server side: keeps the SyncVar in step with the block so the change replicates.
		/// </summary>
		public void OnChangeMaxHP(int maxHP)
		{
			networkMaxHP = maxHP;
		}
		public void SyncHP(int hp)
		{
			baseBlock.HP = hp;
			networkHP = hp;
		}
		public void OnChangeHP(int hp)
		{
			networkHP = hp;
		}
		public void SyncDamage(float damage)
		{
			baseBlock.Damage = damage;
			networkDamage = damage;
		}
		public void OnChangeDamage(float damage)
		{
			networkDamage = damage;
		}
		public void SyncIsRotating(bool isRotating)
		{
			baseBlock.IsRotating = isRotating;
			networkIsRotating = isRotating;
		}
		public void OnChangeIsRotating(bool isRotating)
		{
			networkIsRotating = isRotating;
		}

		public void SyncIsDead(bool isDead)
		{
			baseBlock.IsDead = isDead;
			networkIsDead = isDead;
		}
		public void OnChangeIsDead(bool isDead)
		{
			networkIsDead = isDead;
		}
		protected void SyncScaleType(EScaleType scaleType)
		{
			baseBlock.ScaleType = scaleType;
			networkScaleType = scaleType;
		}
		public void OnChangeScaleType(EScaleType scaleType)
		{
			networkScaleType = scaleType;
		}
		protected void SyncShapeType(EShapeType shapeType)
		{
			baseBlock.ShapeType = shapeType;
			networkShapeType = shapeType;
		}
		public void OnChangeShapeType(EShapeType shapeType)
		{
			networkShapeType = shapeType;
		}
		/// <summary>
		/// Raised by the block's EventDead on the server; the attacker is not used here, and
		/// clients shrink the block to scale 0.
		/// </summary>
		public virtual void OnDead(BaseBlock attacker)
		{
			RpcDead();
		}

		[ClientRpc]
		public virtual void RpcDead()
		{
			baseBlock.DOChangeScale(0);
		}

		protected virtual void FixedUpdate()
		{
			// Rotation runs only where IsServer is false, so the server never rotates the block
			// itself.
			if (NetworkManagerController.IsServer)
			{
				return;
			}
			baseBlock.Rotator();
		}
		protected virtual void OnDestroy()
		{
			StopAllCoroutines();
		}
		
		/// <summary>
		/// Lets the server push an exact rotation angle to every client's block.
		/// </summary>
		[ClientRpc]
		private void RpcSetRotAngle(float rotAngle)
		{
			baseBlock.rotAngle = rotAngle;
		}
		
		public void Dead(BaseBlock attacker)
		{
			if (NetworkManagerController.IsClient)
				return;
			baseBlock.Dead(attacker);
		}
		public void TakeDamage(BaseBlock attacker, float damage)
		{
			// Uses the behaviour's own isServer flag rather than NetworkManagerController, unlike
			// Dead.
			if (!isServer)
				return;
			baseBlock.TakeDamage(attacker, damage);
		}
		public float Heal(float healRatio, float healFactor)
		{
			// Non-server callers always get 0.
			if (!isServer)
				return 0;
			return baseBlock.Heal(healRatio, healFactor);
		}
		/// <summary>
		/// Runs on the server when a client with authority calls it; the Rpc variant below plays
		/// the same scale tween on clients.
		/// </summary>
		[Command]
		public void CmdDOChangeScale(float targetScale)
		{
			baseBlock.DOChangeScale(targetScale);
		}
		[ClientRpc]
		public void RpcDOChangeScale(float targetScale)
		{
			baseBlock.DOChangeScale(targetScale);
		}
	}
}
