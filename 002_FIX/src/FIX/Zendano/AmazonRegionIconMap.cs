/*
 * Asset holding one sprite for each of three regions, created from the Zendano Assets menu.
 */
using UnityEngine;

namespace FIX.Zendano {
	[CreateAssetMenu(fileName="AmazonRegionIconMap", menuName = "Zendano Assets/AmazonRegionIconMap")]
	public class AmazonRegionIconMap: ScriptableObject {
		public Sprite RepublicOfKorea;
		public Sprite USA;
		public Sprite Europe;
	}
}
