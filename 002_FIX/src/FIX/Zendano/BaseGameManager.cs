/*
 * Runs the arena on the server or in offline play: on start it fills the world with blocks, items
 * and AI bots, then repeating coroutines keep topping each population up while death and use
 * events from spawned objects lower the live counts. Spawn positions come from FindRandomSpawnPos,
 * which scans a grid of square sections centered on the origin and picks a random point inside the
 * section holding the fewest colliders on the given layer. In networked games it also ranks living
 * players every ScoreboardUpdateInterval seconds and sends each handshaken connection the top
 * entries plus that connection's own place. Players join and leave through AddPlayer and
 * RemovePlayer, which raise EventAddPlayer and EventRemovePlayer, and dead players come back
 * through PlayerRespawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
	/// <summary>
	/// Holds a static Instance that Awake assigns; a networked client's copy returns from Awake
	/// before assigning it.
	/// </summary>
	public class BaseGameManager : MonoBehaviour {
		/// <summary>
		/// Per-player scratch record built on each scoreboard pass: Place is 1 plus the number of
		/// living players with a strictly higher score, and RankIndex is the player's row in the
		/// sent board, left at -1 when the player is off the board or is not a network client.
		/// </summary>
		protected class __ScoreboardTempData {
			public int RankIndex = -1;
			public int Place = -1;
		}

		/// <summary>
		/// Target live block count that CoBlockSpawnProcess refills toward; Awake may overwrite
		/// this and the other spawn counts from ProgramConfig.
		/// </summary>
		[Sirenix.OdinInspector.TitleAttribute("Block")]
		public int totalBlockSpawnCnt = 300;
		/// <summary>
		/// Number of blocks spawned at once in Start, before the refill coroutine takes over.
		/// </summary>
		public int preBlockSpawnCnt = 250;
		public float blockSpawnDelay = 0.1f;

		[Sirenix.OdinInspector.TitleAttribute("Item")]
		public int totalItemSpawnCnt = 25;
		public int preItemSpawnCnt = 15;
		public float itemSpawnDelay = 0.1f;

		[Sirenix.OdinInspector.TitleAttribute("AI Bot")]
		public int totalAIBotSpawnCnt = 10;
		public int preAIBotSpawnCnt = 250;
		public float AIBotSpawnDelay = 0.1f;

		/// <summary>
		/// Seconds between scoreboard sends; ScoreboardSize caps the entries sent and
		/// NumberOfTopRankers caps how many leading players get TopRanker set.
		/// </summary>
		public float ScoreboardUpdateInterval = 0.3f;
		public uint ScoreboardSize = 6;
		public uint NumberOfTopRankers = 3;

		private static BaseGameManager instance;
		public static BaseGameManager Instance => instance;

		public GameObject basePlayerPrefab;
		public LayerMask playerMask;

		/// <summary>
		/// Live block count, raised in SpawnRandomBlock and lowered in OnDeadBlock; the refill
		/// coroutine compares it with totalBlockSpawnCnt.
		/// </summary>
		[Sirenix.OdinInspector.ReadOnlyAttribute] public int curBlockSpawnCnt;
		public GameObject[] arrBlockPrefab;
		public LayerMask blockMask;

		[Sirenix.OdinInspector.ReadOnlyAttribute] public int curItemSpawnCnt;
		public GameObject[] arrItemPrefab;
		public LayerMask itemMask;

		/// <summary>
		/// Raised per spawned bot and lowered on bot death, but CoAIBotSpawnProcess overwrites it
		/// with playerList.Count before each check.
		/// </summary>
		[Sirenix.OdinInspector.ReadOnlyAttribute] public int curAIBotSpawnCnt;
		public GameObject aiBotPrefab;
		public LayerMask aiBotMask;

        [Sirenix.OdinInspector.TitleAttribute("ETC")]
        public GameObject itemExperiencePointPrefab;

		public AsyncDataManager asyncDataManager;

		public Transform playerSpawnPosition;

		/// <summary>
		/// SpawnBlocksInRange, SpawnItemsInRange and SpawnAIBotInRange add here; the matching death
		/// and use handlers remove.
		/// </summary>
		private List<BaseBlock> blockList = new List<BaseBlock>();
		private List<BaseItem> itemList = new List<BaseItem>();
		private List<BaseAIBot> aiBotList = new List<BaseAIBot>();
		private List<BasePlayer> playerList = new List<BasePlayer>();
		public List<BasePlayer> PlayerList => this.playerList;

		public event System.Action<BasePlayer> EventAddPlayer;
		public event System.Action<BasePlayer> EventRemovePlayer;

		/// <summary>
		/// Per-type spawn tallies used to pick the least-spawned block shape or item type; a tally
		/// goes up on pick and down when that object dies or is used.
		/// </summary>
		private Dictionary<EShapeType, int> spawnShapeCntMap;
		private Dictionary<EItemType, int> spawnItemCntMap;

		/// <summary>
		/// Loaded only on the server; while null, GenerateBotName returns its fallback.
		/// </summary>
		protected BotNames __botNames;

		private CameraCtrl cameraCtrl;
		public CameraCtrl CameraCtrl => this.cameraCtrl;

		/// <summary>
		/// Shared buffer for the overlap queries; its 50 slots cap any section's counted colliders
		/// at 50.
		/// </summary>
		private Collider2D[] hits = new Collider2D[50];
		/// <summary>
		/// Static, so battle codes keep rising across manager instances in the same process,
		/// starting at 1000.
		/// </summary>
		private static int currentBattleCode = 1000;

		/// <summary>
		/// Collider counts per section, indexed [row][col] and rewritten on every
		/// FindRandomSpawnPos call. With the defaults, 7 by 7 sections of 30 units span -105 to 105
		/// on each axis.
		/// </summary>
		private int[][] arrSectionObjectCnt;
		public int sectionRow = 7;
		public int sectionCol = 7;
		public float sectionScale = 30f;	

		// Use this for initialization
		private void Awake() {
			// Clients leave spawning and scoring to the server's manager, so they skip all setup,
			// including the Instance assignment.
			if (NetworkManager.singleton && NetworkManagerController.IsClient) {
				// if this is a client and this manager is on a network object,
				// we don't want to initialize this GameObject
				return;
			}

			// Destroy duplicated game manager.
			if(instance != null) Destroy(instance);
			instance = this;

			spawnShapeCntMap = new Dictionary<EShapeType, int>();
			spawnItemCntMap = new Dictionary<EItemType, int>();

			// Shape tallies always get keys 0 to 3, whatever the length of arrBlockPrefab; item
			// tallies get one key per item prefab.
			for (int i = 0; i < 4; ++i)
				spawnShapeCntMap.Add((EShapeType)i, 0);
			for (int i = 0; i < arrItemPrefab.Length; ++i)
				spawnItemCntMap.Add((EItemType)i, 0);

			// Sized from sectionRow and sectionCol here, so changing either after Awake would make
			// FindRandomSpawnPos index outside this grid.
			arrSectionObjectCnt = new int[sectionRow][];
			for (int c = 0; c < arrSectionObjectCnt.Length; ++c) {
				arrSectionObjectCnt[c] = new int[sectionCol];
			}

			// Empty handlers keep both events non-null, so AddPlayer and RemovePlayer can invoke
			// them without a null check.
			EventAddPlayer += (p) => { };
			EventRemovePlayer += (p) => { };

			// With no NetworkManager at all the scene runs offline: a local player is created at
			// the origin and stored as DataManager.mainShapeObject.
			if (!NetworkManager.singleton) {
				// for when object has been placed in the Scene window,
				// and presses the play button but doesn't have network components yet
				BasePlayer localPlayer = Instantiate(basePlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<BasePlayer>();
				localPlayer.isLocalPlayer = true;
				DataManager.mainShapeObject = localPlayer;
			}
			else if (NetworkManagerController.IsServer) {
				// load bot names
				try {
					// If the asset is missing the Names access throws, and the catch leaves
					// __botNames null.
					__botNames = Resources.Load<BotNames>("BotNames");
					Snart.RuntimeAssert.NotNull(__botNames.Names);
				}
				catch (System.Exception e) {
					Debug.LogWarning(string.Format("Failed to load bot names!{0}{1}", System.Environment.NewLine, e.ToString()));
					__botNames = null;
				}
			}

			// Config values override the Inspector counts and are cast to int.
			if (ProgramConfig.Singleton.BlockSpawnInfo.HasValue) {
				this.preBlockSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.InitialBlocks;
				this.totalBlockSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.TotalBlocks;
				this.preItemSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.InitialItems;
				this.totalItemSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.TotalItems;
				this.preAIBotSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.InitialAIs;
				this.totalAIBotSpawnCnt = (int)ProgramConfig.Singleton.BlockSpawnInfo.Value.TotalAIs;
			}
		}

		/// <summary>
		/// Runs after Awake, so the tally maps and section grid already exist before the first
		/// spawn.
		/// </summary>
		public void Start() {
			// Looked up before the client check, so clients still get CameraCtrl.
			cameraCtrl = FindObjectOfType<CameraCtrl>();

			// As in Awake, a network client's manager has no world to fill.
			if (NetworkManager.singleton && NetworkManagerController.IsClient) {
				return;
			}

			if (NetworkManagerController.IsServer) {
				// The server views the arena through a wide orthographic camera placed at z = -20.
				this.CameraCtrl.mainCam.transform.position = new Vector3(0, 0, -20);
				this.CameraCtrl.mainCam.orthographicSize = 90f;
			}

			// The initial fill happens synchronously; the coroutines started below refill toward
			// the totals.
			SpawnBlocksInRange(preBlockSpawnCnt);
			SpawnItemsInRange(preItemSpawnCnt);
			SpawnAIBotInRange(preAIBotSpawnCnt);

			StartCoroutine(CoBlockSpawnProcess());
			StartCoroutine(CoItemSpawnProcess());
			StartCoroutine(CoAIBotSpawnProcess());

			// The scoreboard is sent only in networked games, since offline play has no
			// connections.
			if (NetworkManager.singleton) {
				StartCoroutine(CoScoreboardUpdate());
			}
		}

		IEnumerator CoBlockSpawnProcess() {
			while (true) {
				yield return new WaitForSeconds(blockSpawnDelay);
				if (curBlockSpawnCnt < totalBlockSpawnCnt) {
					// Bursts shrink as the population grows, by integer division: total 300 with
					// 250 live gives (300 / 250) * 5 = 5, with 100 live it gives 15, and zero live
					// gives 1, which also avoids dividing by zero.
					var spawnCnt = curBlockSpawnCnt == 0 ? 1 : (totalBlockSpawnCnt / curBlockSpawnCnt) * 5;
					for (int i = 0; i < spawnCnt; ++i) {
						// Rechecked per spawn so a burst never pushes the count past the total.
						if (curBlockSpawnCnt >= totalBlockSpawnCnt) break;
						var block = SpawnRandomBlock(FindRandomSpawnPos(blockMask));
						if (block == null) Debug.Log("Null Spawn");
					}
				}			
			}
		}

		IEnumerator CoItemSpawnProcess() {
			while (true) {
				yield return new WaitForSeconds(itemSpawnDelay);
				if (curItemSpawnCnt < totalItemSpawnCnt) {
                    // Same scheme as blocks with a factor of 2: total 25 with 10 live gives (25 /
                    // 10) * 2 = 4.
                    var spawnCnt = curItemSpawnCnt == 0 ? 1 : ( totalItemSpawnCnt / curItemSpawnCnt ) * 2;
					for (int i = 0; i < spawnCnt; ++i) {
						if (curItemSpawnCnt >= totalItemSpawnCnt) break;
						var item = SpawnRandomItem(FindRandomSpawnPos(itemMask));
						if (item == null) Debug.Log("Null Spawn");
                    }
				}
			}
		}

		IEnumerator CoAIBotSpawnProcess() {
			while (true) {
                yield return new WaitForSeconds(AIBotSpawnDelay);
                // The check uses playerList.Count, so only objects registered through AddPlayer
                // count toward totalAIBotSpawnCnt.
                curAIBotSpawnCnt = playerList.Count;
                if (curAIBotSpawnCnt < totalAIBotSpawnCnt) {
                    // With total 10 and 4 registered players, 10 / 4 = 2 bots spawn this pass.
                    int spawnCnt = curAIBotSpawnCnt == 0
                        ? 1
                        : (totalAIBotSpawnCnt / curAIBotSpawnCnt);
                    for (int i = 0; i < spawnCnt; ++i) {
						var aiBot = SpawnRandomAIBot(FindRandomSpawnPos(aiBotMask));
						if (aiBot == null) Debug.Log("Null Spawn");
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every list and map from playerList on each tick; dead players get no place,
		/// rank or board entry but still count in OnlinePlayers.
		/// </summary>
		IEnumerator CoScoreboardUpdate() {
			PlayerScoreComparer comparer = new PlayerScoreComparer();

			while (true) {
				yield return new WaitForSeconds(ScoreboardUpdateInterval);

				List<ScoreData> scoreboard_data = new List<ScoreData>((int)ScoreboardSize);
				List<BasePlayer> sorted_players = new List<BasePlayer>(playerList.Count);
				Dictionary<BasePlayer, __ScoreboardTempData> tmp_map = new Dictionary<BasePlayer, __ScoreboardTempData>(playerList.Count);
				Dictionary<NetworkConnection, BasePlayer> conn_player_map = new Dictionary<NetworkConnection, BasePlayer>(playerList.Count);
				__ScoreboardTempData tmp_data;

				// (1) Set place and rank index of the players.
				foreach (BasePlayer player in playerList) {
					if (player.IsDead) continue;

					tmp_data = new __ScoreboardTempData();
					// Ties share a place: scores 50, 40, 40, 10 give places 1, 2, 2, 4.
					tmp_data.Place = 1;

					foreach (BasePlayer x in playerList) {
						if (x == player || x.IsDead) continue;

						if (player.rewardData.Score < x.rewardData.Score) {
							++tmp_data.Place;
						}
					}

					tmp_map.Add(player, tmp_data);
				}

				// (2) Sort the players by score.
				//		Also set top rankers.
				foreach (BasePlayer player in playerList) {
					// Flags are cleared for every player, dead ones included, so nobody keeps a
					// ranker flag from an earlier tick.
					player.FirstRanker = false;
					player.TopRanker = false;

					if (player.IsDead) continue;
					sorted_players.Add(player);
					// Maps each network client's connection back to its player for the
					// per-connection send in step 4.
					if (player.IsClientOverNetwork) conn_player_map.Add(player.networkPlayer.connectionToClient, player);
				}
				sorted_players.Sort(comparer);

				// If there is at least one player then the first rank player should be exist.
				if (0 < sorted_players.Count) sorted_players[0].FirstRanker = true;

				// Stops at NumberOfTopRankers or at the number of living players, whichever is
				// smaller.
				for (int i = 0; i < NumberOfTopRankers && i < sorted_players.Count; ++i) {
					sorted_players[i].TopRanker = true;
				}

				// (3) Make scoreboard data.
				for (int i = 0; i < sorted_players.Count && i < ScoreboardSize; ++i) {
					var player = sorted_players[i];
					tmp_data = tmp_map[player];

					ScoreData data = new ScoreData();
					data.DisplayName = player.UserName;
					data.Level = player.experience.Level;
					data.Score = player.rewardData.Score;
					data.Place = tmp_data.Place;

					bool dup_name = false;
					// Name clashes are checked only among entries on the board, so a name shared
					// with someone off the board shows no code.
					for (int j = 0; j < sorted_players.Count && j < ScoreboardSize; ++j) {
						if (i == j) continue;
						if (player.UserName == sorted_players[j].UserName) {
							dup_name = true;
							break;
						}
					}

					// If the player name is duplicated with other players, then display the battle code.
					// Else, display empty string.
					if (dup_name) {
						data.DisplayCode = player.BattleCode;
					}
					else {
						data.DisplayCode = -1;	// Empty
					}

					scoreboard_data.Add(data);
					// RankIndex is kept only for network clients, since only they are looked up by
					// connection when sending.
					if (player.IsClientOverNetwork) {
						tmp_data.RankIndex = i;
					}
				}

				// (4) Send the scoreboard data to clients.
				NetMsg.ScoreboardMessage net_msg = new NetMsg.ScoreboardMessage();
				// Counts every registered player, dead ones included.
				net_msg.OnlinePlayers = (uint)playerList.Count;
				net_msg.RankArray = scoreboard_data.ToArray();

				var connections = NetworkServer.connections;
				foreach (NetworkConnection conn in connections) {
					// Connections without a completed handshake get nothing.
					if (conn == null || !NetworkManagerController.Instance.GetClientState(conn).Handshake) continue;

					BasePlayer player;
					// The one message object is reused, so YourPlace and YourRankIndex are
					// overwritten for each connection before its send.
					if (conn_player_map.TryGetValue(conn, out player) &&
						tmp_map.TryGetValue(player, out tmp_data)) {
						net_msg.YourPlace = tmp_data.Place;
						net_msg.YourRankIndex = tmp_data.RankIndex;
					}
					else {
						// If the player is not exist in the server
						//	just set -1 to the variables.
						net_msg.YourPlace = -1;
						net_msg.YourRankIndex = -1;
					}

					try {
						// Sent on channel 2 under the NetMsg.ScoreboardData message id.
						conn.SendByChannel(NetMsg.ScoreboardData, net_msg, 2);
					}
					catch (System.Exception ) {
						// Exception arises if the network connection is disconnected abruptly,
						//	ignore this.
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Stops the spawn and scoreboard loops and drops event subscribers; playerList is left as
		/// it is.
		/// </summary>
		void OnDestroy() {
			StopAllCoroutines();
			EventAddPlayer = null;
			EventRemovePlayer = null;
			blockList.Clear();
			blockList = null;
			itemList.Clear();
			itemList = null;
			aiBotList.Clear();
			aiBotList = null;
		}

		public int GetBattleCode() {
			// Post-increment: the first call returns 1000, the next 1001.
			return currentBattleCode++;
		}

		public void AddPlayer(BasePlayer player) {
			playerList.Add(player);

			EventAddPlayer(player);

			// Hooks OnShowReward to the player's death so a summary is shown when the player dies.
			player.EventDead += this.OnShowReward;
		}

		public void RemovePlayer(BasePlayer player) {
			// Assigning null removes every handler on EventDead, OnShowReward included, before the
			// player leaves the list.
			player.EventDead = null;

			playerList.Remove(player);

			EventRemovePlayer(player);
		}


		void SpawnBlocksInRange(int cnt) {
			for(int i = 0; i < cnt; ++i) {
				var block = SpawnRandomBlock(FindRandomSpawnPos(blockMask));
				// The check skips any spawn whose prefab lacked a BaseBlock, because GetComponent
				// then returns null.
				if (block) blockList.Add(block);
			}
		}

		void SpawnItemsInRange(int cnt) {
			for (int i = 0; i < cnt; ++i) {
				var item = SpawnRandomItem(FindRandomSpawnPos(itemMask));
				if (item) itemList.Add(item);
			}
		}

		void SpawnAIBotInRange(int cnt) {
			int levelRand;
			int botRank = 30;
			// Bot score is the accumulated experience divided by a large block's exp value, times
			// botRank, plus noise. For example, 3000 exp with a divisor of 100 gives 30 * 30 =
			// 900, plus 0 to 499.
			int defaultExp = DataManager.R.arrDieExpPoint[(int)EScaleType.Large];
			for (int i = 0; i < cnt; ++i) {
				var aiBot = SpawnRandomAIBot(FindRandomSpawnPos(aiBotMask));
				if (aiBot) {
					aiBotList.Add(aiBot);
					// The first five bots get levels 25 to 34, the next 25 get 10 to 24 and the
					// rest 0 to 14; integer Random.Range excludes its upper bound.
					if (i < 5) {
						levelRand = Random.Range(25, 35);
					} else if (i < 30) {
						levelRand = Random.Range(10, 25);
					} else {
						levelRand = Random.Range(0, 15);
					}
					int playerExp = 0;
					// Sums LevelUpExp for every level below levelRand, so arrExperienceInfo needs
					// at least 34 entries.
					for (int j = 0; j < levelRand; j++) {
						playerExp += DataManager.arrExperienceInfo[j].LevelUpExp;
					}
					aiBot.experience.AddExp(playerExp);
					aiBot.AddScore((playerExp / defaultExp) * botRank + Random.Range(0, 500));
				}
			}
		}

		/// <summary>
		/// Runs one overlap query per section on every call, 49 with the defaults.
		/// </summary>
		public Vector2 FindRandomSpawnPos(LayerMask mask) {
			Vector2 pos;
			int rowExtent = sectionRow / 2;
			int colExtent = sectionCol / 2;
			// Section centers run from -extent to +extent times sectionScale, which is -90 to 90
			// with the defaults; x follows columns and y follows rows.
			for (int r = -rowExtent; r <= rowExtent; r++) {
                for (int c = -colExtent; c <= colExtent; c++) {
					pos = new Vector2(c * sectionScale, r * sectionScale);
					Physics2D.OverlapBoxNonAlloc(pos, Vector2.one * sectionScale, 0, hits, mask);
					

					int resultCnt = 0;
					// Physics2D.OverlapBoxNonAlloc fills hits from index 0 and does not clear
					// stale slots past its result count, so the first null slot is read as the
					// count. The slots before it are then nulled so the next section's query
					// starts from an empty buffer. If all 50 slots are filled, the count is 50
					// and the whole buffer is cleared.
					for (int i = 0; i <= hits.Length; ++i) {
						if (i == hits.Length || hits[i] == null) {
							for (int j = i - 1; j >= 0; --j) {
								hits[j] = null;
							}

							resultCnt = i;
							break;
						}
					}
					
					// Adding the extent shifts offsets -3 to 3 to grid indices 0 to 6.
					arrSectionObjectCnt[r + sectionRow/2][c + sectionCol/2] = resultCnt;
				}
			}

			int answerX = 0;
			int answerY = 0;
			// The strict comparison keeps the first minimum in row-major order, so ties go to the
			// lowest row, then the lowest column; counts never exceed 50, so 10000 always starts
			// above them.
			int min = 10000;
			for (int r = 0; r < sectionRow; r++) {
				for (int c = 0; c < sectionCol; c++) {
					if(min > arrSectionObjectCnt[r][c]) {
						min = Mathf.Min(arrSectionObjectCnt[r][c], min);
						answerX = c;
						answerY = r;
					}		
				}
			}
			// Converts grid indices back to centered offsets before scaling.
			answerX -= sectionCol/2;
			answerY -= sectionRow/2;

			// Picks a uniform point inside the chosen section: column offset 2 with scale 30 gives
			// x between 45 and 75.
			float randX = Random.Range(answerX * sectionScale - sectionScale * 0.5f, answerX * sectionScale + sectionScale * 0.5f);
			float randY = Random.Range(answerY * sectionScale - sectionScale * 0.5f, answerY * sectionScale + sectionScale * 0.5f);
			// Built as a Vector3 with z = 0 and converted implicitly to the Vector2 return type.
			return new Vector3(randX, randY);
		}

		/// <summary>
		/// Frees the slot for the refill coroutine and lowers the shape tally so shape balancing
		/// sees the loss.
		/// </summary>
		void OnDeadBlock(BaseBlock block) {
			blockList.Remove(block);
			--curBlockSpawnCnt;
			spawnShapeCntMap[block.ShapeType]--;
		}

		void OnUseItem(BaseItem item) {
			itemList.Remove(item);
			--curItemSpawnCnt;
			spawnItemCntMap[item.itemType]--;
		}

		/// <summary>
		/// Only a BaseAIBot sender is counted; other blocks are ignored.
		/// </summary>
		void OnDeadAIBot(BaseBlock bot) {
			var aiBot = bot as BaseAIBot;
			if (aiBot) {
				aiBotList.Remove(aiBot);
				--curAIBotSpawnCnt;
			}
		}

		void OnShowReward(BaseBlock block) {
			var p = block as BasePlayer;
			if (p) {
				// Remote clients get the summary through a call targeted at their own connection;
				// only an offline local player shows it directly, and any other player gets
				// nothing.
				if (p.IsClientOverNetwork) p.networkPlayer.TargetShowReward(p.networkPlayer.connectionToClient, p.GetPlaySummary());
				else if (!NetworkManager.singleton && p.isLocalPlayer) p.ShowReward(p.GetPlaySummary());
			}
		}

		/// <summary>
		/// Does nothing unless the block belongs to a player in the Dead state.
		/// </summary>
		public void PlayerRespawn(BaseBlock block) {
			StartCoroutine(CoPlayerRespawn(block));
		}

		/// <summary>
		/// After the call: 0.3 s to reset, 0.5 s to reposition, 1 s before pushing neighbors away,
		/// then 0.5 s before the player counts as alive, about 2.3 s in all.
		/// </summary>
		IEnumerator CoPlayerRespawn(BaseBlock block) {
			var player = block.GetComponentInParent<BasePlayer>();
			if (player && player.PlayerState == EPlayerState.Dead) {
				// Leaving Dead at once means a second PlayerRespawn during the waits no longer
				// matches and does nothing.
				player.PlayerState = EPlayerState.Prepare;
				yield return new WaitForSeconds(0.3f);
				player.Init();
				player.experience.Init();
				yield return new WaitForSeconds(0.5f);
				if (NetworkManager.singleton) {
					// In networked games the new position goes out through an RPC rather than
					// being set here.
					player.networkPlayer.RpcSetPlayerPosition(this.FindRandomSpawnPos(this.playerMask));
				} else {
					player.transform.position =  this.FindRandomSpawnPos(this.playerMask);
				}
				yield return new WaitForSeconds(1);
				// Rechecked because the player object may have been destroyed during the waits.
				if (player) {
					// Colliders within radius 6 on the Block and Player layers get an impulse of 3
					// pointing away from the spawn point.
					Collider2D[] hits = Physics2D.OverlapCircleAll(player.transform.position, 6, LayerMask.GetMask("Block", "Player"));
					foreach (var hit in hits) {
						if (hit != null) {
							hit.attachedRigidbody
								.AddForce((Vector2) ((hit.transform.position - player.transform.position).normalized *
								          3), ForceMode2D.Impulse);
						}
					}
					player.VisibleRange = player.DefaultVisibleRange;
					player.SpawnParticle((int)EParticleType.Appear, player.transform.position);
					// Integer Random.Range gives shapes 0 to 2.
					player.ShapeType = (EShapeType)Random.Range(0, 3);
					yield return new WaitForSeconds(0.5f);
					// Cleared only after the appear delay, so the scoreboard skips the player
					// until then.
					player.IsDead = false;
					player.PlayerState = EPlayerState.Idle;
                    if (NetworkManager.singleton) {
                        player.networkPlayer.RpcRespawned();
                    } else {
                        player.Respawned();
                    }
                    player.DOChangeScale(player.GetScaleByType(player.ScaleType));
					
				}
			}
		}

		BaseBlock SpawnRandomBlock(Vector3 pos) {
			var shapeType = GetSmallestBlockShape();

			// The chosen shape indexes arrBlockPrefab, so prefab order must match EShapeType
			// values; rotation is a random angle about z.
			BaseBlock newBlock = Instantiate(arrBlockPrefab[(int)shapeType], pos, Quaternion.Euler(new Vector3(0, 0, Random.Range(0, 360f)))).GetComponent<BaseBlock>();
			newBlock.EventDead += OnDeadBlock;
			ChoiceRandomBlock(newBlock);

			++curBlockSpawnCnt;

			return newBlock;
		}


		BaseItem SpawnRandomItem(Vector3 pos) {
			EItemType itemType = GetSmallestItem();

			// Items use the same index rule as blocks, with EItemType values matching
			// arrItemPrefab order.
			BaseItem newItem = Instantiate(arrItemPrefab[(int)itemType], pos, Quaternion.identity).GetComponent<BaseItem>();
			newItem.EventUseItem += OnUseItem;

			++curItemSpawnCnt;

			return newItem;
		}

		BaseAIBot SpawnRandomAIBot(Vector3 pos) {
			BaseAIBot newAIBot = Instantiate(aiBotPrefab, pos, Quaternion.identity).GetComponent<BaseAIBot>();
			// The bot count rises here and OnDeadAIBot lowers it.
			newAIBot.EventDead += OnDeadAIBot;

			++curAIBotSpawnCnt;

			return newAIBot;
		}

		EShapeType GetSmallestBlockShape() {
			// Starts from a random shape and switches to any shape with a strictly lower tally.
			// With tallies 3, 1, 1, 2 a start of 2 stays at 2, while a start of 0 ends at 1.
			EShapeType smallestShape = (EShapeType)Random.Range(0, arrBlockPrefab.Length);
			int cnt = spawnShapeCntMap[smallestShape];
			int totalCnt = 0;

			for (int i = 0; i < arrBlockPrefab.Length; ++i) {
				totalCnt += spawnShapeCntMap[(EShapeType)i];

				if (cnt > spawnShapeCntMap[(EShapeType)i]) {
					cnt = spawnShapeCntMap[(EShapeType)i];
					smallestShape = (EShapeType)i;
				}
			}

			// The pick is counted here, before the block is instantiated.
			spawnShapeCntMap[smallestShape]++;
			return smallestShape;
		}

		EItemType GetSmallestItem() {
			// Same least-spawned selection as for block shapes, over item types.
			EItemType smallestItemType = (EItemType)Random.Range(0, arrItemPrefab.Length);
			int cnt = spawnItemCntMap[smallestItemType];
			int totalCnt = 0;

			for (int i = 0; i < arrItemPrefab.Length; ++i) {
				totalCnt += spawnItemCntMap[(EItemType)i];

				if (cnt > spawnItemCntMap[(EItemType)i]) {
					cnt = spawnItemCntMap[(EItemType)i];
					smallestItemType = (EItemType)i;
				}
			}

			spawnItemCntMap[smallestItemType]++;
			return smallestItemType;
		}

		public void ChoiceRandomBlock(BaseBlock block) {
			// Integer Random.Range gives scale types 0 to 2, and the tween moves toward that
			// type's size.
			block.ScaleType = (EScaleType)Random.Range(0, 3);
			block.DOChangeScale(block.GetScaleByType(block.ScaleType));
		}

        /// <summary>
        /// 전체 경험치 포인트(exp) / 분할 갯수(cnt) = 분할된 경험치 포인트
        /// </summary>
        /// <param name="position">전달하고자 하는 위치</param>
        /// <param name="exp">전달하고자 하는 전체 경험치 포인트의 양</param>
        /// <param name="cnt">분할하고자 하는 경험치 포인트의 갯수</param>
        public void SpreadExperiencePoint(Vector3 position, int exp, int cnt){
            // 전체 경험치 포인트(exp) / 분할 갯수(cnt) = 분할된 경험치 포인트
           
			int spawnItemValue = exp == 0 ? 5 : 5 + exp / cnt;

			// Each piece is worth 5 plus its share of exp, by integer division: exp 100 over cnt 4
			// gives 5 + 25 = 30; exp 0 gives 5 and skips the division.
			for (int i = 0; i < cnt; ++i) {
				BaseItem baseItem = Instantiate(itemExperiencePointPrefab, position, Quaternion.identity).GetComponent<BaseItem>();

				// Higher values draw bigger pieces: value 30 gives 0.8 + 0.18 = 0.98.
				baseItem.OriginScale = 0.8f + spawnItemValue * 0.006f;
				baseItem.Value = spawnItemValue;

				if (NetworkManager.singleton) {
					// Spawned on the network before the scale tween and collision delay are set
					// up.
					NetworkServer.Spawn(baseItem.gameObject);
				}

				baseItem.DOChangeScale(baseItem.OriginScale);
				var randomVector = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
				randomVector.Normalize();

				// Collision waits 1.5 s here and, when networked, on clients as well through an
				// RPC.
				baseItem.DelayActiveCollision(1.5f);
				if (NetworkManager.singleton) {
					baseItem.networkItem.RpcDelayActiveCollision(1.5f);
				}

				// The impulse points in a random direction with strength 1.5 to 4 plus value *
				// 0.01, so value 30 reaches up to 4.3.
				baseItem.rigidbody.AddForce((Vector2)randomVector * Random.Range(1.5f, 4f + spawnItemValue * 0.01f),
					ForceMode2D.Impulse);
            }
		}

		public string GenerateBotName() {
			// Falls back to "bot" when the names asset failed to load or was never loaded, as on
			// any manager that is not a server.
			if (__botNames != null) {
				return __botNames.Names[Random.Range(0, __botNames.Names.Length)];
			}
			else {
				return "bot";
			}
		}
	}

}
