/*
 * Runs the start menu. It fills in the player name and network fields, checks the server version,
 * animates a background of random blocks and colours, and launches server, client, tutorial or
 * single-player modes. Connection attempts go through OnProcessStart and OnProcessEnd: the first
 * locks the interactive controls and shows progress, the second unlocks them and shows any error.
 * Errors appear in ErrorMessage and clear themselves after ten seconds unless a new one replaces
 * them. The scene name picks the client mode: "TestStart" connects to a typed address and port,
 * and any other name uses the AWS path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

using Snart;
using UnityEngine.EventSystems;

namespace FIX.Zendano {
	public class StartSceneManager : MonoBehaviour {
		public InputField UserName;
		public InputField TargetAddr;
		public InputField TargetPort;
		public InputField BindPort;
		public TextMeshProUGUI UserNameText;
		public TextMeshProUGUI ConnectButtonText;
		public Text UserNamePlaceholderText;
		public Text ErrorMessage;
		public Image ProgressImage;
		public Image RegionImage;
		public Selectable[] Interactibles;

		public Color targetBGColor = Color.clear;
		public Image imgBG = null;
		public GameObject[] directingBlockPrefab;

		public Transform blockContainerTr;
		
		public GameObject Tutorial;

		public event Action OnProcessStart;
		public event Action<bool, string, Exception> OnProcessEnd;

		protected NetworkManagerController __networkManager;

		protected Coroutine __errMsgClearHandle;

		protected TimeSpan? __sceneSwitchPressStart;
		protected uint __sceneSwitchPressCnt;
		protected readonly uint __nbSceneSwitchPress = 5;
		protected readonly TimeSpan __sceneSwitchPressDuration = TimeSpan.FromSeconds(5);

		void Awake() {
			// Plain assignment inside the class replaces any handlers added earlier with these two
			// defaults.
			this.OnProcessStart = this.__onProcessStart;
			this.OnProcessEnd = this.__onProcessEnd;
			this.__setRegionImage();
			// Version handling
			if(DataManager.ServerVersion != null && DataManager.ServerVersion.Value != 6u) {
				string s = string.Format(DataManager.Locale.IDS_scene_Start_errOutdatedClient, 6u, DataManager.ServerVersion.Value);
				string url = ProgramConfig.GetStorePageURL();
				this.ErrorMessage.text = s;
				Debug.Log(s);
				if(!string.IsNullOrWhiteSpace(url)) {
					Application.OpenURL(url);
				}
			}
			DataManager.ServerVersion = null; // Ignore the effect of server version, since no connection established
			this.UserName.text = PlayerPrefs.GetString("FIX.Chanzio.PlayerName", "unnamed");

			if(this.UserNameText != null) {
				this.UserNameText.text = DataManager.Locale.IDS_scene_Start_userName;
			}
			if(this.ConnectButtonText != null) {
				this.ConnectButtonText.text = DataManager.Locale.IDS_scene_Start_connect;
			}
			if(this.UserNamePlaceholderText != null) {
				this.UserNamePlaceholderText.text = DataManager.Locale.IDS_scene_Start_userNamePlaceholder;
			}
		}

		void Start() {
			this.__networkManager = NetworkManagerController.Instance;
			if(this.TargetAddr) {
				this.TargetAddr.text = this.__networkManager.networkAddress;
			}
			if(this.TargetPort) {
				this.TargetPort.text = this.__networkManager.networkPort.ToString();
			}
			if(this.BindPort) {
				// The bind port field starts from the same networkPort as the target port.
				this.BindPort.text = this.__networkManager.networkPort.ToString();
			}
			
			this.MainSceneDirection();
			this.StartCoroutine(this.CoRandomBGColor());
			// Don't place an ad on port startup so AdManager doesn't yell about not being initialized
			if(AdManager.Singleton != null) {
				AdManager.Singleton.PlaceManagedAd(new StartSceneAdLayout());
			}
		}

		void Update() {
			// Each frame moves 3*deltaTime of the remaining distance toward the target, about 5%
			// at 60 fps, so colour changes fade in.
			this.imgBG.color = Color.Lerp(this.imgBG.color, this.targetBGColor, 3f * Time.deltaTime);
		}

		void OnEnable() {
			AppSettings.OnAWSRegionChange += this.__onRegionChange;
		}

		void OnDisable() {
			AppSettings.OnAWSRegionChange -= this.__onRegionChange;
		}

		void OnDestroy() {
			this.StopAllCoroutines();
		}

		public void OnBtnServerStart() {
			this.__networkManager.Init();
			// The server path stores an empty address. A bad port stops here, with its error
			// already shown.
			if(!this.__syncUIData(string.Empty, this.BindPort.text)) {
				return;
			}
			if(!this.__networkManager.StartServer()) {
				this.ShowErrorMessage("Failed to start as server!");
			}
		}

		public async void OnBtnConnect() {
			bool result = false;
			Exception exp = null;
			if(string.IsNullOrWhiteSpace(this.UserName.text)) {
				this.ShowErrorMessage(DataManager.Locale.IDS_scene_Start_errEmptyName);
				return;
			}
			// The name needs a non-blank character and at most 12 characters. Both checks run
			// before the controls are locked, so they need no OnProcessEnd.
			if(this.UserName.text.Length > 12) {
				this.ShowErrorMessage(DataManager.Locale.IDS_scene_Start_errNameLength);
				return;
			}
			this.OnProcessStart();
			this.__networkManager.Init();
			PlayerPrefs.SetString("FIX.Chanzio.PlayerName", this.UserName.text);
			try {
				if(this.gameObject.scene.name == "TestStart") { // Direct IP client mode
					if(!this.__syncUIData(this.TargetAddr.text, this.TargetPort.text)) {
						// The port's error stays shown as the process ends.
						this.OnProcessEnd(false, this.ErrorMessage.text, null);
						return;
					}
					result = await this.__networkManager.StartClientAsync();
				} else { // AWS client mode
					using CancellationTokenSource ct = new CancellationTokenSource(this.__networkManager.AWSOperationTimeout);
					// The token source above cancels after AWSOperationTimeout. It is disposed
					// when this else block ends, after the await.
					Task<bool> t = this.__networkManager.StartClientAWSAsync(ct.Token);
					result = await t;
				}
			} catch(Exception e) {
				exp = e;
				Debug.LogError(e);
			}
			string msg;
			if(!result) {
				// A false result with no exception is reported as "timeout"; otherwise the
				// exception's message fills the localized error.
				msg = string.Format(DataManager.Locale.IDS_scene_Start_errConnect, exp == null ? "timeout" : exp.Message);
			} else {
				msg = string.Empty;
			}
			this.OnProcessEnd(result, msg, exp);
		}
		
		public void OnRegionButton() {
			Utils.AddOneScene("ServiceRegionSelector");
		}
		
		public void OnHelpButton() {
			Utils.AddOneScene("Help");
		}

		public void OnBtnTutorial() {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			
			// The network manager object is destroyed before the other mode's scene loads.
			Destroy(this.__networkManager.gameObject);
			SceneManager.LoadSceneAsync("Tutorial");
		}

		protected void __setRegionImage() {
			var r = AppSettings.AWSRegion;
			Sprite regionIcon = null;
			if(r != null) {
				// An unmapped region leaves the image with no sprite; with no saved region, the
				// image stays as it is.
				DataManager.AmazonRegionIconMap.TryGetValue(r, out regionIcon);
				this.RegionImage.sprite = regionIcon;
			}
		}
		
		public virtual void OnBtnSingle() {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			
			Destroy(this.__networkManager.gameObject);
			SceneManager.LoadSceneAsync("Single");
		}
		
		public void OnAppSettings() {
			Utils.AddOneScene("Settings");
		}
		
		public void OnSceneSwitchButton() {
			// Works only in the editor or in debug builds. Five presses within five seconds of the
			// first swap between Start and TestStart. Press 1 records the time and a count of 1,
			// presses 2 to 5 raise the count, and the fifth switches scenes. A press after the
			// window restarts the count at 1.
			if(!Application.isEditor && !Debug.isDebugBuild) { return; }
			if(this.__sceneSwitchPressStart.HasValue && DataManager.Clock.Elapsed - this.__sceneSwitchPressStart.Value < this.__sceneSwitchPressDuration) {
				this.__sceneSwitchPressCnt++;
				if(this.__sceneSwitchPressCnt >= this.__nbSceneSwitchPress) {
					if(this.gameObject.scene.name == "TestStart") {
						SceneManager.LoadSceneAsync("Start");
					} else if(this.gameObject.scene.name == "Start") {
						SceneManager.LoadSceneAsync("TestStart");
					} else {
						Debug.LogError("Can't determine which scene to switch into!");
					}
					this.__sceneSwitchPressCnt = 0;
					this.__sceneSwitchPressStart = null;
				}
			} else {
				this.__sceneSwitchPressCnt = 1;
				this.__sceneSwitchPressStart = DataManager.Clock.Elapsed;
			}
		}

		/// <summary>
		/// False after showing the error of a port that is not a number from 0 to 65535.
		/// </summary>
		protected bool __syncUIData(string addr, string portStr) {
			try {
				// The port is parsed before anything is assigned, so a bad port leaves both fields
				// unchanged: "abc" gives FormatException and "70000" gives OverflowException.
				this.__networkManager.networkPort = ushort.Parse(portStr);
				this.__networkManager.networkAddress = addr.Trim();
				return true;
			} catch(Exception e) when(e is FormatException || e is OverflowException) {
				this.ShowErrorMessage("invalid port.", e);
				return false;
			}
		}

		private void MainSceneDirection() {
			for(int i = 0; i < 100; i++) {
				// Places 100 blocks, each from one of the first four prefabs (int Random.Range
				// excludes 4). Each sits in a 56 by 56 square around the origin at a random angle.
				Instantiate(this.directingBlockPrefab[UnityEngine.Random.Range(0, 4)], new Vector3(UnityEngine.Random.Range(-28f, 28f), UnityEngine.Random.Range(-28f, 28f), 0), Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)), this.blockContainerTr);
			}
		}
		
		private IEnumerator CoRandomBGColor() {
			while(true) {
				if(this.imgBG) {
					// Only the target changes here; Update fades toward it, and the alpha is
					// always 0.1.
					this.targetBGColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 0.1f);
				}
				yield return new WaitForSeconds(1f);
				if(!this) { yield break; } // Scene unloaded, lose self reference.
			}
		}

		protected void ShowErrorMessage(string msg, Exception exp = null) {
			// Stops the pending clear timer first, so an older timer can't wipe this newer message
			// early.
			this.ClearErrorMessage();
			this.ErrorMessage.text = msg;
			this.__errMsgClearHandle = this.StartCoroutine(Utils.MakeDelayedRun(() => {
				this.ErrorMessage.text = string.Empty;
			}, new WaitForSeconds(10f)));
		}

		protected void ClearErrorMessage() {
			if(this.__errMsgClearHandle != null) {
				this.StopCoroutine(this.__errMsgClearHandle);
				this.__errMsgClearHandle = null;
			}
			this.ErrorMessage.text = string.Empty;
		}

		protected void __onProcessStart() {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			if(this.ProgressImage != null) {
				this.ProgressImage.gameObject.SetActive(true);
			}
			this.ClearErrorMessage();
		}

		protected void __onProcessEnd(bool result, string msg, Exception exp) {
			ChanzioUtils.SetInteractible(this.Interactibles, true);
			if(this.ProgressImage != null) {
				this.ProgressImage.gameObject.SetActive(false);
			}
			if(!result) {
				this.ShowErrorMessage(msg, exp);
			}
		}

		protected void __onRegionChange(Amazon.RegionEndpoint r) {
			this.__setRegionImage();
		}
	}
}
