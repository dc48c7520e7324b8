using System;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

/* NetworkManager. 서버-클라간 데이터 동기화 관리 스크립트.
 * 
 * Blocks이나 Block에 NetworkBehaviour를 상속받는 형태로 동기화할 필요한 변수를 NetworkBehaviour 스크립트에 추가하여 사용한다.
 * 
 * SyncVar는 동기화할 변수에 선언해주면 클라-서버 간 데이터 동기화를 위한 클라이언트 측 변수로 지정된다.
 * SyncVar(hook = "SyncBattleCode")와 같이 hook을 사용하면 클라이언트 측 변수가 변경될 때 해당 함수를 호출해준다.
 * 
 * 클라이언트 측의 SyncVar변수를 변경하는 함수인 SyncBattleCode 내부에는 실질적인 데이터의 동기화를 진행하는 코드를 추가해줘야한다.
 * 
 * ex.
 * 
 * 1. SyncVar 변수와 변수가 바뀔 때 실행할 함수 선언
    [SyncVar (hook = "SyncBattleCode")]
    public int networkBattleCode;
 * 
 * 2. 지정한 함수 작성
     public void SyncBattleCode(int battleCode)
     {
         basePlayer.BattleCode = battleCode;

         // NetLevel에 선언된 SyncVar 변수에 대한 값변경은 hook과 관계없이 클라이언트에 적용 되지 않으므로 
         // networkBattleCode 변수에 복사해준다.
         NetworknetworkBattleCode = battleCode;
     }

     public void OnChangeBattleCode(int battleCode)
     {
         NetworknetworkBattleCode = battleCode;
     }
 * 
 * local 에서도 Host에서도 setter를 사용하여 값을 변경하면 hook도 불러와짐. local에서도 SyncVar 값을 변경되므로
 * 해당 값의 초기화
 * 같은 이유로 서버 타이머 진행에 대해서는 state처리해서 안해줘도 서버에서만 진행
 */


#if !UNITY_WEBGL
namespace FIX.Zendano
{
    /* network 값이 변경될 때 실행되는 함수, 명령 대해서 작성.
     * 
     * network 값 변경에 대해서 property에서 OnChange-함수도 생각
     * 
     * OnChange 함수는 serverOnly로 작성. 
     * clientOnly or both면 값 변경이 동기화 될 때마다 해당 클라이언트가 OnChange로 서버에 변경 신호를 보냄. 서버 Host를 사용한다면 중복호출.
     */
    public class NetworkPlayer : NetworkBlock
    {
        public BasePlayer basePlayer;

        public NetworkSkill networkSkill;

        [SyncVar(hook = "SyncUserName")]
        public string networkUserName = string.Empty;

        [SyncVar(hook = "SyncBattleCode")]
        public int networkBattleCode;

        [SyncVar(hook = "SyncFiveLevelCnt")]
        public int networkFiveLevelCnt;

        [SyncVar(hook = "SyncAccel")]
        public float networkAccel = 4000f;

        [SyncVar(hook = "SyncMaxIdleSqrMagnitude")]
        public float networkMaxIdleSqrMagnitude = 2.5f;

        [SyncVar(hook = "SyncMaxBoostSqrMagnitude")]
        public float networkMaxBoostSqrMagnitude = 5f;

        [SyncVar(hook = "SyncMaxBoostGauge")]
        public float networkMaxBoostGauge = 10f;

        [SyncVar(hook = "SyncBoostGauge")]
        public float networkBoostGauge;

        [SyncVar(hook = "SyncBoostGaugeRecoveryPerSec")]
        public float networkBoostGaugeRecoveryPerSec = 1;

        [SyncVar(hook = "SyncBoostGaugeConsumptionPerSec")]
        public float networkBoostGaugeConsumptionPerSec = 4;

        [SyncVar(hook = "SyncVisibleRange")]
        public float networkVisibleRange = 6;

        [SyncVar(hook = "SyncAttackDelay")]
        public float networkAttackDelay = 0.15f;

        [SyncVar(hook = "SyncFirstRanker")]
        public bool networkFirstRanker = false;

        [SyncVar(hook = "SyncTopRanker")]
        public bool networkTopRanker = false;

        [SyncVar(hook = "SyncPlayerState")]
        public EPlayerState networkPlayerState = EPlayerState.None;

        IDisposable observerStop;

        protected override void Awake()
        {
            base.Awake();

            baseBlock = GetComponentInParent<BaseBlock>();
            basePlayer = baseBlock as BasePlayer;

            basePlayer.networkPlayer = this;
            networkSkill = GetComponentInParent<NetworkSkill>();
        }


        /* when Player spawned on server side */
        public override void OnStartServer()
        {
            if (NetworkManagerController.IsClient)
                return;

            InitServerEvent();

            // networkSerializeData 초기화는 ServerGameInit(), ClientGameInit()에서 해주는데 
	        // 서버의 경우 위 코드와 ServerGameInit()사이에 Spawn이 와서 Block이 스폰되기 전에 networkSerializeData를 체크해서 초기화 
            InitServerData();
        }


        public override void Start()
        {

            #region player property
            if (isLocalPlayer)
            {
                basePlayer.isLocalPlayer = true;
                DataManager.networkLocalPlayer = this;
            }

            #endregion 

            #region network property

            if (NetworkManagerController.IsClient)
            {
                if (isLocalPlayer)
                {
                    // data init
                }
                else
                {
                    InitClientData();
                }

                return;
            }

            /* 서버 세팅을 위한 INIT 함수들.
             * 
             * BaseBlock의 OnStartServer가 UNET에서 호출되고, Server의 SyncList에 Block을 추가하고 나서(SpawnWithClientAuthority) OnStartClient()와 Start()가 호출.
             * 
             * syncList에 Block이 추가되기 전에 해당 함수들이 호출된다면 클라이언트가 SyncList에서 대기하고 있지 않거나, 
             * 해당 함수가 호출되는 Block에 대한 클라이언트 SyncList가 구성되지 않은 상태로 호출되므로
             * 함수 선언 시 주의할 것.
             */
            // server property init

            Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, 6f);

            foreach (Collider2D col in cols)
            {
                if (col.attachedRigidbody)
                {
                    col.attachedRigidbody.AddForce((col.transform.position - transform.position).normalized * 3f, ForceMode2D.Impulse);
                }
            }

            RpcSpawnParticle((int)EParticleType.Appear, transform.position);

            basePlayer.mainCollider.radius = 0.55f;
            #endregion
        }

        public override void InitServerEvent()
        {
            // networkPlayer 변수가 변할 때마다 OnChange 함수에서 현재 변수 값을 동기화 변수에 복사
            base.InitServerEvent();

            basePlayer.EventChangeUserName += OnChangeUserName;
            basePlayer.EventChangeBattleCode += OnChangeBattleCode;
            basePlayer.EventChangeFiveLevelCnt += OnChangeFiveLevelCnt;
            basePlayer.EventChangeAccel += OnChangeAccel;
            basePlayer.EventChangeMaxIdleSqrMagnitude += OnChangeMaxIdleSqrMagnitude;
            basePlayer.EventChangeMaxBoostSqrMagnitude += OnChangeMaxBoostSqrMagnitude;
            basePlayer.EventChangeMaxBoostGauge += OnChangeMaxBoostGauge;
            basePlayer.EventChangeBoostGauge += OnChangeBoostGauge;
            basePlayer.EventChangeBoostGaugeRecoveryPerSec += OnChangeBoostGaugeRecoveryPerSec;
            basePlayer.EventChangeBoostGaugeConsumptionPerSec += OnChangeBoostGaugeConsumptionPerSec;
            basePlayer.EventChangeVisibleRange += OnChangeVisibleRange;
            basePlayer.EventChangeAttackDelay += OnChangeAttackDelay;
            basePlayer.EventChangeFirstRanker += OnChangeFirstRanker;
            basePlayer.EventChangeTopRanker += OnChangeTopRanker;
            basePlayer.EventChangePlayerState += OnChangePlayerState;

            basePlayer.EventContactDraw += OnContactDraw;
            basePlayer.EventTakeDamage += OnTakeDamage;
            basePlayer.EventHeal += OnHeal;
        }

        #region Custom Init Functions
        /* networkSerializeData 초기화는 ServerGameInit(), ClientGameInit()에서 해주는데 
         * 서버의 경우 위 코드와 ServerGameInit() 사이에 Spawn이 와서 Block이 스폰되기 전에 networkSerializeData를 체크해서 초기화 */
        public override void InitServerData() 
        {
            base.InitServerData();
            networkBattleCode = basePlayer.BattleCode;
            networkFiveLevelCnt = basePlayer.FiveLevelCnt;
            networkAccel = basePlayer.Accel;
            networkMaxIdleSqrMagnitude = basePlayer.MaxIdleSqrMagnitude;
            networkMaxBoostSqrMagnitude = basePlayer.MaxBoostSqrMagnitude;
            networkMaxBoostGauge = basePlayer.MaxBoostGauge;
            networkBoostGauge = basePlayer.BoostGauge;
            networkBoostGaugeRecoveryPerSec = basePlayer.BoostGaugeRecoveryPerSec;
            networkBoostGaugeConsumptionPerSec = basePlayer.BoostGaugeConsumptionPerSec;
            networkVisibleRange = basePlayer.VisibleRange;
            networkAttackDelay = basePlayer.AttackDelay;
            networkFirstRanker = basePlayer.FirstRanker;
            networkTopRanker = basePlayer.TopRanker;
            networkPlayerState = basePlayer.PlayerState;
        }

        public override void InitClientData()
        {
            base.InitClientData();

            basePlayer.UserName = networkUserName;
            basePlayer.BattleCode = networkBattleCode;
            basePlayer.FiveLevelCnt = networkFiveLevelCnt;
            basePlayer.Accel = networkAccel;
            basePlayer.MaxIdleSqrMagnitude = networkMaxIdleSqrMagnitude;
            basePlayer.MaxBoostSqrMagnitude = networkMaxBoostSqrMagnitude;
            basePlayer.MaxBoostGauge = networkMaxBoostGauge;
            basePlayer.BoostGauge = networkBoostGauge;
            basePlayer.BoostGaugeRecoveryPerSec = networkBoostGaugeRecoveryPerSec;
            basePlayer.BoostGaugeConsumptionPerSec = networkBoostGaugeConsumptionPerSec;
            basePlayer.VisibleRange = networkVisibleRange;
            basePlayer.AttackDelay = networkAttackDelay;
            basePlayer.FirstRanker = networkFirstRanker;
            basePlayer.TopRanker = networkTopRanker;
            basePlayer.PlayerState = networkPlayerState;            
            basePlayer.ChangeShapeInlineMaterial(networkShapeType, networkFiveLevelCnt);
        }
        #endregion

        void Update()
        {
            if (networkHP <= 0 && networkPlayerState != EPlayerState.Dead)
                basePlayer.PlayerState = EPlayerState.Dead;
        }

        #region SetProperties
        public void SyncUserName(string userName)
        {
            basePlayer.UserName = userName;

            networkUserName = userName;
        }

        public void OnChangeUserName(string userName)
        {
            networkUserName = userName;
        }

        public void SyncBattleCode(int battleCode)
        {
            basePlayer.BattleCode = battleCode;

            networkBattleCode = battleCode;
        }

        public void OnChangeBattleCode(int battleCode)
        {
            networkBattleCode = battleCode;
        }

        public void SyncFiveLevelCnt(int fiveLevelCnt)
        {
            basePlayer.FiveLevelCnt = fiveLevelCnt;

            networkFiveLevelCnt = fiveLevelCnt;
        }

        public void OnChangeFiveLevelCnt(int fiveLevelCnt)
        {
            networkFiveLevelCnt = fiveLevelCnt;
        }

        public void SyncAccel(float accel)
        {
            basePlayer.Accel = accel;

            networkAccel = accel;
        }

        public void OnChangeAccel(float accel)
        {
            networkAccel = accel;
        }

        public void SyncMaxIdleSqrMagnitude(float maxIdleSqrMagnitude)
        {
            basePlayer.MaxIdleSqrMagnitude = maxIdleSqrMagnitude;

            networkMaxIdleSqrMagnitude = maxIdleSqrMagnitude;
        }

        public void OnChangeMaxIdleSqrMagnitude(float maxIdleSqrMagnitude)
        {
            networkMaxIdleSqrMagnitude = maxIdleSqrMagnitude;
        }

        public void SyncMaxBoostSqrMagnitude(float maxBoostSqrMagnitude)
        {
            basePlayer.MaxBoostSqrMagnitude = maxBoostSqrMagnitude;

            networkMaxBoostSqrMagnitude = maxBoostSqrMagnitude;
        }

        public void OnChangeMaxBoostSqrMagnitude(float maxBoostSqrMagnitude)
        {
            networkMaxBoostSqrMagnitude = maxBoostSqrMagnitude;
        }

        public void SyncMaxBoostGauge(float maxBoostGauge)
        {
            basePlayer.MaxBoostGauge = maxBoostGauge;

            networkMaxBoostGauge = maxBoostGauge;
        }

        public void OnChangeMaxBoostGauge(float maxBoostGauge)
        {
            networkMaxBoostGauge = maxBoostGauge;
        }

        public void SyncBoostGauge(float boostGauge)
        {
            basePlayer.BoostGauge = boostGauge;

            networkBoostGauge = boostGauge;
        }

        public void OnChangeBoostGauge(float boostGauge)
        {
            networkBoostGauge = boostGauge;
        }

        public void SyncBoostGaugeRecoveryPerSec(float boostGaugeRecoveryPerSec)
        {
            basePlayer.BoostGaugeRecoveryPerSec = boostGaugeRecoveryPerSec;

            networkBoostGaugeRecoveryPerSec = boostGaugeRecoveryPerSec;
        }

        public void OnChangeBoostGaugeRecoveryPerSec(float boostGaugeRecoveryPerSec)
        {
            networkBoostGaugeRecoveryPerSec = boostGaugeRecoveryPerSec;
        }

        public void SyncBoostGaugeConsumptionPerSec(float boostGaugeConsumptionPerSec)
        {
            basePlayer.BoostGaugeConsumptionPerSec = boostGaugeConsumptionPerSec;

            networkBoostGaugeConsumptionPerSec = boostGaugeConsumptionPerSec;
        }

        public void OnChangeBoostGaugeConsumptionPerSec(float boostGaugeConsumptionPerSec)
        {
            networkBoostGaugeConsumptionPerSec = boostGaugeConsumptionPerSec;
        }

        public void SyncVisibleRange(float visibleRange)
        {
            basePlayer.VisibleRange = visibleRange;

            networkVisibleRange = visibleRange;
        }

        public void OnChangeVisibleRange(float visibleRange)
        {
            networkVisibleRange = visibleRange;
        }

        public void SyncAttackDelay(float attackDelay)
        {
            basePlayer.AttackDelay = attackDelay;

            networkAttackDelay = attackDelay;
        }

        public void OnChangeAttackDelay(float attackDelay)
        {
            networkAttackDelay = attackDelay;
        }

        public void SyncFirstRanker(bool firstRanker)
        {
            basePlayer.FirstRanker = firstRanker;

            networkFirstRanker = firstRanker;
        }

        public void OnChangeFirstRanker(bool firstRanker)
        {
            networkFirstRanker = firstRanker;
        }

        public void SyncTopRanker(bool topRanker)
        {
            basePlayer.TopRanker = topRanker;

            networkTopRanker = topRanker;
        }

        public void OnChangeTopRanker(bool topRanker)
        {
            networkTopRanker = topRanker;
        }

        public void SyncPlayerState(EPlayerState playerState)
        {
            basePlayer.PlayerState = playerState;

            networkPlayerState = playerState;
        }

        public void OnChangePlayerState(EPlayerState playerState)
        {
            networkPlayerState = playerState;
        }

        #endregion

        #region Events

        public void OnContactDraw(Vector2 dir)
        {
            RpcContactDraw(dir);
        }

        [ClientRpc]
        public void RpcContactDraw(Vector2 dir)
        {
            // contact draw 는 BasePlayer에서 충돌 시 hp를 차감하는 로직을 구현하여 서버에서 체크하여
            // clientRPC로 호출. 서버 check만 되므로 local에 영향 없으므로 OnChange 함수로 처리X
            basePlayer.OnContactDraw(dir);
        }

        public void OnTakeDamage(float damage)
        {
            RpcTakeDamage(damage);
        }

        [ClientRpc]
        public void RpcTakeDamage(float damage)
        {
            // A dedicated server only sends this RPC; its body runs on the clients.
            if (NetworkManagerController.IsServer)
                return;
            if (networkHP - damage < 0)
                return;

            basePlayer.ScalePunch(Vector3.one * 0.3f, basePlayer.AttackDelay);
            basePlayer.EventTakeDamage(damage);
        }

        public void OnHeal(float healAmount)
        {
            RpcHeal(healAmount);
        }

        [ClientRpc]
        public void RpcHeal(float healAmount)
        {
            // A dedicated server only sends this RPC; its body runs on the clients.
            if (NetworkManagerController.IsServer)
                return;
            basePlayer.ScalePunch(Vector3.one * 0.3f, basePlayer.AttackDelay);
            basePlayer.EventHeal(healAmount);
        }

        #endregion

        #region Commands

        [Command]
        public void CmdBeginBoost() 
        { 
            basePlayer.BoostGauge--;
            basePlayer.PlayerState = EPlayerState.Boost;
        }

        [Command]
        public void CmdEndBoost() 
        {
            if (basePlayer.PlayerState == EPlayerState.Boost && basePlayer.PlayerState != EPlayerState.Dead)
                basePlayer.PlayerState = EPlayerState.Idle;
        }

        /* Flee Skill */
        [Command]
        public void CmdBeginSkill()
        {
            networkSkill.baseSkill.Activate();

            RpcBeginSkill();
        }

        [ClientRpc]
        public void RpcBeginSkill()
        {
            networkSkill.baseSkill.Activate();
        }

        [Command]
        public void CmdEndSkillCooltime() { networkSkill.baseSkill.CanUse = true; }

        #endregion

        #region Player Init Functions

        [Command]
        public void CmdSetName(string userName)
        {
            basePlayer.UserName = userName;
            basePlayer.BattleCode = NetworkGameManager.Instance.GetBattleCode();
        }

        [Command]
        protected void CmdInitServer()
        {
            // when client scene loaded means local player instance generated, prepare timer for respawn
            // if client scene loaded during the timer works fine enough, the order can be changed(for loop)

            networkPlayerState = EPlayerState.Prepare;

            Observable.IntervalFrame(20).First().Subscribe(_ =>
            {
                networkShapeType = (EShapeType)UnityEngine.Random.Range((int)EShapeType.Triangle, (int)EShapeType.Pentagon + 1);
                networkPlayerState = EPlayerState.Idle;

                basePlayer.ChangeShapeType(networkShapeType);
            });

            Debug.Log(string.Format("Player block named '{0}' for connection id {1} spawned.", networkUserName, connectionToClient.connectionId));
        }

        #endregion

        #region Server -> Client Notifications

        [ClientRpc]
        public void RpcStop(float duration)
        {
            // A dedicated server only sends this RPC; its body runs on the clients.
            if (NetworkManagerController.IsServer)
                return;
            if (observerStop != null)
            {
                observerStop.Dispose();
                observerStop = null;
            }

            // twinkle and stop particle
            ChanzioUtils.TwinkleMaterialColor(basePlayer.arrTwinkleRenderer[(int)networkShapeType], DataManager.C.stopColor, 0.2f);
            basePlayer.stopParticle.Play();
            SoundManager.Instance.PlaySFX(ESFXType.SFX_Stop, UnityEngine.Random.Range(0.9f, 1.1f), 0.5f);

            if (isLocalPlayer)
            {
                DataManager.cameraCtrl.ShakeCamera();
                basePlayer.Vibrate(EVibrateType.Vibe_EMP);
            }

            basePlayer.rotAngle = -basePlayer.maxRotateSpeed;
            basePlayer.rotateRecoveryFactor = 2;

            observerStop = Observable.Interval(System.TimeSpan.FromSeconds(duration)).First().Subscribe(_ =>
            {
                if (basePlayer)
                {
                    basePlayer.rotAngle = 20;
                    basePlayer.rotateRecoveryFactor = 1;
                    observerStop = null;
                }
            });
        }

        [ClientRpc]
        public void RpcMaxLevelUp()
        {
            basePlayer.experience.EventMaxLevelUp();
        }

        [ClientRpc]
        public void RpcSetPlayerPosition(Vector3 spawnPos)
        {
            transform.position = spawnPos;
        }

        [ClientRpc]
        public override void RpcDead()
        {
            // A dedicated server only sends this RPC; its body runs on the clients.
            if (NetworkManagerController.IsServer)
                return;
            basePlayer.PrepareDie();

            basePlayer.DOChangeScale(0.0f);

            Transform particle = SpawnManager.SpawnParticle(EParticleType.Die, transform.position);
            particle.localScale = transform.localScale * 2.0f;

            // die vibration과 event dead는 local 일때만, networek sound는 주위에 있는 것도.
            if(isLocalPlayer == false && ChanzioUtils.CheckVisibleDistance(DataManager.localPlayer.transform.position, transform.position, DataManager.localPlayer.VisibleRange) == false )
                return;

            // vibration이랑 event는 localonly 따라서 해당 object가 local conditions에 들어있는지 체크하는 조건문을 사용
            if (isLocalPlayer)
            {
                basePlayer.Vibrate(EVibrateType.Vibe_Dead);
                basePlayer.EventDead(baseBlock);
            }

            // serverside에서 일어나는 전체 시뮬레이션에 대한 SFX.
            SoundManager.Instance.PlaySFX(ESFXType.SFX_Dead, 0f, 1.2f);
        }

        [ClientRpc]
        public void RpcRespawned()
        {
            basePlayer.Respawned();
        }

        [Command]
        public void CmdRequestRespawn()
        {
            BaseGameManager.Instance.PlayerRespawn(basePlayer);
        }

        [TargetRpc]
        public void TargetShowReward(NetworkConnection conn, PlaySummary ps)
        {
            // A dedicated server only sends this RPC; its body runs on the clients.
            if (NetworkManagerController.IsServer)
                return;
            basePlayer.ShowReward(ps);
        }

        [ClientRpc]
        public void RpcSpawnParticle(int particleType, Vector3 pos)
        {
            SpawnManager.SpawnParticle((EParticleType)particleType, pos);
        }
        #endregion
    }
}
#endif
