/*
 * Opens the options popup when its assigned button is clicked: Awake wires the click handler,
 * which plays the button sound and then shows the PanelPopupOption panel.
 */
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectOptionPopupStarter : MonoBehaviour
	{
		[SerializeField]
		private GameObject btnOption;

		private void Awake()
		{
			UIEventListener.Get(this.btnOption).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		}

		private void OnClickBtn(GameObject obj)
		{
			if (obj == this.btnOption)
			{
				MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
				PanelPopupOption panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupOption>("PanelPopupOption");
				UIPopupPanelManager.PlayPopup(panel);
			}
		}
	}
}
