using System.Collections.Generic;
using UnityEngine;


namespace FIX.Zendano {
	public class ItemContainer : MonoBehaviour {
		/// <summary>
		/// Static, so it is shared by every container and survives scene changes. Destroyed items
		/// stay listed until RemoveItem is called.
		/// </summary>
		private static List<BaseItem> SpawnItemList = new List<BaseItem>();

		public static UIManager uiManager;
		public static Transform blockContainerTr;

		private void Awake() {
			// The container transform is looked up once by object name and cached statically. If
			// no object named ItemContainer exists, this throws.
			if (!blockContainerTr) {
				// find my transform
				blockContainerTr = GameObject.Find("ItemContainer").transform;
			}
		}


		public static void AddItem(BaseItem item) {
			// ignore if already exist
			if (SpawnItemList.Contains(item)) {
				return;
			}

			SpawnItemList.Add(item);


			// attach item to item container object
			item.transform.parent = blockContainerTr;
		}


		public static void RemoveItem(BaseItem item) {
			// ignore if not exist
			if (!SpawnItemList.Contains(item)) {
				return;
			}

			SpawnItemList.Remove(item);
		}
	}
}
