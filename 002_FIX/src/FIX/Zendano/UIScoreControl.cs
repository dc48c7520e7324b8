/*
 * Holds references to one score row's panel image and its rank, name, level and score text fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FIX.Zendano
{
    public class UIScoreControl : MonoBehaviour
    {
        public Image PanelScore;
        public TextMeshProUGUI TextRank;
        public Text TextName;
        public TextMeshProUGUI TextLevel;
        public TextMeshProUGUI TextScore;
    }
}
