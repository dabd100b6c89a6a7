// Stand-in for the upload popup of TorsaNex's Steam Workshop plug-in ("steam_ugc_upload"): a form holding the
// item's name and description in input fields, whose upload button sends the item through SteamWorkshopMain
// and then tells the result in the "text" popup.
using TorsaNex.Steam.Data;
using TorsaNex.uMyGUI;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaNex.Steam.UI
{
    public class SteamWorkshopPopupUpload : uMyGUI_PopupBase
    {
        SteamWorkshopUIUpload m_uploadUI;

        public SteamWorkshopUIUpload UploadUI
        {
            get
            {
                if (m_uploadUI == null) m_uploadUI = gameObject.AddComponent<SteamWorkshopUIUpload>();
                return m_uploadUI;
            }
        }
    }

    public class SteamWorkshopUIUpload : MonoBehaviour
    {
        public InputField NAME_INPUT, DESCRIPTION_INPUT;
        WorkshopItemUpdate m_itemData;

        void Awake()
        {
            NAME_INPUT = Field("Name");
            DESCRIPTION_INPUT = Field("Description");
        }

        InputField Field(string p_name)
        {
            GameObject go = new GameObject(p_name);
            go.transform.SetParent(transform);
            return go.AddComponent<InputField>();
        }

        public void SetItemData(WorkshopItemUpdate p_itemData)
        {
            m_itemData = p_itemData;
            NAME_INPUT.text = p_itemData.Name;
            DESCRIPTION_INPUT.text = p_itemData.Description;
        }

        public void OnUploadButtonClick()
        {
            if (m_itemData == null) return;
            WorkshopItemUpdate item = m_itemData;
            item.Name = NAME_INPUT.text;
            item.Description = DESCRIPTION_INPUT.text;
            uMyGUI_PopupManager.Instance.HidePopup("steam_ugc_upload");
            uMyGUI_PopupManager.Instance.ShowPopup("loading").SetText("Uploading", item.Name);
            SteamWorkshopMain.Instance.Upload(item, p_args =>
            {
                uMyGUI_PopupManager.Instance.HidePopup("loading");
                uMyGUI_PopupManager.Instance.ShowPopup("text")
                    .SetText(p_args.IsError ? "Upload Failed" : "Item Uploaded", p_args.IsError ? p_args.ErrorMessage : "'" + item.Name + "' is Workshop item " + item.SteamId + ".")
                    .ShowButton("ok");
            });
        }
    }
}
