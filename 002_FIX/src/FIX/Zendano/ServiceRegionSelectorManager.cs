/*
 * Lets the player choose the cloud region the game connects to, either from a dropdown or by
 * measuring network latency. Awake fills the dropdown and the parallel __list in the same pass
 * over the configuration map, so a dropdown index maps straight to a region; with no saved region
 * it starts auto-detection at once. OnOk and OnAutoDetect each end by saving a region to
 * AppSettings and unloading this scene.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Amazon;
using LitJson;

using Debug = UnityEngine.Debug;

namespace FIX.Zendano {
	public class ServiceRegionSelectorManager : MonoBehaviour {
		public Selectable[] Interactibles = new Selectable[] { };
		public Button AutoDetectButton;
		public Button OKButton;
		public Dropdown RegionDropdown;
		public GameObject ProgressImage;
		public Text TitleText;
		public Text AutodetectButtonText;
		public Text OKButtonText;
		public Text ErrorMessage;
		
		/// <summary>
		/// Regions in the same order as the dropdown options. OnOk indexes it with the dropdown's
		/// value, so the two must always be filled together.
		/// </summary>
		protected List<RegionEndpoint> __list;
		
		void Awake() {
			var options = new List<Dropdown.OptionData>();
			var currentRegion = AppSettings.AWSRegion;
			Sprite icon;
			this.__list = new List<RegionEndpoint>();
			foreach(var kv in ProgramConfig.AWS.ConfigMap) {
				if(!DataManager.AmazonRegionIconMap.TryGetValue(kv.Value.Region, out icon)) {
					icon = null;
				}
				options.Add(new Dropdown.OptionData(kv.Value.Region.DisplayName, icon));
				this.__list.Add(kv.Value.Region);
			}
			this.RegionDropdown.ClearOptions();
			this.RegionDropdown.AddOptions(options);
			// With no saved region yet, detection runs right away and saves its pick; otherwise
			// the saved region is preselected by its position in __list.
			if(currentRegion == null) {
				this.OnAutoDetect();
			} else {
				this.RegionDropdown.value = this.__list.IndexOf(currentRegion);
			}
			
			this.TitleText.text = DataManager.Locale.IDS_scene_ServiceRegionSelector_title;
			this.AutodetectButtonText.text = DataManager.Locale.IDS_scene_ServiceRegionSelector_autodetect;
			this.OKButtonText.text = DataManager.Locale.IDS_common_dialogue_ok;
		}
		
		public void OnOk() {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			AppSettings.SetAWSRegion(this.__list[this.RegionDropdown.value]);
			SceneManager.UnloadSceneAsync(this.gameObject.scene);
		}
		
		/// <summary>
		/// Per-region ping state: the one address chosen for the region's domain, the last measured
		/// time and the Ping currently running.
		/// </summary>
		protected class __PingData {
			public string Addr;
			// -1 until a ping of the region finishes.
			public double Ping = -1;
			
			public Ping WorkUnit;
		}
		public async void OnAutoDetect() {
			const int NB_PING_TEST_CYCLE = 5;
			var timeoutDuration = TimeSpan.FromSeconds(5);
			var pingTestDuration = TimeSpan.FromSeconds(1);
			var hosts = new Dictionary<RegionEndpoint, Task<IPHostEntry>>();
			foreach(var kv in ProgramConfig.AWS.ConfigMap) {
				// All lookups start before any is awaited, so the DNS queries for the regions run
				// concurrently.
				hosts.Add(kv.Key, Dns.GetHostEntryAsync(kv.Value.Domain));
			}
			var ipMap = new Dictionary<RegionEndpoint, __PingData>(RegionEndpoint.EnumerableAllRegions.Count());
			foreach(var kv in hosts) {
				try {
					foreach(var host in await Task.WhenAll(kv.Value)) {
						foreach(var addr in host.AddressList) {
							if(addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
								// Only the first IPv4 or IPv6 address of a host is kept. A failed
								// lookup, or a host with no such address, leaves the region out of
								// ipMap, so it can't be chosen.
								ipMap.Add(kv.Key, new __PingData { Addr = addr.ToString() });
								break;
							}
						}
					}
				} catch(Exception e) {
					Debug.LogErrorFormat(
						ErrorUtils.CreateMessage(
							Locale.Fetch(() => DataManager.Locale.IDS_debug_error_button_ServiceRegion_autodetectFailed),
							$"host = '{kv.ToString()}'"
						)
					);
					Debug.LogError(e);
				}
			}
			var stopwatch = new Stopwatch();
			// Each cycle pings every region, polls until all finish or 5 s pass, then waits 1 s
			// before the next.
			for(int cycle = 0; cycle < NB_PING_TEST_CYCLE; cycle++) {
				var list = new List<__PingData>(ipMap.Values);
				stopwatch.Restart();
				foreach(var workUnit in list) {
					workUnit.WorkUnit = new Ping(workUnit.Addr);
				}
				do {
					if(stopwatch.Elapsed < timeoutDuration) {
						list.RemoveAll((__PingData p) => {
							// A region that doesn't finish in this cycle keeps the value from an
							// earlier cycle, so the final figure comes from the last cycle in
							// which that region answered.
							if(p.WorkUnit.isDone) { p.Ping = p.WorkUnit.time; }
							return p.WorkUnit.isDone;
						});
					} else { // timeout
						break; // clean up remaining work when timeout
					}
				} while(list.Count > 0);
				foreach(var workUnit in list) {
					// Pings still running at the timeout are destroyed before the next cycle
					// creates new ones.
					workUnit.WorkUnit.DestroyPing();
				}
				foreach(var kv in ipMap) {
					Debug.LogFormat($"{kv.Key.DisplayName}: {kv.Value.Ping}, successful: {(kv.Value.Ping >= 0).ToString()}");
				}
				await Task.Delay(pingTestDuration);
			}
			// Find closest one
			RegionEndpoint closestRegion = null;
			double? minPing = null;
			foreach(var kv in ipMap) {
				// Picks the smallest Ping value of the regions that answered; with none,
				// closestRegion stays null.
				if(kv.Value.Ping >= 0 && (!minPing.HasValue || minPing.Value > kv.Value.Ping)) {
					closestRegion = kv.Key;
					minPing = kv.Value.Ping;
				}
			}
			Debug.LogFormat($"Detected closest region: {closestRegion?.ToString()}");
			if(closestRegion == null) {
				Debug.LogError(
					ErrorUtils.CreateMessage(
						Locale.Get(() => DataManager.Locale.IDS_debug_error_button_ServiceRegion_autodetectFailed_listAware),
						$"host list length = {(hosts == null ? "null" : hosts.Count.ToString())}"
					)
				);
				// When no region answered, USWest2 is saved so a region is still set.
				AppSettings.SetAWSRegion(RegionEndpoint.USWest2);
			} else {
				AppSettings.SetAWSRegion(closestRegion);
			}
			SceneManager.UnloadSceneAsync(this.gameObject.scene);
		}
	}
}
