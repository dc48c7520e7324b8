using System.Runtime.InteropServices;
using UnityEngine;
using Networking = UnityEngine.Networking;

namespace FIX.Zendano
{
	/// <summary>
	/// 스킬 관련
	/// </summary>
	public class NetworkSkill : Networking.NetworkBehaviour
	{
		/// <summary>
		/// Found on this object or a parent in Awake; every init and sync method below uses it
		/// without a null check.
		/// </summary>
		public BaseSkill baseSkill;

		/// <summary>
		/// 스킬 사용 중 여부
		/// </summary>
		[Networking.SyncVar(hook = "SyncIsSkillActivating")]
		public bool networkIsSkillActivating;
		/// <summary>
		/// 스킬 사용 가능 여부
		/// </summary>
		[Networking.SyncVar(hook = "SyncCanUse")]
		public bool networkCanUse = true;

		private void Awake()
		{
			baseSkill = GetComponentInParent<BaseSkill>();
		}

		/// <summary>
		/// 서버에서 실행 될 때
		/// </summary>
		public override void OnStartServer()
		{
			// Event wiring and the initial copy run only when NetworkManagerController.IsClient is
			// false; Start covers the other case.
			if (NetworkManagerController.IsClient)
				return;

			// Subscribing before the copy means any change after this point is forwarded;
			// InitServerData then takes the values current at start.
			InitServerEvent();
			InitServerData(); 
		}

		/// <summary>
		/// 클라이언트에서 실행 될 때
		/// </summary>
		void Start()
		{
			if (NetworkManagerController.IsClient)
				InitClientData();
		}

		/// <summary>
		/// 서버에서 실행 될 때 이벤트 초기화
		/// </summary>
		public void InitServerEvent()
		{
			baseSkill.EventChangeIsSkillActivating += OnChangeIsSkillActivating;
			baseSkill.EventChangeCanUse += OnChangeCanUse;
		}

		/// <summary>
		/// 서버에서 실행 될 때 데이터 초기화
		/// </summary>
		public void InitServerData()
		{
			// Written through the properties so the dirty bits are set and the values reach
			// clients.
			NetworknetworkIsSkillActivating = baseSkill.IsSkillActivating;
			NetworknetworkCanUse = baseSkill.CanUse;
		}

		/// <summary>
		/// 클라이언트에서 실행 될 때 초기화
		/// </summary>
		public void InitClientData()
		{
			// Applies the values that arrived with the initial state, which OnDeserialize stores
			// without calling the hooks.
			baseSkill.IsSkillActivating = networkIsSkillActivating;
			baseSkill.CanUse = networkCanUse;
		}

		#region Sync

		// hook을 통해 서버에서 받은 값을 스킬에 반영
		public void SyncIsSkillActivating(bool isSkillActivating)
		{
			baseSkill.IsSkillActivating = isSkillActivating;
			// When called from the property setter, syncVarHookGuard is already set, so this write
			// does not run the hook again.
			NetworknetworkIsSkillActivating = isSkillActivating;
		}
		// 서버에서 스킬 값이 변경되었을 때 동기화 변수에 반영
		public void OnChangeIsSkillActivating(bool isSkillActivating)
		{
			NetworknetworkIsSkillActivating = isSkillActivating;
		}
		// hook을 통해 서버에서 받은 값을 스킬에 반영
		public void SyncCanUse(bool canUse)
		{
			baseSkill.CanUse = canUse;
			NetworknetworkCanUse = canUse;
		}
		// 서버에서 스킬 값이 변경되었을 때 동기화 변수에 반영
		public void OnChangeCanUse(bool canUse)
		{
			NetworknetworkCanUse = canUse;
		}
		#endregion

		private void UNetVersion() { }

		#region SyncVar

		public bool NetworknetworkIsSkillActivating
		{
			get { return networkIsSkillActivating; }
			[param: In]
			set
			{
				// Dirty bit 1 belongs to networkIsSkillActivating and must match the masks in
				// OnSerialize and OnDeserialize.
				// On a host the local client gets no update message for its own change, so the
				// hook runs here; the guard stops re-entry when the hook writes back.
				if (Networking.NetworkServer.localClientActive && !this.syncVarHookGuard)
				{
					this.syncVarHookGuard = true;
					this.SyncIsSkillActivating(value);
					this.syncVarHookGuard = false;
				}
				this.SetSyncVar(value, ref networkIsSkillActivating, 1u);
			}
		}

		public bool NetworknetworkCanUse
		{
			get { return networkCanUse; }
			[param: In]
			set
			{
				// Dirty bit 2 belongs to networkCanUse.
				if (Networking.NetworkServer.localClientActive && !this.syncVarHookGuard)
				{
					this.syncVarHookGuard = true;
					this.SyncCanUse(value);
					this.syncVarHookGuard = false;
				}
				this.SetSyncVar(value, ref networkCanUse, 2u);
			}
		}
		#endregion
		/// <summary>
		/// SyncVar 값을 쓰는 함수
		/// dirty 비트 하나하나를 체크하여 변경된 값만 전송하도록 함
		/// </summary>
		public override bool OnSerialize(Networking.NetworkWriter writer, bool forceAll)
		{
			// Both values go out with no mask; OnDeserialize reads exactly two booleans in this
			// order when initialState is true.
			if (forceAll)
			{
				writer.Write(networkIsSkillActivating);
				writer.Write(networkCanUse);
				return true;
			}

			var wroteDirtyBits = false;

			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!wroteDirtyBits)
				{
					// The mask goes out once, ahead of the first changed value. For example, if
					// both values changed the mask is 3 followed by two booleans; if only CanUse
					// changed it is 2 followed by one boolean.
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteDirtyBits = true;
				}
				writer.Write(networkIsSkillActivating);
			}

			if ((base.syncVarDirtyBits & 2u) != 0u)
			{
				if (!wroteDirtyBits)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteDirtyBits = true;
				}
				writer.Write(networkCanUse);
			}

			if (!wroteDirtyBits)
			{
				writer.WritePackedUInt32(this.syncVarDirtyBits);
			}
			return wroteDirtyBits;
		}
		/// <summary>
		/// SyncVar 값을 읽는 함수
		/// dirty 비트 하나하나를 체크하여 변경된 값만 반영하도록 함
		/// </summary>
		public override void OnDeserialize(Networking.NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				networkIsSkillActivating = reader.ReadBoolean();
				networkCanUse = reader.ReadBoolean();
				return;
			}

			// Bits are tested in the same order they were written, so bit 1 is read before bit 2.
			var dirtyBits = (int)reader.ReadPackedUInt32();
			if ((dirtyBits & 1) != 0)
			{
				SyncIsSkillActivating(reader.ReadBoolean());
			}
			if ((dirtyBits & 2) != 0)
			{
				SyncCanUse(reader.ReadBoolean());
			}
		}
	}
}
