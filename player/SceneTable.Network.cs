// The online scenes: the lobby (room list, hosting and joining), the room (players, teams, stage, start) and the
// network test screen.
using System;
using System.Linq;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterNetwork()
	{
		Scene("Lobby", () => Add<LobbyMenu>(m => {
			m.battleData = Asset<BattleData>("BattleData");
			m.mask.SetActive(false);
			m.password.SetActive(false);
			m.serverSetting.SetActive(false);
			Child(m.password, m.passwordInput);
			Child(m.serverSetting, m.maxConnectionInput, m.serverPasswordInput);
			// The four column headings: open/locked, connection, room name, players.
			m.sortButtons = new[] { "SortPublic", "SortNetStat", "SortRoomName", "SortConnections" }
				.Select(name => Make<UIButton>(name, m.gameObject)).ToArray();
			m.listItemPrefab = Asset<GameObject>("UI/LobbyListItem");
			m.listItemFrame.SetActive(false);
			EventDelegate.Set(m.refreshButton.onClick, m.RefreshList);
			EventDelegate.Set(m.autoRefreshButton.onChange, m.AutoRefreshList);
		}));
		Scene("Room", () => {
			Add<RoomMenu>(m => {
				m.battleData = Asset<BattleData>("BattleData");
				m.stageDB = Asset<StageDB>("StageDB");
				m.listItemPrefab = Asset<GameObject>("UI/RoomListItem");
				Child(m.startButton.gameObject, m.startButtonLabel);
				m.teamOrderSelector = new[] { Make<UIToggle>("RandomTeam", m.gameObject) };
				EventDelegate.Set(m.teamOrderSelector[0].onChange, () => m.CheckRandomTeam(UIToggle.current));
				EventDelegate.Set(m.partyBuildButton.onClick, m.PartyBuild);
				EventDelegate.Set(m.startButton.onClick, m.StartBattle);
			});
			// The host picks the stage here, and it goes to the others.
			StageSelect(Asset<BattleData>("BattleData"));
		});
		Scene("NetworkTest", () => Add<NetworkTest>());
	}
}
