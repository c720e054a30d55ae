/*
 * Mail menu that empties its scroll list each time it is enabled and requests the first page of
 * mail. Each mail in the reply is added as a row, and the reply's page count is recorded.
 */
using UnityEngine;
using fmCommon;
using ExtensionMethods;

public class MailMenu : AnimationMenuBase {
	CommonScrollList scrollList;

	int curPage;
	int maxPage;

	public MailMenu() {
	}

	protected override void Awake() {
		base.Awake();
		scrollList = FindComponentInChild<CommonScrollList>("CommonScrollList");
	}

	protected override void OnEnable() {
		base.OnEnable();
		scrollList.Clear();
		// Both counters start at 1 until the reply supplies the max page. Nothing here advances
		// curPage.
		curPage = maxPage = 1;

		using(var req = new PT_CG_Archive_GetMailList_RQ()) {
			req.m_nPageCnt = 1;
			Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
				using(var res = packet.Parse<PT_CG_Archive_GetMailList_RS>()) {
					if(res != null) {
						foreach(var mail in res.m_mails) {
							scrollList.AddItem("Prefabs/MailListItem", mail);
						}
						maxPage = res.m_nMaxPage;
						Logger.Log("mail maxpage : " + maxPage);
					}
				}
			});
		}
	}
}
