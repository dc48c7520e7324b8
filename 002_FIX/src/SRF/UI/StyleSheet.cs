/*
 * Defines Style, a serializable set of colors and a sprite, and StyleSheet, an asset that maps
 * string keys to styles through two parallel lists. A key missing from a sheet is looked up
 * through its Parent sheets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SRF.UI
{
    [System.Serializable]
    public class Style
    {
        public Color ActiveColor = Color.white;

        public Color NormalColor = Color.white;
        public Color HoverColor = Color.white;

        public Sprite Image;

        /// Create new copy of style with the same values
        public Style Copy()
        {
            var copy = new Style();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Copies every field, including DisabledColor, which is declared below.
        /// </summary>
        public void CopyFrom(Style style)
        {
            this.Image = style.Image;
            this.NormalColor = style.NormalColor;
            this.HoverColor = style.HoverColor;
            this.ActiveColor = style.ActiveColor;
            this.DisabledColor = style.DisabledColor;
        }

        public Color DisabledColor = Color.white;
    }

    [System.Serializable]
    public class StyleSheet : ScriptableObject
    {
        /// <summary>
        /// _keys[i] names _styles[i], so the two lists must keep the same length and order.
        /// </summary>
        [SerializeField] private List<string> _keys = new List<string>();

        [SerializeField] private List<Style> _styles = new List<Style>();

        [SerializeField] public StyleSheet Parent;

        public Style GetStyle(string key, bool searchParent = true)
        {
            // IndexOf returns the first match, so for a duplicate key the earlier style wins.
            int idx = _keys.IndexOf(key);

            if (idx < 0)
            {
                if (searchParent && Parent != null)
                {
                    // The parent call keeps searchParent at its default of true, so the lookup
                    // walks the whole chain until the key is found or a sheet has no parent.
                    return Parent.GetStyle(key);
                }
                return null;
            }
            // Returns the stored instance; use Copy to change a style without altering the sheet.
            return _styles[idx];
        }
    }
}
