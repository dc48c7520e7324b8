/*
 * Keeps a static list of spawned blocks with no duplicates and reparents each newly added block
 * under one shared container transform. The first Awake finds that container by its object name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FIX.Zendano
{
    public class BlockContainer : MonoBehaviour
    {
        private static List<BaseBlock> SpawnBlockList = new List<BaseBlock>();

        public static UIManager uiManager;
        public static BasePlayer localPlayer;

        public static Transform blockContainerTr;

        void Awake()
        {
            if (!blockContainerTr)
                blockContainerTr = GameObject.Find("BlockContainer").transform;
        }

        public static void AddBlock(BaseBlock block)
        {
            // A duplicate add is ignored, so a block is reparented only once. RemoveBlock takes a
            // block out of the list but leaves its parent unchanged.
            if (!SpawnBlockList.Contains(block))
            {
                SpawnBlockList.Add(block);
                block.transform.parent = blockContainerTr;
            }
        }

        public static void RemoveBlock(BaseBlock block)
        {
            if (SpawnBlockList.Contains(block))
            {
                SpawnBlockList.Remove(block);
            }
        }
    }
}
