/*
 * Handles the two ways out of the game-over summary. OnOK locks the listed controls, and if an
 * interstitial ad is loaded, shows it and waits until it closes. It then shrinks the panel, fades
 * the background out, unloads the GameSummary scene and, for a KILLED start, asks for a respawn.
 * OnDisconnectButton skips the ad, fades to black, then either stops the network client or loads
 * the Main scene. StartType is static and must be set before OnOK runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;

using DG.Tweening;
using TMPro;

using System;
using System.Threading.Tasks;

namespace FIX.Zendano
{
    public partial class RewardManager : MonoBehaviour
    {
        public enum RewardType
        {
            DISCONNECTED,
            KILLED
        }
        public GameObject GameOverPanel;
        public Image BackgroundImage;

        public GameSummaryRowControl PlayTimeRow;
        public GameSummaryRowControl ScoreRow;
        public GameSummaryRowControl RecordRow;
        public GameObject NewRecordIndicator;

        public TextMeshProUGUI EatText;
        public TextMeshProUGUI KillText;
        public Text KilledByText;
        public Button RespawnButton;

        public Button CloseButton;
        public Button DisconnectButton;
        public Text ActiveCountdownText;

        public Selectable[] Interactibles;

        public UInt32 AdMandatedCountdown = 3u;
        public UInt32 AdAdditionalCountdown = 2u;
        protected AdPlacement __ad = null;
        public static PlaySummary Summary = null;
        public static RewardType StartType;

        /// <summary>
        /// async void lets a button call this directly. Everything after the await, including the
        /// fade and the respawn, waits until the ad has closed.
        /// </summary>
        public async void OnOK()
        {
            ChanzioUtils.SetInteractible(Interactibles, false);

            if (AdManager.Singleton != null && AdManager.Singleton.isActiveAndEnabled)
            {
                if (__ad != null && __ad.Interstitial.IsLoaded())
                {
                    try
                    {
                        // The task is created but never started, so awaiting it suspends this
                        // method. It resumes only when the ad's OnClosed handler runs the task.
                        var t = new Task(() => { });
                        __ad.OnClosed += () => { t.RunSynchronously(); };

                        __ad.Show();
                        await t;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                
                // Runs whenever the ad manager is active, whether or not an ad was shown.
                AdManager.Singleton.ClearManagedAd();
            }

            // The panel shrinks over 0.2s. The background starts clearing after 0.4s and takes
            // 0.4s more, so the scene unloads about 0.8s after this point.
            GameOverPanel.transform.DOScale(0f, 0.2f).SetEase(Ease.InQuad);
            BackgroundImage.DOColor(Color.clear, 0.4f).SetDelay(0.4f)
                .OnComplete(() =>
                    {
                        SceneManager.UnloadSceneAsync("GameSummary");
                    }
                );

            RewardType result = StartType;
            switch (result)
            {
                case RewardType.DISCONNECTED:
                    break;
                case RewardType.KILLED:
                    // With a network manager present, the respawn is requested through the local
                    // player's network command. Without one, the local game manager respawns the
                    // local player directly.
                    if (NetworkManager.singleton != null)
                        DataManager.networkLocalPlayer.CmdRequestRespawn();
                    else
                        BaseGameManager.Instance.PlayerRespawn(DataManager.localPlayer);
                    break;
            }

        }

        /// <summary>
        /// Clears any managed ad without showing it, and ignores StartType.
        /// </summary>
        public void OnDisconnectButton()
        {
            if (AdManager.Singleton != null)
                AdManager.Singleton.ClearManagedAd();

            ChanzioUtils.SetInteractible(Interactibles, false);

            GameOverPanel.transform.DOScale(0f, 0.2f).SetEase(Ease.InQuad);
            // The client is stopped only after the screen has faded to black, about 0.8s later.
            // Without a network manager the game goes straight back to the Main scene.
            BackgroundImage.DOColor(Color.black, 0.4f).SetDelay(0.4f)
                .OnComplete(() => {
                    if (NetworkManagerController.Instance)
                        NetworkManagerController.Instance.StopClient();
                    else
                        SceneManager.LoadSceneAsync("Main");
                });


        }
    }
}
