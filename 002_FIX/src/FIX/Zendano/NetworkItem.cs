/*
 * Mirrors a BaseItem's value and origin scale across the network with UNET. On the server, the
 * item's change and use events write into SyncVars, and those SyncVars replicate to clients.
 * Client hooks copy each incoming value back into the BaseItem. Clients also pull the current
 * synced values into the item at Start. Server-side uses are sent to clients as RPCs that shrink
 * the item to zero and disable its collider.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
    public class NetworkItem : UnityEngine.Networking.NetworkBehaviour
    {
        public BaseItem baseItem;

        [SyncVar(hook = "SyncValue")]
        public float networkValue = 0;

        [SyncVar(hook = "SyncOriginScale")]
        public float networkOriginScale = 1;

        void Awake()
        {
            baseItem = GetComponent<BaseItem>();
        }

        public override void OnStartServer()
        {
            // Skipped when NetworkManagerController.IsClient is set, so event wiring and the first
            // data sync happen only on the server side.
            if (NetworkManagerController.IsClient) return;
            InitServerEvent();
            InitServerData();
        }

        public virtual void Start()
        {
            if (NetworkManagerController.IsClient)
            {
                InitClientData();
            }
            else if (NetworkManagerController.IsServer)
            {
                // The server spawns its own object so clients receive it together with the current
                // SyncVar values.
                UnityEngine.Networking.NetworkServer.Spawn(gameObject);
            }
        }

        public void InitServerEvent()
        {
            baseItem.EventChangeOriginScale += OnChangeOriginScale;
            baseItem.EventChangeValue += OnChangeValue;
            baseItem.EventUseItem += OnUseItem;
        }

        public void InitServerData()
        {
            networkOriginScale = baseItem.OriginScale;
            networkValue = baseItem.Value;
        }

        public void InitClientData()
        {
            baseItem.OriginScale = networkOriginScale;
            baseItem.Value = networkValue;
        }

        public void SyncOriginScale(float originScale)
        {
            baseItem.OriginScale = originScale;
            // When a SyncVar has a hook, UNET does not assign the field itself, so the hook stores
            // the value to keep the field current.
            networkOriginScale = originScale;
        }

        public void OnChangeOriginScale(float originScale)
        {
            networkOriginScale = originScale;
        }

        public void SyncValue(float value)
        {
            baseItem.Value = value;
            networkValue = value;
        }

        public void OnChangeValue(float value)
        {
            networkValue = value;
        }

        public void OnUseItem(BaseItem item)
        {
            RpcUseOrDestroy();
        }

        public void OnSelfDestroy(BaseItem item)
        {
            RpcUseOrDestroy();
        }

        [ClientRpc]
        public void RpcUseOrDestroy()
        {
            baseItem.DOChangeScale(0f);
            baseItem.mainCollider.enabled = false;
        }

        [ClientRpc]
        public void RpcDelayActiveCollision(float delay)
        {
            baseItem.DelayActiveCollision(delay);
        }
    }
}
