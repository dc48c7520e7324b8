using System;
using System.Collections;
using UnityEngine;

namespace FIX.Zendano
{
    public partial class RewardManager : MonoBehaviour
    {
        /// <summary>
        /// The best score of every life so far, kept across runs.
        /// </summary>
        public const string BestScoreKey = "FIX.Chanzio.BestScore";

        /// <summary>
        /// Shows the life that just ended, places the game-over ad and holds the buttons until the
        /// countdown ends.
        /// </summary>
        private void Start()
        {
            ChanzioUtils.SetInteractible(Interactibles, false);

            if (AdManager.Singleton != null && AdManager.Singleton.isActiveAndEnabled)
                __ad = AdManager.Singleton.PlaceManagedAd(new GameOverAdLayout());

            var summary = Summary ?? new PlaySummary();
            TimeSpan playTime;
            PlayTimeRow.Value = (TimeSpan.TryParse(summary.PlayTime, out playTime) ? playTime : TimeSpan.Zero).ToString(@"hh\:mm\:ss");
            ScoreRow.Value = summary.Score.ToString();

            // A life that beats the best score so far becomes the new record.
            int best = PlayerPrefs.GetInt(BestScoreKey, 0);
            bool newRecord = summary.Score > best;
            if (newRecord)
            {
                best = summary.Score;
                PlayerPrefs.SetInt(BestScoreKey, best);
            }
            RecordRow.Value = best.ToString();
            RecordRow.Emphasis = newRecord;
            NewRecordIndicator.SetActive(newRecord);

            EatText.text = (summary.BlockTriangleKillCnt + summary.BlockSquareKillCnt + summary.BlockPentagonKillCnt).ToString();
            KillText.text = (summary.PlayerTriangleKillCnt + summary.PlayerSquareKillCnt + summary.PlayerPentagonKillCnt).ToString();
            // A player's name, or nothing when the killer was not a player.
            KilledByText.text = summary.KilledBy ?? string.Empty;
            KilledByText.color = string.IsNullOrEmpty(summary.KilledBy) ? DataManager.C.UISummaryKillerMagic : DataManager.C.UISummaryKillerPlayerName;

            StartCoroutine(__activeCountdown());
        }

        /// <summary>
        /// The mandated seconds always, and the additional ones while a game-over ad is placed; the
        /// text shows the seconds left.
        /// </summary>
        protected IEnumerator __activeCountdown()
        {
            for (uint left = AdMandatedCountdown + (__ad != null ? AdAdditionalCountdown : 0u); left > 0u; --left)
            {
                ActiveCountdownText.text = left.ToString();
                yield return new WaitForSeconds(1f);
            }

            ActiveCountdownText.text = string.Empty;
            ChanzioUtils.SetInteractible(Interactibles, true);
        }
    }
}
