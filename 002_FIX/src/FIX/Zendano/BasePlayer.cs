/*
 * Runs a player shape with its stats, movement, boost, shape duels, levelling, death, rewards and
 * its visual, audio and haptic feedback, and branches between single play (no NetworkManager),
 * server and client. Stat changes go through properties that raise events first, and the server or
 * single play owns the game state: Init, the tail of CoStart, gauge handling, LevelUp, Stop and
 * Dead all return early on clients. Clients read input, send commands through networkPlayer and
 * play effects. Awake fills the per-shape arrays, installs no-op event handlers and then calls
 * Init, and Start runs CoStart a frame later, which wires input and handlers and moves the player
 * from Prepare to Idle. Boost flows from BeginBoost into the Boost state, FixedUpdate drains the
 * gauge, and CoCheckBoost ends the boost when the button is released or the gauge runs low.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;
using UniRx;

namespace FIX.Zendano
{
    public class BasePlayer : BaseBlock
    {
        #region Events
        /// <summary>
        /// Change events for the properties below; each setter invokes its event directly, so Awake
        /// adds an empty handler to each one, and setting a property after OnDestroy clears them is
        /// not allowed.
        /// </summary>
        public Action<string> EventChangeUserName;
        public Action<int> EventChangeBattleCode;

        public Action<int> EventChangeFiveLevelCnt;

        public Action<float> EventChangeAccel;
        public Action<float> EventChangeMaxIdleSqrMagnitude;
        public Action<float> EventChangeMaxBoostSqrMagnitude;

        public Action<float> EventChangeMaxBoostGauge;
        public Action<float> EventChangeBoostGauge;
        public Action<float> EventChangeBoostGaugeRecoveryPerSec;
        public Action<float> EventChangeBoostGaugeConsumptionPerSec;

        public Action<float> EventChangeVisibleRange;
        public Action<float> EventChangeAttackDelay;

        public Action<bool> EventChangeFirstRanker;
        public Action<bool> EventChangeTopRanker;

        public Action<EPlayerState> EventChangePlayerState;
        /// <summary>
        /// Raised by BeginBoost and by CoCheckBoost once a boost finishes.
        /// </summary>
        public Action EventBeginBoost;
        public Action EventEndBoost;
        /// <summary>
        /// Invoked from Respawned; Awake subscribes OnPlayerRespawned here.
        /// </summary>
        public Action EventPlayerRespawned;
        /// <summary>
        /// Invoked from OnCollisionEnter2D with a unit vector pointing from the other block to this
        /// player; OnContactDraw turns it into a push.
        /// </summary>
        public Action<Vector2> EventContactDraw;
        #endregion

        #region Disposables
        // 정지 처리.
        private IDisposable observerStop;

        // 변형 처리.
        private IDisposable observerChangeShape;
        #endregion

        #region Tweeners
        /// <summary>
        /// Active punch tween from ScalePunch, kept so a new punch or PrepareDie can kill it before
        /// it finishes.
        /// </summary>
        private Tweener tweenerScalePunch;
        #endregion

        #region Coroutines
        /// <summary>
        /// HP regeneration loop started by Init and stopped by Dead.
        /// </summary>
        private Coroutine routineHPRegen;

        /// <summary>
        /// Running CoCheckBoost; BeginBoost stops any earlier one before it starts a new one.
        /// </summary>
        private Coroutine routineBoost;
        #endregion

        /// <summary>
        /// Looked up in Awake only when a NetworkManager exists; when it stays null,
        /// CoUpdatePlayerMarker hides every other player's marker.
        /// </summary>
        private NetworkVisibilityChecker visibleChecker;

        /// <summary>
        /// Network counterpart used for commands (CmdSetName, CmdBeginSkill, CmdBeginBoost,
        /// CmdEndBoost) and RPCs (RpcStop, RpcMaxLevelUp).
        /// </summary>
        public NetworkPlayer networkPlayer;

        // 로컬 플레이어인지 확인.
        public bool isLocalPlayer;

        #region Color Ctrl
        /// <summary>
        /// One model per shape; Awake puts them into arrModel in the order triangle, square,
        /// pentagon, and ChangeShapeType and the renderer lookups index that order by the shape's
        /// integer value.
        /// </summary>
        [Header(" - Color Ctrl")]
        public GameObject ModelTriangle;
        public GameObject ModelSquare;
        public GameObject ModelPentagon;
        /// <summary>
        /// Rebuilt in Awake from the three fields above, so any inspector value is replaced.
        /// </summary>
        public GameObject[] arrModel;

        public MeshRenderer InlineTriangleRenderer;
        public MeshRenderer InlineSquareRenderer;
        public MeshRenderer InlinePentagonRenderer;
        public MeshRenderer[] arrInlineRenderer;

        public MeshRenderer TwinkleTriangleRenderer;
        public MeshRenderer TwinkleSquareRenderer;
        public MeshRenderer TwinklePentagonRenderer;
        /// <summary>
        /// Indexed by (int)ShapeType to flash damage, heal and stop colors; ColorChangerManager
        /// assigns its material in Awake and releases it in OnDestroy.
        /// </summary>
        public MeshRenderer[] arrTwinkleRenderer;

        public MeshRenderer ColorChangerTriangleRenderer;
        public MeshRenderer ColorChangerSquareRenderer;
        public MeshRenderer ColorChangerPentagonRenderer;
        public MeshRenderer[] arrColorChangerRenderer;

        /// <summary>
        /// Local player's marker is set to yellow in CoStart; the local CoUpdatePlayerMarker loop
        /// turns other players' markers on and off.
        /// </summary>
        public MeshRenderer markerRenderer;
        #endregion

        /// <summary>
        /// Disabled on the server in Init, while dying, and briefly in SetPosition, and enabled
        /// again in Respawned.
        /// </summary>
        public TrailRenderer trail;

        #region Skill Ctrl
        [TypeByIndex("SkillType")]
        [Header(" - Skill Ctrl")]
        public BaseSkill skill;
        #endregion

        #region Attack Ctrl
        [TypeByIndex("AttackType")]
        [Header(" - Attack Ctrl")]
        public BaseAttackCtrl attack;
        #endregion

        /// <summary>
        /// Networked score and kill data; AddScore, Dead and GetScoreByScaleType read or write it.
        /// </summary>
        [Header(" - Reward Handler")]
        public RewardData rewardData;

        /// <summary>
        /// Single-play score, reset by Init and used by GetScoreByScaleType only when rewardData is
        /// missing.
        /// </summary>
        [Header(" - Score")]
        public int Score;

        #region Variables
        
        #region Name
        [Header(" - Name")]
        [SerializeField] private string userName = string.Empty;
        /// <summary>
        /// Also writes the name into textName; the event fires before the field changes, so a
        /// listener that reads UserName still sees the old name.
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                textName.text = value;
                EventChangeUserName(value);

                userName = value;
            }
        }
        #endregion

        #region Battle Code
        [SerializeField] private int battleCode;
        /// <summary>
        /// Networked play sends the name through CmdSetName in CoStart; single play takes the code
        /// from BaseGameManager or falls back to 1000, and CoStart stores it under "user_code".
        /// </summary>
        public int BattleCode
        {
            get
            {
                return battleCode;
            }

            set
            {
                EventChangeBattleCode(value);

                battleCode = value;
            }
        }
        #endregion

        #region FiveLevelCnt
        [Space(10)]
        [SerializeField] private int fiveLevelCnt;
        /// <summary>
        /// Count of completed five-level steps (Level / 5), set in LevelUp and used as the index
        /// into the inline material arrays.
        /// </summary>
        public int FiveLevelCnt
        {
            get
            {
                return fiveLevelCnt;
            }

            set
            {
                EventChangeFiveLevelCnt(value);

                fiveLevelCnt = value;
            }
        }
        #endregion

        // Blocks 과의 충돌시 미치는 영향.
        [Header(" - Contact")]
        [SerializeField] private Vector2 contactDir = Vector3.zero;
        /// <summary>
        /// Direction of the push after a draw contact, set by OnContactDraw and applied in
        /// FixedUpdate while ContactAccel is positive.
        /// </summary>
        public Vector2 ContactDir
        {
            get
            {
                return contactDir;
            }

            set
            {
                contactDir = value;
            }
        }

        #region 접촉
        [SerializeField] private float contactAccel;
        /// <summary>
        /// Strength of the draw push; OnContactDraw sets it to Accel * 1.8 and FixedUpdate reduces
        /// it each step.
        /// </summary>
        public float ContactAccel
        {
            get
            {
                return contactAccel;
            }

            set
            {
                contactAccel = value;
            }
        }
        #endregion

        /// <summary>
        /// Base values that Init restores and LevelUp multiplies by the experience factors.
        /// </summary>
        [Header(" - Movement")]
        public float DefaultAccel = 4000f;

        #region Accel
        [SerializeField] private float accel = 4000f;
        /// <summary>
        /// Force factor applied to dir every physics step; OnContactDraw and the ContactAccel decay
        /// also scale from it.
        /// </summary>
        public float Accel
        {
            get
            {
                return accel;
            }

            set
            {
                EventChangeAccel(value);

                accel = value;
            }
        }
        #endregion

        public float DefaultMaxIdleSqrMagnitude = 2.9f;

        #region IdleMaxSqrMagnitude
        [SerializeField] private float maxIdleSqrMagnitude = 2.9f;
        /// <summary>
        /// Passed to Vector3.ClampMagnitude in ClampVelocity as the speed limit outside Boost.
        /// </summary>
        public float MaxIdleSqrMagnitude
        {
            get
            {
                return maxIdleSqrMagnitude;
            }

            set
            {
                EventChangeMaxIdleSqrMagnitude(value);

                maxIdleSqrMagnitude = value;
            }
        }
        #endregion

        public float DefaultMaxBoostSqrMagnitude = 7.8f;

        #region BoostMaxSqrMagnitude
        [SerializeField] private float maxBoostSqrMagnitude = 7.8f;
        /// <summary>
        /// Speed limit used by ClampVelocity while in Boost; LevelUp grows it at half the rate of
        /// Speed.
        /// </summary>
        public float MaxBoostSqrMagnitude
        {
            get
            {
                return maxBoostSqrMagnitude;
            }

            set
            {
                EventChangeMaxBoostSqrMagnitude(value);

                maxBoostSqrMagnitude = value;
            }
        }
        #endregion

        // 부스트 게이지
        [Header(" - Boost Gauge")]
        public float DefaultMaxBoostGauge = 25;

        #region MaxBoostGauge
        [SerializeField] private float maxBoostGauge = 25;
        /// <summary>
        /// Upper bound that the BoostGauge setter clamps to.
        /// </summary>
        public float MaxBoostGauge
        {
            get
            {
                return maxBoostGauge;
            }

            set
            {
                EventChangeMaxBoostGauge(value);

                maxBoostGauge = value;
            }
        }
        #endregion

        #region BoostGauge
        [SerializeField] private float boostGauge;
        /// <summary>
        /// The event receives the value before clamping, while the stored field is capped at
        /// MaxBoostGauge; for example, adding 8.33 to 20 with a max of 25 reports 28.33 and stores
        /// 25.
        /// </summary>
        public float BoostGauge
        {
            get
            {
                return boostGauge;
            }

            set
            {
                EventChangeBoostGauge(value);
                boostGauge = Mathf.Min(value, MaxBoostGauge);
            }
        }
        #endregion

        // 최소 사용량.
        public float MinUsingBoostGauge = 6f;

        /// <summary>
        /// Gauge regained per second while Idle and below the maximum; at 1.6 an empty gauge of 25
        /// refills in about 15.6 seconds.
        /// </summary>
        public float DefaultBoostGaugeRecoveryPerSec = 1.6f;

        #region BoostGaugeRecoveryPerSec
        [SerializeField] private float boostGaugeRecoveryPerSec = 1.6f;
        public float BoostGaugeRecoveryPerSec
        {
            get
            {
                return boostGaugeRecoveryPerSec;
            }

            set
            {
                EventChangeBoostGaugeRecoveryPerSec(value);

                boostGaugeRecoveryPerSec = value;
            }
        }
        #endregion

        public float DefaultBoostGaugeConsumptionPerSec = 5f;

        #region BoostGaugeConsumptionPerSec
        [SerializeField] private float boostGaugeConsumptionPerSec = 5f;
        public float BoostGaugeConsumptionPerSec
        {
            get
            {
                return boostGaugeConsumptionPerSec;
            }

            set
            {
                EventChangeBoostGaugeConsumptionPerSec(value);

                boostGaugeConsumptionPerSec = value;
            }
        }
        #endregion

        /// <summary>
        /// Starting sight radius; LevelUp moves VisibleRange linearly from here toward
        /// MaxVisibleRange and sets it to the maximum exactly at MaxLevel.
        /// </summary>
        public float DefaultVisibleRange = 7;
        #region VisibleRange
        [SerializeField] private float visibleRange = 7;
        public float VisibleRange
        {
            get
            {
                return visibleRange;
            }

            set
            {
                EventChangeVisibleRange(value);

                visibleRange = value;
            }
        }
        #endregion

        public float MaxVisibleRange = 12;

        // 평타 딜레이.
        [SerializeField] private float attackDelay = 0.15f;
        /// <summary>
        /// In the code here, used as the length of the hit punch in TakeDamage.
        /// </summary>
        public float AttackDelay
        {
            get
            {
                return attackDelay;
            }

            set
            {
                EventChangeAttackDelay(value);

                attackDelay = value;
            }
        }

        // 회복량 팩터.
        public float healFactor = 1;

        // 1위 여부 판단
        [SerializeField] private bool firstRanker;
        /// <summary>
        /// When true, Update keeps firstRankerParticle playing.
        /// </summary>
        public bool FirstRanker
        {
            get
            {
                return firstRanker;
            }

            set
            {
                EventChangeFirstRanker(value);

                firstRanker = value;
            }
        }

        // 상위권 플레이어
        [SerializeField] private bool topRanker;
        public bool TopRanker
        {
            get
            {
                return topRanker;
            }

            set
            {
                EventChangeTopRanker(value);

                topRanker = value;
            }
        }

        #region PlayerState
        [SerializeField] private EPlayerState playerState = EPlayerState.None;
        /// <summary>
        /// Raises EventChangePlayerState before storing, and so before the new state is readable.
        /// </summary>
        public EPlayerState PlayerState
        {
            get
            {
                return playerState;
            }

            set
            {
                EventChangePlayerState(value);

                playerState = value;
            }
        }
        #endregion

        /// <summary>
        /// Enabled in Init and Respawned and disabled in PrepareDie, together with mainCollider.
        /// </summary>
        [Header(" - Trigger")]
        public CircleCollider2D attackRangeTrigger;

        #region Particle System
        [Space(10)]
        public ParticleSystem boostParticle;

        public ParticleSystem firstRankerParticle;
        #endregion

        #region Effect
        public ParticleSystem stopParticle;

        public ParticleSystem levelUpParticle;

        public ParticleSystem empParticle;
        #endregion

        /// <summary>
        /// Provides Level, MaxLevel and the Attack, Health and Speed factors that LevelUp applies,
        /// and raises the level-up events handled here.
        /// </summary>
        [Header(" - Experience")]
        public BaseExperience experience;

        /// <summary>
        /// Shown when HP drops below MaxHP in OnChangeHP and hidden by OnHpAnimationEnd once the
        /// bar is animated back to full.
        /// </summary>
        [Header(" - Info")]
        public Slider sliderHP;
        /// <summary>
        /// Its TargetValue is the HP fraction; OnAnimationEnd is wired to OnHpAnimationEnd in
        /// Awake.
        /// </summary>
        public LerpValueInterpolator interpolatorHP;
        /// <summary>
        /// CoHPRegen adds hpRegenAmount every hpRegenDelay seconds; OnChangeHP treats changes no
        /// larger than hpRegenAmount as regeneration and skips the flash.
        /// </summary>
        public float hpRegenDelay = 1;
        public int hpRegenAmount = 2;

        /// <summary>
        /// Movement input from CoInputProcess, applied as force in FixedUpdate; on the server
        /// nothing here updates it.
        /// </summary>
        public Vector2 dir = Vector2.zero;
        public Vector2 Dir
        {
            get
            {
                return dir;
            }
        }

        [Header(" - Ui")]
        public Text textName;

        public Animation textLevelUpAnimation;
        /// <summary>
        /// Next slot in the HP-change text pool, wrapped to zero by ShowTextHPChanged.
        /// </summary>
        private int textHPChangedAnimationIdx = 0;
        public Animation[] arrTextHPChangedAnimation;
        private TextMeshProUGUI[] arrTextHPChanged;

        #region 상태
        [Header(" - 상태")]
        public bool isMaxLevel = false;

        // 부스팅 버튼(2D). 로컬에서 사용.
        public bool isTouchBoostUsing = false;
        /// <summary>
        /// Set from Shift keys in FixedUpdate unless isTouchBoostUsing is set, in which case touch
        /// UI drives it; CoCheckBoost keeps a boost going only while it is true.
        /// </summary>
        public bool isBoostBtnDown = false;
        public bool isSkillBtnDown = false;
        /// <summary>
        /// Latch that stops FixedUpdate from sending the skill again each step; OnEndSkillCooltime
        /// clears it when the skill becomes usable again.
        /// </summary>
        private bool isSendCmdBeginSkill = false;

        /// <summary>
        /// True only when networkPlayer exists and has a connection to a client.
        /// </summary>
        public bool IsClientOverNetwork
        {
            get
            {
                return networkPlayer != null && networkPlayer.connectionToClient != null;
            }
        }
        #endregion

        private void OnChangePlayerState(EPlayerState playerState)
        {
            this.playerState = playerState;

            if (playerState == EPlayerState.Idle)
                IsDead = false;
        }

        /// <summary>
        /// The arrays are built before anything indexes them, the no-op handlers are added before
        /// Init runs the property setters, and Init runs last.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            arrModel = new GameObject[3];
            arrModel[0] = ModelTriangle;
            arrModel[1] = ModelSquare;
            arrModel[2] = ModelPentagon;

            arrInlineRenderer = new MeshRenderer[3];
            arrInlineRenderer[0] = InlineTriangleRenderer;
            arrInlineRenderer[1] = InlineSquareRenderer;
            arrInlineRenderer[2] = InlinePentagonRenderer;            

            arrColorChangerRenderer = new MeshRenderer[3];
            arrColorChangerRenderer[0] = ColorChangerTriangleRenderer;
            arrColorChangerRenderer[1] = ColorChangerSquareRenderer;
            arrColorChangerRenderer[2] = ColorChangerPentagonRenderer;

            arrTwinkleRenderer = new MeshRenderer[3];
            arrTwinkleRenderer[0] = TwinkleTriangleRenderer;
            arrTwinkleRenderer[1] = TwinkleSquareRenderer;
            arrTwinkleRenderer[2] = TwinklePentagonRenderer;

            // One TextMeshProUGUI is cached per HP-change animation, so the two arrays share
            // indices.
            arrTextHPChanged = new TextMeshProUGUI[arrTextHPChangedAnimation.Length];
            for (int p = 0; p < arrTextHPChangedAnimation.Length; p++)
            {
                arrTextHPChanged[p] = arrTextHPChangedAnimation[p].GetComponent<TextMeshProUGUI>();
            }

            // 모델들은 모두 비활성화 부터 시킨다.
            for (int i = 0; i < arrModel.Length; i++)
                arrModel[i].SetActive(false);

            // Without a NetworkManager this stays null and markers of other players are hidden.
            if (NetworkManager.singleton)
                visibleChecker = GetComponentInParent<NetworkVisibilityChecker>();

            // 기본 크기로 설정한다.
            ScaleType = EScaleType.Normal;

            // 대부분의 함수들이 다 Action로 되어 있는데, 중간이 비어 있음. 그 이유가 뭘까? > 이는 NRE에 대한 방지.
            EventChangeUserName += (s) => { };
            // Each empty handler keeps the invocation in its setter from throwing on a null
            // delegate.
            EventChangeBattleCode += (n) => { };

            EventChangeFiveLevelCnt += (n) => { };

            EventChangeAccel += (f) => { };
            EventChangeMaxIdleSqrMagnitude += (f) => { };
            EventChangeMaxBoostSqrMagnitude += (f) => { };

            EventChangeMaxBoostGauge += (f) => { };
            EventChangeBoostGauge += (f) => { };
            EventChangeBoostGaugeRecoveryPerSec += (f) => { };
            EventChangeBoostGaugeConsumptionPerSec += (f) => { };

            EventChangeVisibleRange += (f) => { };
            EventChangeAttackDelay += (f) => { };

            EventChangeFirstRanker += (b) => { };
            EventChangeTopRanker += (b) => { };

            EventChangePlayerState += (e) => { };

            EventContactDraw += (v) => { };

            EventBeginBoost += () => { };
            EventEndBoost += () => { };

            // The only real handler wired here; the others are added later in RegisterPlayerEvent.
            EventPlayerRespawned += OnPlayerRespawned;

            // Hides the HP slider after it animates back to full.
            interpolatorHP.OnAnimationEnd += OnHpAnimationEnd;

            // NetworkManager가 에디터에서 특정 시간까지 초기화가 늦는 경우가 있는 것으로 판단. 조건을 추가함.
            if (!NetworkManager.singleton || NetworkManagerController.IsClient)
                ColorChangerManager.AssignTwinkleMaterial(this);

            // Runs for every instance, but the reset part is skipped on clients by the IsClient
            // check inside.
            Init();
        }

        /// <summary>
        /// Resets the player to spawn values; on clients only the network setup runs, because stats
        /// come from the server.
        /// </summary>
        public void Init()
        {
            if (NetworkManager.singleton != null)
            {
                rewardData.Init();

                if (NetworkManagerController.IsServer)
                {
                    trail.enabled = false;
                }
            }

            // Clients stop here, so they never reset colliders, stats or start regeneration.
            if (NetworkManagerController.IsClient)
                return;

            mainCollider.enabled = true;
            attackRangeTrigger.enabled = true;

            // HP is set before other stats so it starts full at the default maximum.
            HP = MaxHP = defaultMaxHP;
            Damage = DefaultDamage;

            Accel = DefaultAccel;
            MaxIdleSqrMagnitude = DefaultMaxIdleSqrMagnitude;
            MaxBoostSqrMagnitude = DefaultMaxBoostSqrMagnitude;

            // Starts with a full gauge, using whatever MaxBoostGauge currently holds.
            BoostGauge = MaxBoostGauge;

            VisibleRange = DefaultVisibleRange;

            Score = 0;
            FiveLevelCnt = 0;
            isMaxLevel = false;

            // HP Fill 째준 코루틴.
            IsRotating = true;
            IsDead = false;            
            // Each call starts a new regeneration loop; Dead stops the one stored here.
            routineHPRegen = StartCoroutine(CoHPRegen());
        }

        protected override void Start()
        {
            // Deferred to a coroutine so setup runs after the first frame.
            StartCoroutine(CoStart());
        }

        // game scene의 단점 : block이 비활성화된 상태에서 Start를 함. 이는 의도가 발생하여 호출 순서는 버림.
        protected virtual IEnumerator CoStart()
        {
            // Waits one frame so other managers can initialize before they are used below.
            yield return null;

            // Only single play outside a tutorial registers with BaseGameManager here.
            if (!TutorialManager.Instance && !NetworkManager.singleton)
                BaseGameManager.Instance.AddPlayer(this);

            // Local-player setup: data registration, name loading with an "unnamed" fallback for
            // empty or whitespace names, HP bar styling and a yellow marker.
            if (isLocalPlayer)
            {
                DataManager.InitLocalPlayer(this);
                ColorChangerManager.Instance.SetLocalPlayer(this);
                if (AsyncDataManager.Instance)
                    AsyncDataManager.Instance.InitLocalPlayer();

                UserName = PlayerPrefs.GetString("FIX.Chanzio.PlayerName", "unnamed");
                if (string.IsNullOrWhiteSpace(UserName))
                    UserName = "unnamed";

                textName.text = UserName;

                // Networked play sends the name to the server; single play gets a battle code from
                // the game manager or falls back to 1000.
                if (NetworkManager.singleton)
                    networkPlayer.CmdSetName(UserName);
                else if (BaseGameManager.Instance)
                    BattleCode = BaseGameManager.Instance.GetBattleCode();
                else
                    BattleCode = 1000;


                sliderHP.transform.localScale = new Vector3(1.2f, 1.4f, 1);
                sliderHP.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color = DataManager.C.playerHPSliderColor;

                markerRenderer.material.color = Color.yellow;
            }

            if (NetworkManager.singleton)
            {
                // The extra 0.3 s wait gives network spawning time before the camera, input and
                // handlers are wired.
                yield return new WaitForSeconds(0.3f);

                // Only clients wire handlers here, so a server process never subscribes
                // RegisterPlayerEvent's handlers in this path.
                if (NetworkManagerController.IsClient)
                {
                    if (isLocalPlayer)
                    {
                        DataManager.cameraCtrl.Init();
                        BlockContainer.uiManager = FindObjectOfType<UIManager>();
                        StartCoroutine(CoInputProcess());
                        StartCoroutine(CoUpdatePlayerMarker());

                        PlayerPrefs.SetInt("user_code", BattleCode);
                    }

                    RegisterPlayerEvent();
                    DOChangeScale(GetScaleByType(ScaleType));
                }
            }
            else
            {
                yield return new WaitForSeconds(0.3f);

                DataManager.cameraCtrl.Init();
                RegisterPlayerEvent();
                BlockContainer.uiManager = FindObjectOfType<UIManager>();
                StartCoroutine(CoInputProcess());
                StartCoroutine(CoUpdatePlayerMarker());

                PlayerPrefs.SetInt("user_code", BattleCode);

            }

            // Clients end here; the spawn push, random shape and state changes belong to the
            // server or to single play.
            if (NetworkManagerController.IsClient)
                yield break;

            // Prepare makes FixedUpdate and collisions ignore the player until it turns Idle
            // below.
            PlayerState = EPlayerState.Prepare;

            // 플레이어가 리스폰되면, 부근에 있는 모든 블록들을 해당 플레이어가 밀어냄.
            Collider2D[] arrColliders = Physics2D.OverlapCircleAll(transform.position, 6);
            foreach (Collider2D c in arrColliders)
            {
                if (c.attachedRigidbody)
                {
                    // Every rigidbody within radius 6 gets an impulse of 3 directed away from the
                    // spawn point.
                    c.attachedRigidbody.AddForce((c.transform.position - transform.position).normalized * 3, ForceMode2D.Impulse);
                }
            }

            SpawnParticle((int)EParticleType.Appear, transform.position);

            // Picks one of the first three shape values at random through the ShapeType property.
            ShapeType = (EShapeType)UnityEngine.Random.Range(0, 3);

            // Tutorial mode leaves the player in Prepare, so movement stays disabled until
            // something else changes the state.
            if (TutorialManager.Instance == null)
                PlayerState = EPlayerState.Idle;

            DOChangeScale(GetScaleByType(ScaleType));
        }

        /// <summary>
        /// Each call adds the handlers again, so a second call would run each handler twice.
        /// </summary>
        public void RegisterPlayerEvent()
        {
            EventChangeHP += OnChangeHP;

            // 피격 처리.
            EventTakeDamage += OnTakeDamage;
            EventHeal += OnHeal;

            // 접촉 시에 어딘가 처리.
            EventContactDraw += OnContactDraw;

            // 레벨 업에 대한 처리.
            experience.EventLevelUp += OnLevelUp;
            experience.EventMaxLevelUp += OnMaxLevelUp;                        

            // 스킬에 대한 처리.
            skill.EventChangeCanUse += OnEndSkillCooltime;
        }

        #region StateControl
        /// <summary>
        /// Client and single-play effects only: boost particle and boost sound follow the Boost
        /// state, and the first-ranker particle follows FirstRanker.
        /// </summary>
        private void Update()
        {
            if (NetworkManagerController.IsServer)
                return;

            if (PlayerState == EPlayerState.Boost)
            {
                if (!boostParticle.isPlaying)
                {
                    boostParticle.Play();

                    // Boost sound starts only for the local player, only if it is not already
                    // active, and only when the local player is within its own visible range.
                    if (!SoundManager.Instance.isBoostSoundActivation)
                        if (isLocalPlayer && !LocalPlayerOutOfRange())
                            SoundManager.Instance.BeginBoostSFX();
                }
            }
            else
            {
                if (boostParticle.isPlaying)
                {
                    boostParticle.Stop();

                    if (isLocalPlayer)
                        if (SoundManager.Instance.isBoostSoundActivation)
                            SoundManager.Instance.EndBoostSFX();
                }
            }


            if (FirstRanker)
            {
                if (!firstRankerParticle.isPlaying)
                    firstRankerParticle.Play();
            }
            else
            {
                if (firstRankerParticle.isPlaying)
                    firstRankerParticle.Stop();
            }
        }

        /// <summary>
        /// The base update is skipped on the server; everything after it still runs there.
        /// </summary>
        protected override void FixedUpdate()
        {
            if (!NetworkManagerController.IsServer)
                base.FixedUpdate();

            // Stop sets rotAngle negative, so this only cancels positive rotation while stopped.
            if (PlayerState == EPlayerState.Stop && rotAngle > 0f)
                rotAngle = 0f;

            // No movement, gauge or input while spawning, dead or uninitialized.
            if (PlayerState == EPlayerState.Prepare
                || PlayerState == EPlayerState.Dead
                || PlayerState == EPlayerState.None)
                return;

            // 부스트 게이지는 서버(또는 싱글)에서 처리.
            if (!NetworkManager.singleton || NetworkManagerController.IsServer)
            {
                // At a 0.02 s step and 5 per second, each step drains 0.1, so a full gauge of 25
                // lasts about 5 seconds; reaching zero forces Idle.
                if (PlayerState == EPlayerState.Boost)
                {
                    BoostGauge -= BoostGaugeConsumptionPerSec * Time.fixedDeltaTime;
                    if (BoostGauge <= 0f)
                    {
                        BoostGauge = 0f;
                        PlayerState = EPlayerState.Idle;
                    }
                }

                // Recovery runs only in Idle, so Boost and Stop do not refill the gauge.
                if (PlayerState == EPlayerState.Idle && BoostGauge < MaxBoostGauge)
                    BoostGauge += BoostGaugeRecoveryPerSec * Time.fixedDeltaTime;
            }

            // With Accel 4000 the push of 7200 from OnContactDraw drops by 160 each 0.02 s step
            // and is gone after 45 steps.
            if (ContactAccel > 0f)
                ContactAccel -= Accel * 2f * Time.fixedDeltaTime;

            if (PlayerState == EPlayerState.Idle || PlayerState == EPlayerState.Boost)
            {
                if (!NetworkManager.singleton || NetworkManagerController.IsClient)
                {
                    // Input force is applied only on clients and in single play, scaled by the
                    // step length.
                    if (dir != Vector2.zero)
                        rigidbody.AddForce(dir * Accel * Time.fixedDeltaTime);

                    // Space, right Control or the touch skill button fires the skill once per
                    // cooldown, guarded by isSendCmdBeginSkill.
                    if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.RightControl) || isSkillBtnDown)
                    {
                        if (!isSendCmdBeginSkill && skill.CanUse)
                        {
                            isSendCmdBeginSkill = true;
                            BeginSkill();
                        }
                    }

                    // Keyboard Shift sets isBoostBtnDown only while touch boost is not in use, so
                    // a released key does not cancel a touch boost.
                    if (!isTouchBoostUsing)
                    {
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                            isBoostBtnDown = true;
                        else
                            isBoostBtnDown = false;
                    }

                    // Starts a boost only when not already boosting and CanBoost passes.
                    if (isBoostBtnDown && PlayerState != EPlayerState.Boost && CanBoost())
                        BeginBoost();
                }

                // The contact push is applied wherever this runs, including the server.
                if (ContactAccel > 0f)
                    rigidbody.AddForce(contactDir * ContactAccel * Time.fixedDeltaTime);
            }

            // Only the local player's speed is clamped here.
            if (isLocalPlayer)
                ClampVelocity();
        }

        /// <summary>
        /// Stops coroutines and the Stop timer before tearing down references, so no callback
        /// touches this player afterwards.
        /// </summary>
        protected override void OnDestroy()
        {
            StopAllCoroutines();

            // A pending Stop timer would otherwise fire on the destroyed player.
            if (observerStop != null)
            {
                observerStop.Dispose();
                observerStop = null;
            }

            // Mirrors the condition under which Awake assigned the twinkle material.
            if (!NetworkManager.singleton || NetworkManagerController.IsClient)
                ColorChangerManager.ReleaseTwinkleMaterial(this);

            // Clearing the events drops every subscriber; a property setter called after this
            // point would throw.
            EventChangeUserName = null;
            EventChangeBattleCode = null;
            EventChangeFiveLevelCnt = null;
            EventChangeAccel = null;
            EventChangeMaxIdleSqrMagnitude = null;
            EventChangeMaxIdleSqrMagnitude = null;
            EventChangeMaxBoostSqrMagnitude = null;
            EventChangeBoostGauge = null;
            EventChangeBoostGaugeRecoveryPerSec = null;
            EventChangeBoostGaugeConsumptionPerSec = null;
            EventChangeVisibleRange = null;
            EventChangeAttackDelay = null;
            EventChangeFirstRanker = null;
            EventChangeTopRanker = null;
            EventChangePlayerState = null;
            EventContactDraw = null;
            EventBeginBoost = null;
            EventEndBoost = null;
            EventPlayerRespawned = null;

            arrModel = null;
            arrTextHPChanged = null;
            arrTextHPChangedAnimation = null;
            arrTwinkleRenderer = null;
            arrInlineRenderer = null;
            arrColorChangerRenderer = null;

            base.OnDestroy();
        }

        // 조이스틱 또는 키보드 입력으로 이동 방향을 갱신.
        public IEnumerator CoInputProcess()
        {
            // Stops as soon as another player becomes DataManager.localPlayer; samples about every
            // 0.03 s.
            while (DataManager.localPlayer == this)
            {
                float horizontal = 0f;
                float vertical = 0f;

                if (UIManager.Instance)
                {
                    // Joystick axes are read only while the touch joystick is visible.
                    if (UIManager.Instance.touchJoystick.gameObject.activeSelf)
                    {
                        horizontal = global::ETCInput.GetAxis("Horizontal");
                        vertical = global::ETCInput.GetAxis("Vertical");
                    }

                    // When the joystick gives zero, the keyboard axes are used instead; without
                    // UIManager.Instance dir keeps its old value.
                    dir = new Vector2(horizontal, vertical);
                    if (dir == Vector2.zero)
                        dir = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
                }

                yield return new WaitForSeconds(0.03f);
            }
        }

        /// <summary>
        /// Every 0.5 s, shows the marker of each non-local player the visibility checker reports as
        /// visible, using the shared material for its shape, and hides the others.
        /// </summary>
        private IEnumerator CoUpdatePlayerMarker()
        {
            while (DataManager.localPlayer)
            {
                yield return new WaitForSeconds(.5f);

                BasePlayer[] arrPlayer = FindObjectsOfType<BasePlayer>();

                for (int i = 0; i < arrPlayer.Length; i++)
                {
                    if (arrPlayer[i].isLocalPlayer)
                    {
                        continue;
                    }
                    else
                    {
                        // Players without a marker renderer or PunchScale are left unchanged.
                        if (arrPlayer[i].markerRenderer && arrPlayer[i].PunchScale)
                        {
                            if (visibleChecker != null && visibleChecker.CheckVisible(arrPlayer[i]))
                            {
                                if (!arrPlayer[i].markerRenderer.enabled)
                                    arrPlayer[i].markerRenderer.enabled = true;

                                arrPlayer[i].markerRenderer.sharedMaterial = ColorChangerManager.Instance.GetSharedMarkerMaterial(arrPlayer[i].ShapeType);
                            }
                            else
                            {
                                if (arrPlayer[i].markerRenderer.enabled)
                                    arrPlayer[i].markerRenderer.enabled = false;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Endless loop that heals hpRegenAmount every hpRegenDelay seconds, capped at MaxHP; with
        /// the defaults, 2 HP each second.
        /// </summary>
        private IEnumerator CoHPRegen()
        {
            while (true)
            {
                yield return new WaitForSeconds(hpRegenDelay);

                HP = Mathf.Min(HP + hpRegenAmount, MaxHP);
            }
        }

        /// <summary>
        /// Hides the slider only once the animation settles at a full bar (target 1).
        /// </summary>
        public void OnHpAnimationEnd()
        {
            if (interpolatorHP.TargetValue == 1
                && sliderHP.gameObject.activeSelf == true)
            {
                sliderHP.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shrinks the scaler to zero in 0.2 s, swaps in the model for the new shape, grows it back
        /// in 0.2 s and moves the main collider to that shape's physics layer; None is ignored.
        /// </summary>
        public override void ChangeShapeType(EShapeType shapeType)
        {
            if (shapeType == EShapeType.None)
            {
                return;
            }

            if (observerChangeShape != null)
            {
                observerChangeShape.Dispose();
            }

            // Reassigning scalerTweener replaces the stored tween reference each time this is
            // called.
            scalerTweener = scaler.DOScale(0, 0.2f).OnComplete(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    // Matches the enum's integer value against arrModel's order from Awake; the
                    // active model's PunchScale is stored for marker updates.
                    if (((int)shapeType) == i)
                    {
                        arrModel[i].SetActive(true);
                        PunchScale = arrModel[i].transform.GetComponentInChildren<PunchScale>();
                    }
                    else
                    {
                        arrModel[i].SetActive(false);
                    }
                }

                scalerTweener = null;
                observerChangeShape = null;

                scalerTweener = scaler.DOScale(1, 0.2f);

                // Layer names must exist in the project's layer settings, since NameToLayer
                // returns -1 for unknown names.
                switch (shapeType)
                {
                    case EShapeType.Triangle:
                        mainCollider.gameObject.layer = LayerMask.NameToLayer("PlayerTriangle");
                        break;
                    case EShapeType.Square:
                        mainCollider.gameObject.layer = LayerMask.NameToLayer("PlayerSquare");
                        break;
                    case EShapeType.Pentagon:
                        mainCollider.gameObject.layer = LayerMask.NameToLayer("PlayerPentagon");
                        break;
                }
            });
        }

        // 상승, 하강 이동에서는 끝 처리가 지정되지 않음. (알아서 한다)
        // 그렇기 때문에, 부스팅 + 상승 하강 이동 시, 유저가 조작을 하다 보면 굉장히 붕 뜨기 마련.
        // 따라서 최대 이동 속도를 유지하기 위한 방법이 필요함.
        public void ClampVelocity()
        {
            // The chosen value is used as the maximum velocity length; with the defaults, speed is
            // capped at 2.9 when idle and 7.8 while boosting.
            float maxSqrMagnitude = PlayerState == EPlayerState.Boost ? MaxBoostSqrMagnitude : MaxIdleSqrMagnitude;

            // 넘기는 경우를 잡아서 원하는 값 만큼만 할수 있도록.
            rigidbody.velocity = Vector3.ClampMagnitude(rigidbody.velocity, maxSqrMagnitude);
        }

        /// <summary>
        /// The base class applies the damage; this adds the damage event, then a 0.3 punch lasting
        /// AttackDelay unless the hit left the player Dead.
        /// </summary>
        public override void TakeDamage(BaseBlock attacker, float damage)
        {
            base.TakeDamage(attacker, damage);
            EventTakeDamage(damage);

            if (PlayerState == EPlayerState.Dead)
                return;

            ScalePunch(Vector3.one * 0.3f, AttackDelay);
        }

        /// <summary>
        /// Returns the base heal amount unchanged after raising EventHeal with it.
        /// </summary>
        public override float Heal(float healRatio, float healFactor)
        {
            float healAmount = base.Heal(healRatio, healFactor);
            EventHeal(healAmount);

            return healAmount;
        }

        /// <summary>
        /// Ignores collisions while this player is spawning, dead or uninitialized, and against
        /// dead blocks or players still spawning.
        /// </summary>
        public override void OnCollisionEnter2D(Collision2D collision)
        {
            if (PlayerState == EPlayerState.Prepare
                || PlayerState == EPlayerState.Dead
                || PlayerState == EPlayerState.None)
                return;

            // The block component may sit on the collider's object or on a parent.
            BaseBlock otherBlock = collision.gameObject.GetComponent<BaseBlock>();
            if (!otherBlock)
            {
                otherBlock = collision.gameObject.GetComponentInParent<BaseBlock>();
            }

            if (otherBlock)
            {
                if (otherBlock.IsDead)
                    return;

                EDualResult result = CheckDual(otherBlock);

                // A non-player block skips the spawn-state check.
                BasePlayer otherPlayer = otherBlock as BasePlayer;
                if (otherPlayer)
                {
                    if (otherPlayer.PlayerState == EPlayerState.Prepare
                        || otherPlayer.PlayerState == EPlayerState.None)
                        return;
                }

                switch (result)
                {
                    case EDualResult.Win:
                        break;
                    case EDualResult.Lose:
                        break;
                    case EDualResult.Draw:
                        // A draw pushes this player away from the other block, spawns a draw
                        // particle at the other block and plays the contact sound; Win and Lose
                        // add nothing here.
                        EventContactDraw((transform.position - otherBlock.transform.position).normalized);
                        SpawnParticle((int)EParticleType.Draw, otherBlock.transform.position);

                        PlaySFX(ESFXType.SFX_BlockContactPlayer);

                        break;
                }

                // The base collision handling runs for every outcome that reaches this point.
                base.OnCollisionEnter2D(collision);
            }
        }
        #endregion

        #region GetSet_property
        /// <summary>
        /// At Normal size each level adds 6% of the base scale; a base of 1 at level 10 becomes
        /// 1.6.
        /// </summary>
        public override float GetScaleByType(EScaleType type)
        {
            float originalScale = base.GetScaleByType(type);
            if (type == EScaleType.Normal)
            {
                // 레벨에 따라서 크기를 달리 해준다.
                originalScale = originalScale + (originalScale * 0.06f * experience.Level);
            }

            return originalScale;
        }

        /// <summary>
        /// Flashes the twinkle renderer when HP moves by more than hpRegenAmount, shows the slider
        /// below MaxHP and sets the bar target to the HP fraction.
        /// </summary>
        public void OnChangeHP(int hp)
        {
            // With hpRegenAmount 2, going from 50 to 52 differs by 2 and does not flash, while 50
            // to 40 flashes the damage color.
            if (Mathf.Abs(HP - hp) > hpRegenAmount)
            {
                if (HP > hp)
                {
                    // Damaged
                    if (ShapeType != EShapeType.None)
                    {
                        arrTwinkleRenderer[(int)ShapeType].sharedMaterial.SetColor("_Color", DataManager.C.whiteColor);
                        arrTwinkleRenderer[(int)ShapeType].TwinkleMaterialColor(DataManager.C.hpDownColor, 0.1f);
                    }
                        
                }
                else if (HP < hp)
                {
                    // Treated
                    if (ShapeType != EShapeType.None)
                    {
                        arrTwinkleRenderer[(int)ShapeType].sharedMaterial.SetColor("_Color", DataManager.C.whiteColor);
                        arrTwinkleRenderer[(int)ShapeType].TwinkleMaterialColor(DataManager.C.hpUpColor, 0.1f);
                    }
                }
            }

            if (hp < MaxHP
                && sliderHP.gameObject.activeSelf == false)
            {
                sliderHP.gameObject.SetActive(true);
            }

            // Double division keeps the fraction exact; 40 of 100 gives 0.4.
            interpolatorHP.TargetValue = (double)hp / MaxHP;
        }

        /// <summary>
        /// Reuses text objects in rotation; with three animations the slots go 0, 1, 2, 0.
        /// </summary>
        public void ShowTextHPChanged(float value, bool isHeal = false)
        {
            if (arrTextHPChanged[textHPChangedAnimationIdx].gameObject.activeSelf == false)
            {
                arrTextHPChanged[textHPChangedAnimationIdx].gameObject.SetActive(true);
            }

            if (isHeal)
            {
                // F0 rounds to a whole number, so 12.6 appears as "+ 13".
                arrTextHPChanged[textHPChangedAnimationIdx].text = string.Format("+ {0:F0}", value);
                arrTextHPChanged[textHPChangedAnimationIdx].color = DataManager.C.hpUpColor;
            }
            else
            {
                arrTextHPChanged[textHPChangedAnimationIdx].text = string.Format("- {0:F0}", value);
                arrTextHPChanged[textHPChangedAnimationIdx].color = DataManager.C.hpDownColor;
            }

            arrTextHPChangedAnimation[textHPChangedAnimationIdx].Play();

            textHPChangedAnimationIdx++;
            if (textHPChangedAnimationIdx == arrTextHPChangedAnimation.Length)
                textHPChangedAnimationIdx = 0;
        }

        /// <summary>
        /// Skipped while dead or spawning; a punch still running is killed and the scale reset to
        /// the size for ScaleType, so punches do not stack.
        /// </summary>
        public void ScalePunch(Vector3 scale, float duration)
        {
            if (PlayerState == EPlayerState.Dead
                || PlayerState == EPlayerState.Prepare)
                return;

            if (tweenerScalePunch != null)
            {
                tweenerScalePunch.Kill(false);
                transform.localScale = GetScaleByType(ScaleType) * Vector3.one;
            }

            tweenerScalePunch = transform.DOPunchScale(scale, duration).OnComplete(() =>
            {
                tweenerScalePunch = null;
            });
        }

        #endregion

        /// <summary>
        /// Networked, only the server with a networkPlayer spawns the particle through
        /// NetworkGameManager and clients do nothing here; single play spawns it locally.
        /// </summary>
        public void SpawnParticle(int particleType, Vector3 pos)
        {
            if (NetworkManager.singleton)
            {
                if (NetworkManagerController.IsServer && networkPlayer)
                    NetworkGameManager.Instance.SpawnParticle(networkPlayer, (EParticleType)particleType, pos);
            }
            else
            {
                SpawnManager.SpawnParticle((EParticleType)particleType, pos);
            }
        }

        /// <summary>
        /// Freezes the player for the given seconds on the server or in single play; a second call
        /// cancels the first timer, so the latest duration wins.
        /// </summary>
        public void Stop(float duration)
        {
            if (NetworkManagerController.IsClient)
                return;

            PlayerState = EPlayerState.Stop;

            if (observerStop != null)
            {
                observerStop.Dispose();
                observerStop = null;
            }

            // The server forwards the stop to clients; effects then run there rather than here.
            if (NetworkManagerController.IsServer)
                networkPlayer.RpcStop(duration);

            // Effects, sound, shake and vibration are played here only in single play. In a
            // networked game they go through RpcStop.
            if (!NetworkManager.singleton)
            {
                arrTwinkleRenderer[(int)ShapeType].sharedMaterial.SetColor("_Color", DataManager.C.whiteColor);
                arrTwinkleRenderer[(int)ShapeType].TwinkleMaterialColor(DataManager.C.stopColor, 0.2f);

                stopParticle.Play();

                PlaySFX(ESFXType.SFX_Stop);

                if (isLocalPlayer)
                {
                    DataManager.cameraCtrl.ShakeCamera();
                }

                Vibrate(EVibrateType.Vibe_EMP);
            }

            // Spins backward at full speed while stopped; the timer later restores rotation 20 and
            // recovery factor 1.
            rotAngle = -maxRotateSpeed;
            rotateRecoveryFactor = 2f;

            // Interval(...).First() fires once after the duration; PrepareDie and OnDestroy
            // dispose it so a dead or destroyed player is not set back to Idle.
            observerStop = Observable.Interval(TimeSpan.FromSeconds(duration)).First().Subscribe(_ =>
            {
                PlayerState = EPlayerState.Idle;

                rotAngle = 20f;
                rotateRecoveryFactor = 1f;

                observerStop = null;
            });
        }

        /// <summary>
        /// Cycle where triangle beats square, square beats pentagon and pentagon beats triangle;
        /// equal shapes draw.
        /// </summary>
        public EDualResult CheckDual(BaseBlock otherBlock)
        {
            // Two blocks with the same shape, None included, always draw.
            if (ShapeType == otherBlock.ShapeType)
                return EDualResult.Draw;

            switch (ShapeType)
            {
                case EShapeType.Pentagon:
                    switch (otherBlock.ShapeType)
                    {
                        case EShapeType.Triangle:
                            return EDualResult.Win;
                        case EShapeType.Square:
                            return EDualResult.Lose;
                    }
                    break;
                case EShapeType.Triangle:
                    switch (otherBlock.ShapeType)
                    {
                        case EShapeType.Square:
                            return EDualResult.Win;
                        case EShapeType.Pentagon:
                            return EDualResult.Lose;
                    }
                    break;
                case EShapeType.Square:
                    switch (otherBlock.ShapeType)
                    {
                        case EShapeType.Pentagon:
                            return EDualResult.Win;
                        case EShapeType.Triangle:
                            return EDualResult.Lose;
                    }
                    break;
            }

            // Any pairing with one None shape ends here.
            return EDualResult.None;
        }

        // 레벨업 시에, 이 이펙트가 출력.
        private void OnLevelUp(int level)
        {
            levelUpParticle.Play();
            if (!textLevelUpAnimation.gameObject.activeSelf)
                textLevelUpAnimation.gameObject.SetActive(true);
            textLevelUpAnimation.Play();

            Vibrate(EVibrateType.Vibe_LevelUp);

            PlaySFX(ESFXType.SFX_LevelUp);

            // Inline material and size follow the current shape and five-level tier.
            ChangeShapeInlineMaterial(ShapeType, FiveLevelCnt);
            DOChangeScale(GetScaleByType(ScaleType));
        }

        /// <summary>
        /// Same feedback as OnLevelUp, triggered by the max-level event.
        /// </summary>
        private void OnMaxLevelUp()
        {
            levelUpParticle.Play();
            if (!textLevelUpAnimation.gameObject.activeSelf)
                textLevelUpAnimation.gameObject.SetActive(true);
            textLevelUpAnimation.Play();

            Vibrate(EVibrateType.Vibe_LevelUp);

            PlaySFX(ESFXType.SFX_LevelUp);

            ChangeShapeInlineMaterial(ShapeType, FiveLevelCnt);
            DOChangeScale(GetScaleByType(ScaleType));
        }

        // LevelUp은 클라이언트가 아닌 서버에서 처리되도록 함.
        // 서버에서의 레벨업 정보를 클라에게도 보내줘야 함.
        public void LevelUp(int level)
        {
            if (NetworkManagerController.IsClient)
                return;

            // Only a living player on the server or in single play levels up.
            if (IsDead) return;

            // Each level advances to the next shape in GetNextShapeType's order.
            ShapeType = GetNextShapeType(ShapeType);

            // 레벨 업 시에 부스트 게이지를 30% 추가함
            BoostGauge += MaxBoostGauge / 3;

            // Integer division: level 12 gives 2, which indexes the inline material arrays.
            FiveLevelCnt = experience.Level / 5;

            // For example, with MaxLevel 20 at level 10 the range becomes 7 + (5 / 20) * 10 = 9.5.
            if (experience.Level == experience.MaxLevel)
                VisibleRange = MaxVisibleRange;
            else
                VisibleRange = DefaultVisibleRange + ((MaxVisibleRange - DefaultVisibleRange) / experience.MaxLevel) * experience.Level;

            // Adding a third of the gauge above lets BoostGauge clamp the result; 25 / 3 adds
            // about 8.33.
            Damage = DefaultDamage * experience.Attack;

            // 이건 결정이 난 것이다. 체력 밸런싱은 이렇게 해보자.
            float ratio = (float)HP / MaxHP;
            // HP keeps its ratio; 50 of 100 with a new max of 150 becomes 75, truncated to an int.
            MaxHP = (int)(defaultMaxHP * experience.Health);
            HP = (int)(MaxHP * ratio);

            // Speed scales acceleration and idle speed fully but boost speed at half rate; Speed
            // 1.2 gives 7.8 * 1.1 = 8.58.
            Accel = DefaultAccel * experience.Speed;
            MaxIdleSqrMagnitude = DefaultMaxIdleSqrMagnitude * experience.Speed;
            MaxBoostSqrMagnitude = DefaultMaxBoostSqrMagnitude * (1 + ((experience.Speed - 1) * 0.5f));

            // Drain rises with speed and level; Speed 1.2 at level 10 gives 5 * 1.2 + 1 = 7 per
            // second.
            BoostGaugeConsumptionPerSec = DefaultBoostGaugeConsumptionPerSec * experience.Speed + (experience.Level * 0.1f);

            DOChangeScale(GetScaleByType(ScaleType));

            // Networked play tells clients when this call reached the maximum level.
            if (NetworkManager.singleton && level == experience.MaxLevel)
            {
                networkPlayer.RpcMaxLevelUp();
            }
        }

        /// <summary>
        /// Wired to skill.EventChangeCanUse; only becoming usable re-arms the skill latch.
        /// </summary>
        private void OnEndSkillCooltime(bool canUse)
        {
            if (canUse)
            {
                isSendCmdBeginSkill = false;
            }
        }

        /// <summary>
        /// Networked play asks the server to activate the skill; single play activates it directly.
        /// </summary>
        public virtual void BeginSkill()
        {
            if (skill.CanUse)
            {
                if (NetworkManager.singleton)
                    networkPlayer.CmdBeginSkill();
                else
                    skill.Activate();
            }
        }

        public bool CanBoost()
        {
            if (PlayerState != EPlayerState.Dead
                || PlayerState != EPlayerState.Prepare
                || PlayerState != EPlayerState.Stop
                || playerState != EPlayerState.Boost)
            {
                if (BoostGauge > MinUsingBoostGauge)
                    return true;
            }

            return false;
        }

        // 부스트 상태 처리를 위한 코루틴. 데이터, 연출, 종료 지점에 대한 처리.
        public void BeginBoost()
        {
            if (CanBoost() && PlayerState != EPlayerState.Boost)
            {
                // A client sends the command and still switches to Boost locally, so effects start
                // without waiting.
                if (NetworkManagerController.IsClient)
                {
                    networkPlayer.CmdBeginBoost();
                }

                // Setting Boost here lets FixedUpdate drain the gauge and CoCheckBoost watch for
                // the end.
                PlayerState = EPlayerState.Boost;

                // Single play takes one gauge unit as the boost starts.
                if (!NetworkManager.singleton)
                    --BoostGauge;

                // 한 코루틴으로 처리하니, 당한 시점에서도 비활성화 되는 문제 발생.
                if (routineBoost != null)
                {
                    StopCoroutine(routineBoost);
                    routineBoost = null;
                }
                // Only one boost watcher runs at a time.
                routineBoost = StartCoroutine(CoCheckBoost());

                EventBeginBoost();
            }
        }

        /// <summary>
        /// Waits for Boost, then keeps the boost while the gauge is above 0.1 and the button is
        /// held; afterwards raises EventEndBoost and either tells the server or returns to Idle.
        /// </summary>
        protected virtual IEnumerator CoCheckBoost()
        {
            yield return new WaitUntil(() => PlayerState == EPlayerState.Boost);

            // The predicate returns true to keep waiting; a low gauge or a released button ends it
            // and clears isBoostBtnDown.
            yield return new WaitWhile(() =>
            {
                if (BoostGauge > 0.1f)
                {
                    if (isBoostBtnDown)
                    {
                        return true; // not end.
                    }
                    else
                    {
                        isBoostBtnDown = false;
                        return false; // end.
                    }
                }
                else
                {
                    isBoostBtnDown = false;
                    return false; // end.
                }
            });

            // Stops if the player was destroyed during the wait.
            if (!this)
                yield break;

            EventEndBoost();
            // Clients only report the end; the server or single play changes the state itself, and
            // only if still boosting.
            if (NetworkManagerController.IsClient)
            {
                networkPlayer.CmdEndBoost();
            }
            else
            {
                if (PlayerState == EPlayerState.Boost && PlayerState != EPlayerState.Dead)
                    PlayerState = EPlayerState.Idle;
            }

            routineBoost = null;
        }
        #endregion

        #region RewardSystem
        /// <summary>
        /// Only networked play adds to the score, stamping Time.time; in single play this call
        /// changes nothing.
        /// </summary>
        public void AddScore(int score)
        {
            if (NetworkManager.singleton)
            {
                rewardData.NetworkScore = rewardData.Score + score;
                rewardData.NetworkLastScoreUpdate = Time.time;
            }
        }

        /// <summary>
        /// Ignores scaleType and returns half the current score, from rewardData when present; 300
        /// gives 150.
        /// </summary>
        public override int GetScoreByScaleType(EScaleType scaleType)
        {
            return rewardData ? rewardData.Score / 2 : Score / 2;
        }
        #endregion

        /// <summary>
        /// Handles death on the server or in single play once: stops regeneration, hides the
        /// player, rewards the attacker, spreads experience and raises EventDead.
        /// </summary>
        public override void Dead(BaseBlock attacker)
        {
            if (NetworkManagerController.IsClient)
                return;

            // A second death call is ignored.
            if (PlayerState == EPlayerState.Dead)
                return;

            IsDead = true;

            PlayerState = EPlayerState.Dead;
            // Colliders, tweens and timers are shut down right after the state switch.
            PrepareDie();

            if (routineHPRegen != null)
            {
                StopCoroutine(routineHPRegen);
                routineHPRegen = null;
            }

            DOChangeScale(0);

            IsRotating = false;
            
            // Single play spawns the death particle at twice the player's scale, with sound and
            // vibration only if the particle appeared.
            if (!NetworkManager.singleton)
            {
                Transform particle = SpawnManager.SpawnParticle(EParticleType.Die, transform.position);
                if (particle != null)
                {
                    particle.localScale = transform.localScale * 2;

                    PlaySFX(ESFXType.SFX_Dead);
                    Vibrate(EVibrateType.Vibe_Dead);
                }
            }

            // Adds the level-up costs of levels 1 through Level - 2 and keeps a fifth; at level 4
            // that is (cost(1) + cost(2)) / 5, and level 2 or less gives 0.
            int exp = 0;
            for (int i = 1; i < experience.Level - 1; i++)
            {
                exp += experience.GetLevelUpExp(i);
            }
            exp /= 5;

            // Only a player attacker receives experience and score; networked play also records
            // the kill and the killer's name.
            BasePlayer aPlayer = attacker as BasePlayer;
            if (aPlayer)
            {
                GiveExperience(aPlayer, exp);
                aPlayer.AddScore(GetScoreByScaleType(ScaleType));

                if (NetworkManager.singleton != null)
                {
                    aPlayer.rewardData.AddKillCnt(this);
                    rewardData.NetworkKilledBy = aPlayer.UserName;
                }
            }

            // Networked play closes the reward record for this life.
            if (NetworkManager.singleton != null)
            {
                rewardData.Fin();
            }

            // With shape None, CheckDual draws only with other None blocks and OnChangeHP skips
            // the twinkle flash.
            ShapeType = EShapeType.None;

            // Drops the experience as 3 + Level * 0.3 orbs, truncated; level 10 gives 6.
            if (BaseGameManager.Instance)
                BaseGameManager.Instance.SpreadExperiencePoint(this.transform.position, exp, (int)(3 + (experience.Level * 0.3f)));

            // 죽었다는 것에 대한 이벤트.
            EventDead(this);
        }

        // 플레이어가 죽고 난 후 나갈 수 있는 블록을 비활성화 시킴.
        // 이벤트 연결 없이 직접 호출. 데드 이벤트에 넘기기엔 불명확해짐.
        public void PrepareDie()
        {
            mainCollider.enabled = false;
            attackRangeTrigger.enabled = false;

            // Kills the punch tween and disposes the shape and stop observers so no callback acts
            // on the dead player.
            if (tweenerScalePunch != null)
            {
                tweenerScalePunch.Kill(false);
                tweenerScalePunch = null;
            }

            if (observerChangeShape != null)
            {
                observerChangeShape.Dispose();
                observerChangeShape = null;
            }

            if (observerStop != null)
            {
                observerStop.Dispose();
                observerStop = null;
            }

            // The trail stays off until Respawned.
            trail.enabled = false;

            mainCollider.enabled = false;
            attackRangeTrigger.enabled = false;
        }

        /// <summary>
        /// Moves the transform directly, without touching velocity or the trail.
        /// </summary>
        public void RpcSetPlayerPosition(Vector3 spawnPos)
        {
            transform.position = spawnPos;
        }

        /// <summary>
        /// Shows the rounded damage number and plays the hit sound; only the local player vibrates.
        /// </summary>
        protected void OnTakeDamage(float damage)
        {
            ShowTextHPChanged(damage);
            PlaySFX(ESFXType.SFX_TakeDamage);

            if (isLocalPlayer)
            {
                Vibrate(EVibrateType.Vibe_TakeDamage);
            }
        }

        /// <summary>
        /// Shows the heal amount in the heal color and plays the heal sound.
        /// </summary>
        protected void OnHeal(float healAmount)
        {
            ShowTextHPChanged(healAmount, true);
            PlaySFX(ESFXType.SFX_Heal);
        }

        /// <summary>
        /// Starts a push of 1.8 times Accel along dir, which FixedUpdate applies and decays.
        /// </summary>
        public void OnContactDraw(Vector2 dir)
        {
            ContactAccel = Accel * 1.8f;
            ContactDir = dir;
        }

        // NetworkPlayer.cs의 이벤트에서 연결하여 호출함.
        public void Respawned()
        {
            trail.enabled = true;

            mainCollider.enabled = true;
            attackRangeTrigger.enabled = true;
           
            // Restores the inline material for the current shape and tier, then the size.
            ChangeShapeInlineMaterial(ShapeType, FiveLevelCnt);
            DOChangeScale(GetScaleByType(ScaleType));

            // Triggers OnPlayerRespawned and any other subscribers.
            EventPlayerRespawned();
        }

        /// <summary>
        /// Clients play the spawn sound only when this player is within the local player's range.
        /// </summary>
        private void OnPlayerRespawned()
        {
            if (NetworkManagerController.IsClient)
                if (!LocalPlayerOutOfRange())
                    PlaySFX(ESFXType.SFX_PlayerSpawn);
        }

        /// <summary>
        /// With no local player everything counts as out of range, which silences sounds for
        /// non-local players.
        /// </summary>
        public bool LocalPlayerOutOfRange()
        {
            if (!DataManager.localPlayer)
                return true;

            return !ChanzioUtils.CheckVisibleDistance(DataManager.localPlayer.transform.position, transform.position, DataManager.localPlayer.VisibleRange);
        }

        /// <summary>
        /// fiveLevelCnt indexes the per-shape material arrays; a None shape changes nothing.
        /// </summary>
        public void ChangeShapeInlineMaterial(EShapeType shapeType, int fiveLevelCnt)
        {
            // 이닝라인은 모든 로컬 플레이어가 다른 플레이어에게 보이는대로 구현. 따라서 로컬 플레이어 체크를 하지 않음.
            switch (shapeType)
            {
                case EShapeType.Triangle:
                    InlineTriangleRenderer.sharedMaterial = DataManager.R.arrTriangleInlineMaterial[fiveLevelCnt];
                    break;

                case EShapeType.Square:
                    InlineSquareRenderer.sharedMaterial = DataManager.R.arrSquareInlineMaterial[fiveLevelCnt];
                    break;

                case EShapeType.Pentagon:
                    InlinePentagonRenderer.sharedMaterial = DataManager.R.arrPentagonInlineMaterial[fiveLevelCnt];
                    break;
            }
        }

        /// <summary>
        /// Non-local players out of the local player's range stay silent; the local player has more
        /// sound types than others.
        /// </summary>
        public void PlaySFX(ESFXType sfxType)
        {
            if (!isLocalPlayer)
                if (LocalPlayerOutOfRange())
                    return;

            // The local player also gets the level-up, block-contact and heal sounds; Eat, Boost
            // and block-to-block contact play nothing.
            if (isLocalPlayer)
            {
                switch (sfxType)
                {
                    case ESFXType.SFX_EMP:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_EMP, 0, 1);
                        break;
                    case ESFXType.SFX_Eat:
                        break;
                    case ESFXType.SFX_TakeDamage:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_TakeDamage, UnityEngine.Random.Range(0.9f, 1.1f), 1f);
                        break;
                    case ESFXType.SFX_LevelUp:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_LevelUp, 1, 0.5f);
                        break;
                    case ESFXType.SFX_Dead:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_Dead, 0, 1.2f);
                        break;
                    case ESFXType.SFX_BlockContactBlock:
                        break;
                    case ESFXType.SFX_BlockContactPlayer:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_BlockContactPlayer, UnityEngine.Random.Range(0.8f, 1.1f), 0.5f);
                        break;
                    case ESFXType.SFX_Boost:
                        break;
                    case ESFXType.SFX_Heal:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_Heal, 0, 1);
                        break;
                    case ESFXType.SFX_Stop:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_Stop, UnityEngine.Random.Range(0.9f, 1.1f), 0.5f);
                        break;
                    case ESFXType.SFX_PlayerSpawn:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_PlayerSpawn, 0, 1);
                        break;
                }
            }
            else
            {
                // Other players only play EMP, damage, death, stop and spawn sounds; any other
                // type is silent.
                switch (sfxType)
                {
                    case ESFXType.SFX_EMP:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_EMP, 0, 1);
                        break;
                    case ESFXType.SFX_Eat:
                        break;
                    case ESFXType.SFX_TakeDamage:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_TakeDamage, UnityEngine.Random.Range(0.9f, 1.1f), 1f);
                        break;                    
                    case ESFXType.SFX_Dead:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_Dead, 0, 1.2f);
                        break;
                    case ESFXType.SFX_Stop:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_Stop, UnityEngine.Random.Range(0.9f, 1.1f), 0.5f);
                        break;
                    case ESFXType.SFX_PlayerSpawn:
                        SoundManager.Instance.PlaySFX(ESFXType.SFX_PlayerSpawn, 0, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Teleports the player with zero velocity.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            rigidbody.velocity = Vector3.zero;

            // The trail is disabled and cleared around the move so no streak is drawn across the
            // jump.
            trail.enabled = false;
            transform.position = position;
            trail.Clear();
            trail.enabled = true;
        }

        /// <summary>
        /// Stores the summary and a KILLED start type on RewardManager before asking Utils to load
        /// the GameSummary scene.
        /// </summary>
        public void ShowReward(PlaySummary ps)
        {
            RewardManager.Summary = ps;
            RewardManager.StartType = RewardManager.RewardType.KILLED;

            Utils.AddOneScene("GameSummary");
        }

        /// <summary>
        /// Builds a fresh summary from the current reward data.
        /// </summary>
        public PlaySummary GetPlaySummary()
        {
            return new PlaySummary(rewardData);
        }

        /// <summary>
        /// Vibrates only for the local player and only when vibration is enabled in settings.
        /// </summary>
        public void Vibrate(EVibrateType vibrateType)
        {
            if (!AppSettings.Vibration)
                return;

            if (!isLocalPlayer)
                return;

            // Desktop and editor platforms do nothing; only iOS and Android devices play haptics.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    break;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    // EMP has no haptic on mobile either; each other type maps to one preset
                    // impact or notification pattern.
                    switch (vibrateType)
                    {
                        case EVibrateType.Vibe_Eat:
                            MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.LightImpact);
                            break;
                        case EVibrateType.Vibe_EMP:
                            break;
                        case EVibrateType.Vibe_TakeDamage:
                            MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.MediumImpact);
                            break;
                        case EVibrateType.Vibe_LevelUp:
                            MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Success);
                            break;
                        case EVibrateType.Vibe_Dead:
                            MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Failure);
                            break;
                    }
                    break;
            }
        }
    }
}
