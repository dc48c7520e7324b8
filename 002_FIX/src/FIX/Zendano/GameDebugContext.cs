/*
 * Debug panel that sends developer actions to the server and shows the reply. OnEnable fills the
 * token field from DataManager and subscribes to the client message handler's debug response, and
 * OnDisable removes that same subscription, so the handler keeps no reference to a disabled panel.
 * Each button sends one DebugActionRequest carrying the typed token, a new GUID as request ID and
 * its own action code; the server's ResultCode is then written to Status.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using UnityEngine.Networking;

using System;

using Button = UnityEngine.UI.Button;


namespace FIX.Zendano {
	public class GameDebugContext : MonoBehaviour {
		public InputField DevToken;
		public Text Status;
		public Selectable[] Interactibles = new Selectable[0];

		private void OnEnable() {
			// Cleared on each enable so a result from an earlier session is not shown.
			Status.text = string.Empty;
			DevToken.text = DataManager.DevToken ?? string.Empty;

			var handler = NetworkManagerController.Instance.ClientNetMsgHandler;
			handler.OnDebugActionResponse += OnDebugActionResponse;
		}

		private void OnDisable() {
			var handler = NetworkManagerController.Instance.ClientNetMsgHandler;
			handler.OnDebugActionResponse -= OnDebugActionResponse;
		}

		protected void OnDebugActionResponse(NetMsg.DebugActionResponse msg) {
			Status.text = msg.ResultCode.ToString();
		}

		public void OnBtnClose() {
			// Controls are disabled first so no further request can be sent while the scene
			// unloads.
			ChanzioUtils.SetInteractible(Interactibles, false);
			SceneManager.UnloadSceneAsync("GameDebug");
		}

		public void OnBtnCheckDevToken() {
			// A fresh ID for every press, sent as the GUID's 16 bytes.
			var reqID = Guid.NewGuid();
			DataManager.networkLocalPlayer.connectionToServer.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest() {
				DevToken = this.DevToken.text,
				ReqID = reqID.ToByteArray(),
				ActionCode = NetMsg.DebugActionCode.VALIDATE_TOKEN
			});
		}

		public void OnBtnKill() {
			var reqID = Guid.NewGuid();
			DataManager.networkLocalPlayer.connectionToServer.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest() {
				DevToken = this.DevToken.text,
				ReqID = reqID.ToByteArray(),
				ActionCode = NetMsg.DebugActionCode.LOCAL_PLAYER_KILL
			});
		}

		public void OnBtnHeal() {
			var reqID = Guid.NewGuid();
			DataManager.networkLocalPlayer.connectionToServer.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest() {
				DevToken = this.DevToken.text,
				ReqID = reqID.ToByteArray(),
				ActionCode = NetMsg.DebugActionCode.LOCAL_PLAYER_HEAL
			});
		}

		public void OnBtnLevelUP() {
			var reqID = Guid.NewGuid();
			DataManager.networkLocalPlayer.connectionToServer.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest() {
				DevToken = this.DevToken.text,
				ReqID = reqID.ToByteArray(),
				ActionCode = NetMsg.DebugActionCode.LOCAL_PLAYER_LEVEL_UP
			});
		}

		public void OnBtnMaxLevelUP() {
			var reqID = Guid.NewGuid();
			DataManager.networkLocalPlayer.connectionToServer.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest() {
				DevToken = this.DevToken.text,
				ReqID = reqID.ToByteArray(),
				ActionCode = NetMsg.DebugActionCode.LOCAL_PLAYER_MAX_LEVEL_UP
			});
		}
	}
}
