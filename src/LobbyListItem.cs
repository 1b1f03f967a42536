/*
 * Shows one room row in the lobby list. UpdateData copies the room's host data into the lock icon,
 * the name, the player count and the connect button. Setup does the same and also starts a ping
 * coroutine, whose callback PingUpdate colours up to three signal bars.
 */
using UnityEngine;

public class LobbyListItem : MonoBehaviour {
  private static readonly Color DisabledNetStatColor = JALDADOR.Utils.ColorRGB(0x10, 0x10, 0x10);

  public GameObject locked;
  public UISprite[] netStat;
  public GameObject netStatUnknown;
  public UILabel roomName;
  public UILabel roomConn;
  public UIButton connectButton;
  public UISprite connectButtonLabel;
  public UIEventTrigger eventTrigger;
  public UIEventTrigger eventTriggerButton;

  public LobbyMenu.RoomData roomData { get; private set; }

  public void Setup(LobbyMenu.RoomData roomData) {
    UpdateData(roomData);
    // All three bars start dimmed until the ping reports back. Setup assumes netStat holds at
    // least three sprites.
    for (int i = 0; i < 3; ++i) {
      netStat[i].color = DisabledNetStatColor;
    }
    StartCoroutine(roomData.PingReciever(PingUpdate));
  }

  public void UpdateData(LobbyMenu.RoomData newData) {
    roomData = newData;

    locked.SetActive(newData.hostData.passwordProtected);
    roomName.text = newData.hostData.gameName;
    roomConn.text = string.Format("{0}/{1}", newData.hostData.connectedPlayers, newData.hostData.playerLimit);
    connectButton.isEnabled = newData.hasRoom;
    // A room with a non-empty comment is not open, so its button is hidden entirely. A full room
    // keeps the button visible but disabled, with a grey label.
    connectButton.gameObject.SetActive(newData.isOpen);
    connectButtonLabel.color = newData.hasRoom ? Color.white : Color.gray;
  }

  private void PingUpdate(LobbyMenu.RoomData sender) {
    // Level 3 gives three green bars, 2 gives two yellow bars, 1 gives one red bar, and 0 shows no
    // bars plus the unknown marker.
    int stat = NetworkManager.GetNetStatLevel(sender.pingTime);
    Color valueColor = Color.green;
    if (stat == 2) {
      valueColor = Color.yellow;
    } else if (stat == 1) {
      valueColor = Color.red;
    }

    for (int i = 0; i < 3; ++i) {
      if (i < stat) {
        netStat[i].color = valueColor;
      } else {
        netStat[i].color = DisabledNetStatColor;
      }
    }
    netStatUnknown.SetActive(stat == 0);
  }
}
