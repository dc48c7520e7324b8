/*
 * Holds a list of name strings as an asset that can be created from the editor's create menu.
 */
using UnityEngine;

namespace FIX.Zendano
{
    [CreateAssetMenu(fileName = "BotNames", menuName = "Chanzio Assets/BotNames")]
    public class BotNames : ScriptableObject
    {
        public string[] Names;
    }
}
