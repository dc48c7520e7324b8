/*
 * The client's in-match HUD. Awake registers the singleton and fades in from black. Start waits
 * for DataManager.localPlayer, subscribes to its HP, boost, experience, skill and life-cycle
 * events, and wires the boost and EMP buttons through EventTrigger. Update and LateUpdate poll
 * button availability, the danger overlay and the targeter indicators. Experience-bar changes pass
 * through a queue that runs only while the slider's interpolator is idle and resumes from its
 * OnAnimationEnd event. Scoreboard messages rebuild DataManager.Scoreboard and the rank rows, and
 * host or server instances destroy the HUD in Start.
 */
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using System.Collections.Generic;

namespace FIX.Zendano {
public partial class UIManager : MonoBehaviour {
    /// <summary>
    /// The kinds of queued work for the experience slider: animate toward a given value, animate to
    /// the current maximum, or reset toward zero with a new maximum.
    /// </summary>
    protected enum __ExpSliderJobType {
        ANIMATE_TARGET_VALUE,
        ANIMATE_MAX_VALUE,
        SET_MAX_VALUE
    }

    /// <summary>
    /// One queued experience-slider step; Value holds the target or the new maximum and is not read
    /// for ANIMATE_MAX_VALUE.
    /// </summary>
    protected struct __ExpSliderJob {
        public __ExpSliderJobType Type;
        public float Value;
    }


    public const float IPhoneXNotchOffset = 56.5f;
    /// <summary>
    /// Assigned in Awake with no duplicate check, so the most recently awakened UIManager becomes
    /// the one returned by Instance.
    /// </summary>
    private static UIManager instance;

    public static UIManager Instance {
        get { return instance; }
    }

    /// <summary>
    /// Seconds that CoUpdateTargeterUI waits between passes.
    /// </summary>
    public float TargeterUIUpdateInterval = 0.3f;

    /// <summary>
    /// These transforms are moved horizontally by __setNotchUIComponentsOffset; Awake passes 0, so
    /// their positions do not change there.
    /// </summary>
    [BoxGroup("Notch")]
    public RectTransform[] LeftNotchUIComponents = new RectTransform[0];

    [BoxGroup("Panel.Front")]
    public Image panelFade;
    public CanvasGroup mainCanvasGroup;
    public CanvasGroup fastChangeCanvasGroup;

    [BoxGroup("Header")]
    public BasePlayer localPlayer;
    public GameObject mainCanvas;
    public GameObject fastChangeCanvas;
    public UnityEngine.UI.Button BtnExit;

    [BoxGroup("Panel.Left")]
    public UIScoreControl[] arrUIScore;

    [BoxGroup("Panel.Left")]
    public GameObject PanelMiniMap;
    [BoxGroup("Panel.Left")]
    public GameObject PanelRank;

    [BoxGroup("Panel.Right")]
    public GameObject PanelBoost;
    [BoxGroup("Panel.Right")]
    public Slider SliderBoost;
    private LerpValueInterpolator interpolatorHP;
    /// <summary>
    /// Taken from SliderBoost in Start; OnChangeBoostGauge gives it the gauge as a 0 to 1 fraction.
    /// </summary>
    private LerpValueInterpolator interpolatorBoost;
    [BoxGroup("Panel.Right")]
    public GameObject PanelExperience;
    [BoxGroup("Panel.Right")]
    public Slider SliderExperience;

    /// <summary>
    /// Taken from SliderExperience in Start; its Animating flag gates the job queue, and its
    /// OnAnimationEnd event resumes the queue.
    /// </summary>
    private LerpValueInterpolator interpolatorExp;
    /// <summary>
    /// Pending experience-slider steps, run strictly in enqueue order.
    /// </summary>
    protected Queue<__ExpSliderJob> __expSliderJobQueue = new Queue<__ExpSliderJob>();

    [BoxGroup("Panel.Right")]
    private TextMeshProUGUI textHP;
    [BoxGroup("Panel.Right")]
    public TextMeshProUGUI textLevel;
    [BoxGroup("Panel.Right")]
    public TextMeshProUGUI textBoostState;

    public Sprite sprTriangle;
    public Sprite sprSquare;
    public Sprite sprPentagon;

    public Image imgDanger;
    /// <summary>
    /// Recomputed each LateUpdate; its frequency rises as HP falls, and it drives the alpha of the
    /// danger image.
    /// </summary>
    private float timeSin;
    private Color targetVignettingColor;

    /// <summary>
    /// Indicator slots filled by CoUpdateTargeterUI; LateUpdate rotates them toward their target
    /// and shows or hides them.
    /// </summary>
    public UITargetter[] arrTargetter;

    [BoxGroup("Joystick")]
    public ETCJoystick touchJoystick;

    [BoxGroup("Skill")]
    public Image imgEMP;
    [BoxGroup("Skill")]
    public Button btnEMP;
    [BoxGroup("Skill")]
    public Button btnBoost;
    [BoxGroup("Skill")]
    public Button btnSetting;

    [BoxGroup("Panel.Left")]
    public TextMeshProUGUI textUserCnt;
    public Text PingText;
    public Text FpsText;
    public Text VersionText;

    /// <summary>
    /// Set in OnEnable; OnDisable stops coroutines with StopAllCoroutines rather than through this
    /// handle.
    /// </summary>
    protected Coroutine __updateTargeterUIHandle;

    void Awake() {
        instance = this;

        __setNotchUIComponentsOffset(0f);

        // On a server both canvases are hidden through their group alpha.
        if (NetworkManagerController.IsServer) {
            mainCanvasGroup.alpha = 0f;
            fastChangeCanvasGroup.alpha = 0f;
        }

        // The fade starts black, turns clear over 0.3 s after a 0.2 s delay, then deactivates
        // itself so it no longer covers the HUD.
        panelFade.color = Color.black;
        panelFade.DOColor(Color.clear, 0.3f).SetDelay(0.2f).OnComplete(() => {
            panelFade.gameObject.SetActive(false);
        });
    }

    IEnumerator Start() {
        // subscribe button events of the player;
        if (NetworkManagerController.IsHost || NetworkManagerController.IsServer) { Destroy(gameObject); } else {
            yield return new WaitWhile(() => DataManager.localPlayer == null);

            localPlayer = DataManager.localPlayer;
            localPlayer.EventChangeHP += OnChangeHP;
            localPlayer.EventChangeBoostGauge += OnChangeBoostGauge;
            interpolatorBoost = SliderBoost.GetComponent<LerpValueInterpolator>();
            // The boost slider starts at 1, which is a full gauge as a fraction.
            interpolatorBoost.SetTargetValue(1, true);
            interpolatorExp = SliderExperience.GetComponent<LerpValueInterpolator>();
            interpolatorExp.OnAnimationEnd += OnExperienceSliderAnimationEnd;

            // Saved so OnEndBoost can put the panel back after DOShakePosition has moved it.
            panelBoostOriginPos = PanelBoost.transform.position;

            // PointerDown and PointerUp entries, not a click, keep the flags true for as long as
            // the button is held; both buttons need an EventTrigger component.
            EventTrigger trigger = btnBoost.GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((e) => {
                localPlayer.isBoostBtnDown = true;
                localPlayer.isTouchBoostUsing = true;
            });
            trigger.triggers.Add(entry);
            EventTrigger.Entry entry2 = new EventTrigger.Entry();
            entry2.eventID = EventTriggerType.PointerUp;
            entry2.callback.AddListener((e) => {
                localPlayer.isBoostBtnDown = false;
                localPlayer.isTouchBoostUsing = false;
            });
            trigger.triggers.Add(entry2);

            // The EMP button follows the same press-and-hold pattern but sets only isSkillBtnDown.
            trigger = btnEMP.GetComponent<EventTrigger>();
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((e) => {
                localPlayer.isSkillBtnDown = true;
            });
            trigger.triggers.Add(entry);
            entry2 = new EventTrigger.Entry();
            entry2.eventID = EventTriggerType.PointerUp;
            entry2.callback.AddListener((e) => {
                localPlayer.isSkillBtnDown = false;
            });
            trigger.triggers.Add(entry2);

            localPlayer.experience.EventChangeExp += OnChangeExp;
            localPlayer.experience.EventChangeLevelUpExp += OnChangeLevelUpExp;
            localPlayer.experience.EventChangeLevel += OnChangeLevel;
            localPlayer.experience.EventLevelUp += OnLevelUp;
            localPlayer.experience.EventMaxLevelUp += OnMaxLevelUp;
            localPlayer.EventDead += OnPlayerDead;
            localPlayer.EventBeginBoost += OnBeginBoost;
            localPlayer.EventEndBoost += OnEndBoost;
            localPlayer.EventPlayerRespawned += OnPlayerRespawned;

            localPlayer.skill.EventActivateSkill += OnActivateSkill;
            localPlayer.skill.EventChangeCanUse += OnEndSkillCooltime;

            // The canvases are shown only after every subscription is in place, and then Init
            // resets the HUD.
            mainCanvas.SetActive(true);
            fastChangeCanvas.SetActive(true);

            Init();
        }
    }

    /// <summary>
    /// Also called from OnPlayerRespawned. It queues a slider reset with the current LevelUpExp as
    /// the maximum, blanks all rank rows and re-enables both buttons, which Update corrects on the
    /// next frame if needed.
    /// </summary>
    public void Init() {
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.SET_MAX_VALUE,
            Value = localPlayer.experience.LevelUpExp
        });

        for (int i = 0; i < arrUIScore.Length; ++i) {
            arrUIScore[i].TextRank.text = string.Empty;
            arrUIScore[i].TextName.text = string.Empty;
            arrUIScore[i].TextLevel.text = string.Empty;
            arrUIScore[i].TextScore.text = string.Empty;
        }
        btnEMP.interactable = true;
        btnBoost.interactable = true;
    }

    /// <summary>
    /// Polls each frame and writes interactable only when it differs from the player's state, so
    /// the button is not touched every frame.
    /// </summary>
    void Update() {
        if ( localPlayer ) {
            if ( localPlayer.CanBoost() ) {
                if ( !btnBoost.interactable ) {
                    btnBoost.interactable = true;
                }
            } else if ( btnBoost.interactable ) {
                btnBoost.interactable = false;
            }

            if ( localPlayer.skill.CanUse ) {
                if ( !btnEMP.interactable ) {
                    btnEMP.interactable = true;
                }
            } else {
                if ( btnEMP.interactable ) {
                    btnEMP.interactable = false;
                }
                // The cooldown fill rises from 0 to 1; e.g. skillCooltime 10 and LeftSkillCooltime
                // 4 give 1 − 0.4 = 0.6.
                imgEMP.fillAmount = 1f - localPlayer.skill.LeftSkillCooltime / localPlayer.skill.skillCooltime;
            }
        }
    }

    void LateUpdate() {
        // The Atan2 of the heading from the local player to the target gives the indicator angle
        // in degrees; e.g. a heading of (0, 1) gives 90. Activation is toggled only on change.
        for ( int i = 0; i < arrTargetter.Length; ++i ) {
            if ( arrTargetter[i].targetPlayer != null ) {
                Vector3 heading = arrTargetter[i].targetPlayer.transform.position - localPlayer.transform.position;
                arrTargetter[i].targetRotAngle = Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg;
            }

            if ( arrTargetter[i].IsTargetting ) {
                if ( arrTargetter[i].targetterObject && !arrTargetter[i].targetterObject.activeSelf )
                    arrTargetter[i].targetterObject.SetActive(true);
            } else if ( arrTargetter[i].targetterObject && arrTargetter[i].targetterObject.activeSelf ) {
                arrTargetter[i].targetterObject.SetActive(false);
            }
        }

        if ( localPlayer ) {
            // The frequency is 6 × (1.1 − HP/MaxHP), about 0.6 rad/s at full HP and 6.6 at zero.
            // The float cast keeps the ratio from being integer division.
            timeSin = Mathf.Sin(Time.time * 6f * (1.1f - (float)localPlayer.HP / localPlayer.MaxHP));
            // 부스트 게이지 증가시 Text
            if ( localPlayer.CanBoost() ) {
                // The label switches only on a state change, and each switch pops it to 1.5×
                // scale. The next lines ease it back toward 1 at 3·deltaTime and snap it to 1 once
                // it is no longer above 1.
                if ( textBoostState.text == "OFF" ) {
                    textBoostState.transform.localScale = Vector3.one * 1.5f;
                    textBoostState.text = "ON";
                }
            } else if ( textBoostState.text == "ON" ) {
                textBoostState.transform.localScale = Vector3.one * 1.5f;
                textBoostState.text = "OFF";
            }
            if ( textBoostState.transform.localScale.x > 1 )
                textBoostState.transform.localScale = Vector3.Lerp(textBoostState.transform.localScale, Vector3.one, 3 * Time.deltaTime);
            else
                textBoostState.transform.localScale = Vector3.one;

            // OnChangeLevel pops the level text to 2.2×, and it eases back the same way.
            if ( textLevel.transform.localScale.x > 1f )
                textLevel.transform.localScale = Vector3.Lerp(textLevel.transform.localScale, Vector3.one, 3 * Time.deltaTime);
            else
                textLevel.transform.localScale = Vector3.one;
        }

        // The target alpha (127 + sin·127)/255 swings between 0 and about 0.996, and the color
        // moves toward it at 8·deltaTime. Above 30% HP the image is hidden as soon as its alpha
        // exceeds 0.1.
        if ( imgDanger.enabled ) {
            var dangerColor = imgDanger.color;
            dangerColor.a = (127 + timeSin * 127) / 255f;
            imgDanger.color = Color.Lerp(imgDanger.color, dangerColor, 8 * Time.deltaTime);

            if ( localPlayer.HP > localPlayer.MaxHP * 0.3f ) {
                if ( imgDanger.color.a > 0.1f ) {
                    imgDanger.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// OnEnable runs before Start, so the targeter coroutine can begin before localPlayer is set;
    /// its null check covers that. Each subscription happens only when its network component
    /// exists.
    /// </summary>
    void OnEnable() {
        if ( NetworkManagerController.Instance != null ) {
            if ( NetworkManagerController.Instance.ClientNetMsgHandler != null ) {
                NetworkManagerController.Instance.ClientNetMsgHandler.OnScoreboardData += OnScoreboardData;
                __updateTargeterUIHandle = StartCoroutine(CoUpdateTargeterUI());
            }
            if ( NetworkManagerController.Instance.ConnWatchdog != null ) {
                NetworkManagerController.Instance.ConnWatchdog.OnPingUpdated += __onPingUpdated;
            }
        }
    }

    /// <summary>
    /// Mirrors OnEnable, so re-enabling does not add duplicate handlers.
    /// </summary>
    void OnDisable() {
        if ( NetworkManagerController.Instance != null ) {
            if ( NetworkManagerController.Instance.ClientNetMsgHandler != null ) {
                NetworkManagerController.Instance.ClientNetMsgHandler.OnScoreboardData -= OnScoreboardData;
                StopAllCoroutines();
            }
            if ( NetworkManagerController.Instance.ConnWatchdog != null ) {
                NetworkManagerController.Instance.ConnWatchdog.OnPingUpdated -= __onPingUpdated;
            }
        }
    }

    /// <summary>
    /// Sends the pause state on every client connection and flushes right away rather than waiting
    /// for the normal send cycle.
    /// </summary>
    void OnApplicationPause(bool pause_state) {
        var msg = new NetMsg.AppPauseMessage{
            PauseState = pause_state
        };
        foreach ( var c in NetworkClient.allClients ) {
            c.connection.Send(NetMsg.AppPause, msg);
            c.connection.FlushChannels();
        }
    }

    // event handler
    private void OnChangePlayerState(EPlayerState playerState) {
        if ( playerState == EPlayerState.Dead ) {
            btnBoost.interactable = false;
            btnEMP.interactable = false;
        }
    }

    /// <summary>
    /// Below 30% of MaxHP the danger image is enabled fully transparent, so LateUpdate fades it in;
    /// e.g. with MaxHP 100, hp 29 enables it. At 30 or more it is disabled at once.
    /// </summary>
    private void OnChangeHP(int hp) {
        if ( localPlayer ) {
            if ( hp < localPlayer.MaxHP * 0.3f ) {
                if ( !imgDanger.enabled ) {
                    imgDanger.color = new Color(1f, 1f, 1f, 0f);
                    imgDanger.enabled = true;
                }
            }
            // Cancel danger only if not in danger stage.
            else if ( imgDanger.enabled ) {
                imgDanger.enabled = false;
            }
        }
    }

    private void OnChangeBoostGauge(float boostGauge) {
        if ( interpolatorBoost && localPlayer ) {
            // Converted to a fraction; e.g. a gauge of 50 out of 200 gives 0.25.
            interpolatorBoost.TargetValue = boostGauge / localPlayer.MaxBoostGauge;
        }
    }

    private void OnChangeExp(int exp) {
        // Killing running tweens and resetting the scale first keeps rapid gains from stacking
        // punches.
        PanelExperience.transform.DOKill(false);
        PanelExperience.transform.localScale = Vector3.one;
        PanelExperience.transform.DOPunchScale(Vector3.one * 0.05f, 0.3f);
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.ANIMATE_TARGET_VALUE,
            Value = exp
        });
    }

    private void OnChangeLevelUpExp(int levelUpExp) {
    }

    private void OnChangeLevel(int level) {
        // Pops the label to 2.2× for LateUpdate to shrink, and shows "MAX" at the final level.
        textLevel.transform.localScale = Vector3.one * 2.2f;
        if ( level == localPlayer.experience.MaxLevel )
            textLevel.text = "MAX";
        else
            textLevel.text = $"Lv. {level}";
    }

    private void OnLevelUp(int level) {
        // Drops pending steps, then fills the bar, resets it with the new maximum and animates to
        // the carried-over exp; e.g. max 100, new LevelUpExp 150, Exp 20 goes 100 → 0/150 → 20.
        __expSliderJobQueue.Clear();
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.ANIMATE_MAX_VALUE
        });
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.SET_MAX_VALUE,
            Value = localPlayer.experience.LevelUpExp
        });
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.ANIMATE_TARGET_VALUE,
            Value = localPlayer.experience.Exp
        });
    }

    protected void OnMaxLevelUp() {
        // Same as OnLevelUp without the final step, so the bar stays at zero under the new
        // maximum.
        __expSliderJobQueue.Clear();
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.ANIMATE_MAX_VALUE
        });
        __pushExpSliderJob(new __ExpSliderJob{
            Type = __ExpSliderJobType.SET_MAX_VALUE,
            Value = localPlayer.experience.LevelUpExp
        });
    }

    private void OnExperienceSliderAnimationEnd() {
        __processExpSliderJobQueue();
    }

    /// <summary>
    /// Fills rows up to the smaller of the record count and the row count, blanks and recolors the
    /// rest, then highlights the row at LocalPlayerIndex. withCode appends "#code" only for
    /// non-negative codes; e.g. ("Name", 7) gives "Name#7" and ("Name", -1) gives "Name".
    /// </summary>
    protected void __updateScoreboardUI() {
        var records = DataManager.Scoreboard.Records;
        System.Func<string, int, string> withCode = (string name, int code) => {
            if ( code >= 0 ) {
                return $"{name}#{code}";
            }
            return name;
        };
        int i;
        for ( i = 0;
                    i < records.Length && i < arrUIScore.Length; ++i ) {
            var record = records[i];
            var ui = arrUIScore[i];
            ui.TextName.text = withCode(records[i].DisplayName, records[i].DisplayCode);
            ui.TextRank.text = record.Place.ToString();
            ui.TextLevel.text = $"Lv. {record.Level}";
            ui.TextScore.text = record.Score.ToString();
            ui.TextName.color = DataManager.C.whiteColor;
            ui.TextRank.color = DataManager.C.whiteColor;
            ui.TextLevel.color = DataManager.C.whiteColor;
            ui.TextScore.color = DataManager.C.whiteColor;
            ui.PanelScore.color = DataManager.C.UIRankNormal;
        }
        for ( ; i < arrUIScore.Length; ++i ) {
            var ui = arrUIScore[i];
            ui.TextName.text = string.Empty;
            ui.TextRank.text = string.Empty;
            ui.TextLevel.text = string.Empty;
            ui.TextScore.text = string.Empty;
            ui.TextName.color = DataManager.C.whiteColor;
            ui.TextRank.color = DataManager.C.whiteColor;
            ui.TextLevel.color = DataManager.C.whiteColor;
            ui.TextScore.color = DataManager.C.whiteColor;
            ui.PanelScore.color = DataManager.C.UIRankNormal;
        }
        if ( DataManager.Scoreboard.HasLocalPlayer ) {
            var ui = arrUIScore[DataManager.Scoreboard.LocalPlayerIndex];
            ui.PanelScore.color = DataManager.C.UIRankPlayer;
            ui.TextName.color = DataManager.C.UITextLocalPlayer;
            ui.TextRank.color = DataManager.C.UITextLocalPlayer;
            ui.TextLevel.color = DataManager.C.UITextLocalPlayer;
            ui.TextScore.color = DataManager.C.UITextLocalPlayer;
        }
    }

    /// <summary>
    /// Each pass sorts every BasePlayer with PlayerScoreComparer and assigns targeters, in sorted
    /// order, to the players that come before the local player, stopping at the local player.
    /// </summary>
    private IEnumerator CoUpdateTargeterUI() {
        while ( true ) {
            yield return new WaitForSeconds(TargeterUIUpdateInterval);
            if ( localPlayer != null && !localPlayer.IsDead ) {
                var players = new List<BasePlayer>(Object.FindObjectsOfType<BasePlayer>());
                PlayerScoreComparer comparer = new PlayerScoreComparer();
                players.Sort(comparer);

                foreach ( var targeter in arrTargetter ) {
                    targeter.targetPlayer = null;
                }
                int i;
                for ( i = 0; i < arrTargetter.Length && i < players.Count; ++i ) {
                    if ( players[i] == DataManager.localPlayer )
                        break;
                    arrTargetter[i].targetPlayer = players[i];
                }

                for ( i = 0; i < arrTargetter.Length; ++i ) {
                    arrTargetter[i].IsTargetting = false;
                    if ( arrTargetter[i].targetPlayer != null ) {
                        var diff = localPlayer.transform.position - arrTargetter[i].targetPlayer.transform.position;
                        // playerEnlarge is the growth of the view range beyond its default, scaled
                        // by diffVisibleRange. The threshold is 80 at no growth and 300 at a value
                        // of 1, and it is compared as is with the squared distance, so nearby
                        // players get no indicator.
                        var playerEnlarge = (localPlayer.VisibleRange - localPlayer.DefaultVisibleRange) / AsyncDataManager.Instance.diffVisibleRange;
                        var minDistance = playerEnlarge * 220f + 80;
                        arrTargetter[i].IsTargetting = diff.sqrMagnitude > minDistance;

                        arrTargetter[i].SetImgTargetterShape(arrTargetter[i].targetPlayer.ShapeType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the scoreboard. If the living local player is not in it, a record is built from
    /// local data and inserted, limited by the row count.
    /// </summary>
    private void OnScoreboardData(NetMsg.ScoreboardMessage msg) {
        DataManager.Scoreboard = ClientScoreboard.FromNetMsg(msg);
        bool found;
        if ( localPlayer != null && !localPlayer.IsDead && !DataManager.Scoreboard.HasLocalPlayer ) {
            var localRecord = new ScoreData();
            localRecord.DisplayName = localPlayer.UserName;
            localRecord.Level = localPlayer.experience.Level;
            localRecord.Score = localPlayer.rewardData.Score;
            localRecord.Place = msg.YourPlace;
            found = false;
            foreach ( var scoreRecord in DataManager.Scoreboard.Records ) {
                if ( scoreRecord.DisplayName == localPlayer.UserName ) {
                    found = true;
                    break;
                }
            }
            // The battle code is shown only when a listed record has the same user name, which
            // tells the two apart; -1 makes withCode show the bare name.
            if ( found )
                localRecord.DisplayCode = localPlayer.BattleCode;
            else
                localRecord.DisplayCode = -1;
            DataManager.Scoreboard.InsertLocalPlayer(localRecord, arrUIScore.Length);
        }

        __updateScoreboardUI();
        textUserCnt.text = msg.OnlinePlayers.ToString();
    }

    void OnPlayerDead(BaseBlock block) {
        // Fades both canvases out over 1 s and returns the boost panel to normal scale.
        DOTween.To(x => mainCanvasGroup.alpha = x, 1f, 0f, 1f);
        DOTween.To(x => fastChangeCanvasGroup.alpha = x, 1f, 0f, 1f);

        PanelBoost.transform.DOKill(false);
        PanelBoost.transform.DOScale(Vector3.one, 0.3f);
    }

    void OnPlayerRespawned() {
        // Resets the HUD, then fades the canvases back in over 0.3 s.
        Init();

        DOTween.To(x => mainCanvasGroup.alpha = x, 0f, 1f, 0.3f);
        DOTween.To(x => fastChangeCanvasGroup.alpha = x, 0f, 1f, 0.3f);
    }

    void OnBeginBoost() {
        // Killing tweens and resetting the scale first keeps repeated boosts from compounding. The
        // panel grows to 1.2× and shakes for 10 s, which OnEndBoost cancels.
        PanelBoost.transform.DOKill(false);
        PanelBoost.transform.localScale = Vector3.one;
        PanelBoost.transform.DOScale(Vector3.one * 1.2f, 0.15f).SetEase(Ease.OutQuad);
        PanelBoost.transform.DOShakePosition(10, Vector3.one * 4f, 5, 90, false, true);

        btnBoost.transform.DOKill(false);
        btnBoost.transform.DOScale(Vector3.one * 1.3f, 0.2f);
    }

    void OnEndBoost() {
        // Kills the shake and restores the position saved in Start.
        PanelBoost.transform.DOKill(false);
        PanelBoost.transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InQuad);
        PanelBoost.transform.position = panelBoostOriginPos;

        btnBoost.transform.DOKill(false);
        btnBoost.transform.DOScale(Vector3.one, 0.2f);
    }

    void OnActivateSkill() {
        btnEMP.transform.DOKill(false);
        // Shows the EMP overlay whose fillAmount Update drives during the cooldown.
        imgEMP.enabled = true;
        btnEMP.transform.localScale = Vector3.one;
        btnEMP.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f);
    }

    void OnEndSkillCooltime(bool canUse) {
        // Reacts only when the skill becomes usable; here imgEMP.enabled is always set to false,
        // hiding the cooldown overlay.
        if ( canUse ) {
            btnEMP.transform.DOKill(false);
            imgEMP.enabled = !canUse;
            btnEMP.transform.localScale = Vector3.one;
            btnEMP.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f);
        }
    }

    public void OnBtnExit() {
        var summaryScene = SceneManager.GetSceneByName("GameSummary");
        // Opens the GameMenu scene only while the GameSummary scene is not loaded.
        if ( summaryScene.isLoaded == false )
            Utils.AddOneScene("GameMenu");
    }

    protected void __onPingUpdated(double ping) {
        // {0,4:F0} rounds to whole milliseconds and pads to width 4; e.g. 42.7 gives "Ping:
        // 43ms".
        PingText.text = string.Format("Ping: {0,4:F0}ms", ping);
    }

    /// <summary>
    /// Enqueues and then tries to run the queue, so a step pushed while the slider is idle starts
    /// at once.
    /// </summary>
    protected void __pushExpSliderJob(__ExpSliderJob job) {
        __expSliderJobQueue.Enqueue(job);
        __processExpSliderJobQueue();
    }

    protected void __processExpSliderJobQueue() {
        // Animating is checked before each step, so whether later steps run now or wait for
        // OnAnimationEnd depends on what the previous step started.
        while ( !interpolatorExp.Animating && __expSliderJobQueue.Count > 0 ) {
            var job = __expSliderJobQueue.Dequeue();
            switch ( job.Type ) {
                case __ExpSliderJobType.ANIMATE_TARGET_VALUE:
                    // Values below the current slider value are dropped; e.g. value 80 and job 20
                    // does nothing. That is why level-ups reset the bar before animating.
                    if ( SliderExperience.value <= job.Value ) {
                        interpolatorExp.TargetValue = job.Value;
                    }
                    break;

                case __ExpSliderJobType.ANIMATE_MAX_VALUE:
                    interpolatorExp.TargetValue = SliderExperience.maxValue;
                    break;

                case __ExpSliderJobType.SET_MAX_VALUE:
                    interpolatorExp.SetTargetValue(0, false);
                    SliderExperience.maxValue = job.Value;
                    break;
            }
        }
    }

    /// <summary>
    /// Adds to each local x position, so calls accumulate; two calls with 10 shift the components
    /// by 20.
    /// </summary>
    protected void __setNotchUIComponentsOffset(float offset) {
        Vector3 newpos;
        foreach ( var c in LeftNotchUIComponents ) {
            newpos = c.localPosition;
            newpos.x += offset;
            c.localPosition = newpos;
        }
    }
}
}
