/*
 * Runs the multiplayer lobby. A host-list observer, started by RefreshList or AutoRefreshList,
 * calls UpdateList with the current hosts. UpdateList destroys rows for hosts that are gone,
 * creates or refreshes LobbyListItem rows, rewires their hover and connect handlers, then
 * re-sorts. Joining a password-protected room goes through AskPassword and then Connect, and
 * hosting goes through CreateServer and then BeginServer. Both paths give NetworkManager callbacks
 * that clear the mask on error, load Room on success and reload Lobby on disconnect. listItems is
 * created in Start, so UpdateList and Sort depend on Start having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class LobbyMenu : MonoBehaviour {
  public BattleData battleData;

  public GameObject mask;
  public GameObject password;
  public UIInput passwordInput;
  public GameObject serverSetting;
  public UIInput maxConnectionInput;
  public UIInput serverPasswordInput;

  public UIButton refreshButton;
  public UIToggle autoRefreshButton;
  public UIButton[] sortButtons;
  public UIScrollView scrollView;
  public GameObject listItemPrefab;
  public GameObject listItemFrame;

  public AudioClip hoverSE;
  public AudioClip newHostSE;
  public AudioClip connectingSE;
  public AudioClip connectSE;
  public AudioClip disconnectSE;

  /// <summary>
  /// Wraps one host entry together with client-side state: the last password typed for it and the
  /// measured ping, which is -1 until a ping completes. Equality and hashing use only the host
  /// guid. Two instances for the same host are therefore equal whatever their ping or password.
  /// </summary>
  public sealed class RoomData : IEquatable<RoomData> {
    public HostData hostData;
    public string lastPassword;
    public int pingTime = -1;

    public bool hasRoom {
      get { return hostData.connectedPlayers < hostData.playerLimit; }
    }

    /// <summary>
    /// Free slots. For example, a limit of 4 with 3 connected gives 1, and hasRoom is true exactly
    /// when this is positive.
    /// </summary>
    public int numRoom {
      get { return hostData.playerLimit - hostData.connectedPlayers; }
    }

    /// <summary>
    /// Any non-empty host comment marks the room as closed, which hides its connect button and
    /// makes it not connectable.
    /// </summary>
    public bool isOpen {
      get { return string.IsNullOrEmpty(hostData.comment); }
    }

    public bool isConnectable {
      get { return hasRoom && isOpen; }
    }

    /// <summary>
    /// Pings only the first listed IP and yields once per frame until the ping finishes, then
    /// stores the time and invokes the callback. With no IP it ends at once, so pingTime stays -1
    /// and the callback never runs.
    /// </summary>
    public IEnumerator PingReciever(Action<RoomData> callback = null) {
      if (hostData.ip == null || hostData.ip.Length <= 0) {
        yield break;
      }

      JALDADOR.Utils.Log("Ping to " + hostData.ip[0]);
      Ping ping = new Ping(hostData.ip[0]);
      while (!ping.isDone) {
        yield return null;
      }
      pingTime = ping.time;
      if (callback != null) {
        callback(this);
      }
    }

    public bool Equals(RoomData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      return hostData.guid == other.hostData.guid;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null)) {
        return false;
      }
      if (ReferenceEquals(obj, this)) {
        return true;
      }
      var other = obj as RoomData;
      if (other == null) {
        return false;
      }
      return hostData.guid == other.hostData.guid;
    }

    public override int GetHashCode() {
      return hostData.guid.GetHashCode();
    }
  }

  /// <summary>
  /// The numeric values double as indexes into descending, and they match the order of sortButtons
  /// wired in Start.
  /// </summary>
  private enum SortMethod {
    IsPublic = 0,
    NetStat = 1,
    RoomName = 2,
    Connections = 3,
  }

  private List<LobbyListItem> listItems;
  private SortMethod currentSortMethod = SortMethod.RoomName;
  /// <summary>
  /// One direction flag per sort method, all starting false, meaning ascending.
  /// </summary>
  private bool[] descending = new bool[4];

  /// <summary>
  /// update is true only from a sort button click, which flips that column's flag before sorting.
  /// The first click on a column therefore sorts descending and the next returns to ascending.
  /// UpdateList passes false to reapply the current order unchanged.
  /// </summary>
  private void Sort(SortMethod sortMethod, bool update) {
    currentSortMethod = sortMethod;
    int sortIndex = (int)sortMethod;
    if (update) {
      descending[sortIndex] = !descending[sortIndex];
    }
    bool isDescending = descending[sortIndex];

    IEnumerable<LobbyListItem> result = null;
    switch (currentSortMethod) {
    case SortMethod.IsPublic:
      if (isDescending) {
        result = listItems.OrderByDescending(i => i.roomData, new PublicStateComparer());
      } else {
        result = listItems.OrderBy(i => i.roomData, new PublicStateComparer());
      }
      break;
    case SortMethod.NetStat:
      if (isDescending) {
        result = listItems.OrderByDescending(i => i.roomData, new NetStatComparer());
      } else {
        result = listItems.OrderBy(i => i.roomData, new NetStatComparer());
      }
      break;
    case SortMethod.RoomName:
      if (isDescending) {
        result = listItems.OrderByDescending(i => i.roomData, new RoomNameComparer());
      } else {
        result = listItems.OrderBy(i => i.roomData, new RoomNameComparer());
      }
      break;
    case SortMethod.Connections:
      if (isDescending) {
        result = listItems.OrderByDescending(i => i.roomData, new ConnectionComparer());
      } else {
        result = listItems.OrderBy(i => i.roomData, new ConnectionComparer());
      }
      break;
    }
    // result stays null only if sortMethod matches none of the four cases, in which case the rows
    // keep their positions.
    if (result == null) {
      return;
    }
    int index = 0;
    // OrderBy is stable, so this extra pass moves open rooms (key 0) ahead of closed ones (key 1)
    // and keeps the comparer's order inside each group. Rows are spaced 42 units apart, so the
    // third row lands at y = -84.
    foreach (var e in result.OrderBy(e => e.roomData.isOpen ? 0 : 1)) {
      e.transform.localPosition = new Vector3(0.0f, -42.0f * index++, 0.0f);
    }
  }

  /// <summary>
  /// Starts the observer with a 0 interval, where AutoRefreshList uses 10. The button stays
  /// disabled until UpdateList re-enables it.
  /// </summary>
  public void RefreshList() {
    refreshButton.isEnabled = false;
    NetworkManager.StartHostListObserver("GSTL4.0.0", 0.0f, UpdateList);
  }

  /// <summary>
  /// Stops the current observer first. The toggle then either starts one with a 10 interval or
  /// leaves refreshing manual with the button enabled.
  /// </summary>
  public void AutoRefreshList() {
    NetworkManager.StopHostListObserver();
    if (autoRefreshButton.value) {
      refreshButton.isEnabled = false;
      NetworkManager.StartHostListObserver("GSTL4.0.0", 10.0f, UpdateList);
    } else {
      refreshButton.isEnabled = true;
    }
  }

  private void UpdateList(HostData[] src) {
    refreshButton.isEnabled = true;
    // A null or empty host list removes every row and hides the hover frame.
    if (src == null || src.Length <= 0) {
      foreach (var item in listItems) {
        JALDADOR.Utils.DestroyNguiObject(item.gameObject);
      }
      listItems.Clear();
      listItemFrame.SetActive(false);
      scrollView.UpdateScrollbars(true);
      return;
    }
    // Rows whose host guid no longer appears in src are destroyed and dropped from the list.
    listItems.RemoveAll(item => {
      if (src.FirstOrDefault(o => o.guid == item.roomData.hostData.guid) == null) {
        JALDADOR.Utils.DestroyNguiObject(item.gameObject);
        return true;
      }
      return false;
    });

    // Set when a new connectable host appears or an existing host becomes connectable. The sound
    // plays once, after the loop.
    bool newHostDetected = false;
    foreach (var data in src) {
      var roomData = new RoomData { hostData = data };
      var item = listItems.FirstOrDefault(o => o.roomData.hostData.guid == data.guid);
      if (item == null) {
        if (roomData.isConnectable) {
          newHostDetected = true;
        }
        JALDADOR.Utils.Log("new host found: " + data.gameName);
        // The new row is placed under the scroll view; its position is set by the Sort call at the
        // end of this method.
        item = NGUITools.AddChild(scrollView.gameObject, listItemPrefab).GetComponent<LobbyListItem>();
        item.Setup(roomData);
        // The row and its connect button get identical hover handlers. Hovering plays the hover
        // sound and moves the highlight frame onto the row, and hovering out hides the frame.
        EventDelegate.Set(item.eventTrigger.onHoverOver, () => {
          SoundManager.PlaySE(hoverSE);
          listItemFrame.SetActive(true);
          listItemFrame.transform.localPosition = item.transform.localPosition;
        });
        EventDelegate.Set(item.eventTrigger.onHoverOut, () => {
          listItemFrame.SetActive(false);
        });
        EventDelegate.Set(item.eventTriggerButton.onHoverOver, () => {
          SoundManager.PlaySE(hoverSE);
          listItemFrame.SetActive(true);
          listItemFrame.transform.localPosition = item.transform.localPosition;
        });
        EventDelegate.Set(item.eventTriggerButton.onHoverOut, () => {
          listItemFrame.SetActive(false);
        });
        listItems.Add(item);
      } else {
        if (!item.roomData.isConnectable && roomData.isConnectable) {
          newHostDetected = true;
        }
        // The row keeps its RoomData, so the measured ping and the last password survive the
        // refresh; only the host data is replaced.
        item.roomData.hostData = data;
        roomData = item.roomData;
        item.UpdateData(roomData);
      }

      // The click handler is reset on every update because password protection can change. The
      // closure captures the row's own RoomData, since Setup and UpdateData store the same
      // instance. A password entered in AskPassword therefore stays with the row.
      if (data.passwordProtected) {
        EventDelegate.Set(item.connectButton.onClick, () => {
          SoundManager.PlaySE(connectingSE);
          AskPassword(roomData);
        });
      } else {
        EventDelegate.Set(item.connectButton.onClick, () => {
          SoundManager.PlaySE(connectingSE);
          Connect(roomData);
        });
      }
    }
    Sort(currentSortMethod, false);
    scrollView.UpdateScrollbars(true);
    if (newHostDetected) {
      SoundManager.PlaySE(newHostSE);
    }
  }

  /// <summary>
  /// Unprotected rooms come before protected ones; rooms with the same protection are ordered by
  /// name.
  /// </summary>
  private sealed class PublicStateComparer : IComparer<RoomData> {
    public int Compare(RoomData a, RoomData b) {
      if (!a.hostData.passwordProtected && b.hostData.passwordProtected) {
        return -1;
      }
      if (a.hostData.passwordProtected && !b.hostData.passwordProtected) {
        return 1;
      }
      return string.Compare(a.hostData.gameName, b.hostData.gameName);
    }
  }

  /// <summary>
  /// Returns b minus a, so the larger ping comes first in ascending order. For example, pings 30
  /// and 80 give 50, which puts 80 first, and an unmeasured -1 sorts after measured rooms. Equal
  /// pings fall back to name.
  /// </summary>
  private sealed class NetStatComparer : IComparer<RoomData> {
    public int Compare(RoomData a, RoomData b) {
      if (a.pingTime == b.pingTime) {
        return string.Compare(a.hostData.gameName, b.hostData.gameName);
      }
      return b.pingTime - a.pingTime;
    }
  }

  private sealed class RoomNameComparer : IComparer<RoomData> {
    public int Compare(RoomData a, RoomData b) {
      return string.Compare(a.hostData.gameName, b.hostData.gameName);
    }
  }

  /// <summary>
  /// Compares playerLimit only. In ascending order a limit of 2 comes before a limit of 4.
  /// </summary>
  private sealed class ConnectionComparer : IComparer<RoomData> {
    public int Compare(RoomData a, RoomData b) {
      return a.hostData.playerLimit - b.hostData.playerLimit;
    }
  }

  public void CreateServer() {
    JALDADOR.Utils.Log("Create Server");
    SoundManager.PlaySE(connectingSE);
    mask.SetActive(true);
    password.SetActive(false);
    serverSetting.SetActive(true);
    serverPasswordInput.value = Network.incomingPassword;
    // The server form opens with the current incoming password and a default of 2 connections.
    maxConnectionInput.value = "2";
  }

  public void BeginServer() {
    JALDADOR.Utils.Log("Start hosting");
    mask.SetActive(true);
    this.password.SetActive(false);
    serverSetting.SetActive(false);
    int maxConnections;
    // A non-numeric value or one below 2 closes the mask and shows a notice dialog instead of
    // hosting.
    if (!int.TryParse(maxConnectionInput.value, out maxConnections)) {
      mask.SetActive(false);
      SoundManager.NoticeSE();
      SystemMenu.ShowDialog("不明なサーバー設定", "サーバーの最大接続数の設定が\n正しくありません。");
      return;
    }
    if (maxConnections < 2) {
      mask.SetActive(false);
      SoundManager.NoticeSE();
      SystemMenu.ShowDialog("不正なサーバー設定", "サーバーの最大接続数は２人以上\nでなければなりません。");
      return;
    }
    string password = serverPasswordInput.value;
    // The server is given one less than the entered total, so 4 becomes 3. The third argument is
    // true when Network.HavePublicAddress reports no public address. A false return plays only the
    // disconnect sound, because the mask is cleared only by the error callback.
    if (!NetworkManager.BeginServer(maxConnections - 1, password, !Network.HavePublicAddress(),
        error => {
          mask.SetActive(false);
        },
        () => {
          SoundManager.PlaySE(connectSE);
          NetworkManager.StopHostListObserver();
          StageDB.GotoScene("Room");
        },
        info => {
          SoundManager.PlaySE(disconnectSE);
          StageDB.GotoScene("Lobby");
        })) {
      SoundManager.PlaySE(disconnectSE);
    }
  }

  public void CancelInput() {
    SoundManager.CancelSE();
    mask.SetActive(false);
  }

  public void Back() {
    SoundManager.CancelSE();
    NetworkManager.Shutdown();
    StageDB.GotoScene("Title");
  }

  private void AskPassword(RoomData roomData) {
    mask.SetActive(true);
    password.SetActive(true);
    serverSetting.SetActive(false);
    passwordInput.value = roomData.lastPassword;
    passwordInput.isSelected = true;
    EventDelegate.Set(passwordInput.onSubmit, () => {
      roomData.lastPassword = passwordInput.value;
      Connect(roomData);
    });
  }

  private void Connect(RoomData roomData) {
    mask.SetActive(true);
    password.SetActive(false);
    serverSetting.SetActive(false);
    // The stored password is sent only for protected hosts and an empty string otherwise. A
    // LostConnection disconnect shows a dialog before the Lobby reload.
    if (!NetworkManager.ConnectTo(roomData.hostData, roomData.hostData.passwordProtected ? roomData.lastPassword : string.Empty,
        error => {
          mask.SetActive(false);
        },
        () => {
          SoundManager.PlaySE(connectSE);
          NetworkManager.StopHostListObserver();
          StageDB.GotoScene("Room");
        },
        info => {
          SoundManager.PlaySE(disconnectSE);
          if (info == NetworkDisconnection.LostConnection) {
            SystemMenu.ShowDialog("接続エラー", "回線が切断されました");
          }
          StageDB.GotoScene("Lobby");
        })) {
      SoundManager.PlaySE(disconnectSE);
    }
  }

  /// <summary>
  /// Releases any loaded character data and unused assets, then marks the game mode as the lobby
  /// match.
  /// </summary>
  private void Awake() {
    if (battleData.isLoaded) {
      battleData.UnloadChar();
    }
    Resources.UnloadUnusedAssets();
    battleData.gameMode = BattleData.GameMode.MultiLobbyMatch;
  }

  private void Start() {
    SoundManager.StartDefaultBGM();
    FadeManager.Fade(Color.clear);
    SystemMenu.SetNotificationBaseLine(768.0f);

    // Button order must match the SortMethod values.
    EventDelegate.Set(sortButtons[0].onClick, () => { Sort(SortMethod.IsPublic, true); });
    EventDelegate.Set(sortButtons[1].onClick, () => { Sort(SortMethod.NetStat, true); });
    EventDelegate.Set(sortButtons[2].onClick, () => { Sort(SortMethod.RoomName, true); });
    EventDelegate.Set(sortButtons[3].onClick, () => { Sort(SortMethod.Connections, true); });

    listItems = new List<LobbyListItem>();
    // The auto-refresh toggle starts switched on.
    autoRefreshButton.value = true;
  }

  private void OnGUI() {
  }
}
