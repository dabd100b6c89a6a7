// Stand-in for the uMyGUI popups that TorsaNex's Workshop plug-in uses: a manager, made when first asked for,
// that shows and hides popups by name, and popups that hold their title, text, buttons and entries. They draw
// nothing; the host clicks them (click uMyGUI_PopupText.OnButtonClick ok, click uMyGUI_PopupDropdown.OnEntryClick 0).
using System;
using System.Collections.Generic;
using TorsaNex.Steam.UI;
using UnityEngine;

namespace TorsaNex.uMyGUI
{
    public class uMyGUI_PopupManager : MonoBehaviour
    {
        static uMyGUI_PopupManager s_instance;
        readonly Dictionary<string, uMyGUI_PopupBase> m_popups = new Dictionary<string, uMyGUI_PopupBase>();

        // The popups the scene holds, by name.
        static readonly Dictionary<string, Func<GameObject, uMyGUI_PopupBase>> Popups = new Dictionary<string, Func<GameObject, uMyGUI_PopupBase>>
        {
            { "text", go => go.AddComponent<uMyGUI_PopupText>() },
            { "dropdown", go => go.AddComponent<uMyGUI_PopupDropdown>() },
            { "loading", go => go.AddComponent<uMyGUI_PopupBase>() },
            { "steam_ugc_upload", go => go.AddComponent<SteamWorkshopPopupUpload>() },
            { "steam_ugc_browse", go => go.AddComponent<uMyGUI_PopupBase>() },
        };

        public static uMyGUI_PopupManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("uMyGUI_PopupManager");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<uMyGUI_PopupManager>();
                }
                return s_instance;
            }
        }

        public uMyGUI_PopupBase ShowPopup(string p_name)
        {
            uMyGUI_PopupBase popup;
            if (!m_popups.TryGetValue(p_name, out popup) || popup == null)
            {
                if (!Popups.ContainsKey(p_name))
                {
                    Debug.LogError("uMyGUI_PopupManager: ShowPopup: there is no popup named '" + p_name + "'");
                    return null;
                }
                GameObject go = new GameObject(p_name);
                go.transform.SetParent(transform);
                m_popups[p_name] = popup = Popups[p_name](go);
            }
            popup.Show();
            return popup;
        }

        public void HidePopup(string p_name)
        {
            uMyGUI_PopupBase popup;
            if (m_popups.TryGetValue(p_name, out popup) && popup != null) popup.gameObject.SetActive(false);
        }
    }

    public class uMyGUI_PopupBase : MonoBehaviour
    {
        public string Title = "", Text = "";
        public List<string> Buttons = new List<string>();

        internal virtual void Show()
        {
            Title = Text = "";
            Buttons.Clear();
            gameObject.SetActive(true);
        }

        public uMyGUI_PopupBase SetText(string p_title, string p_text)
        {
            Title = p_title;
            Text = p_text;
            return this;
        }

        public uMyGUI_PopupBase ShowButton(string p_buttonName)
        {
            Buttons.Add(p_buttonName);
            return this;
        }

        /// <summary>A click on one of the shown buttons closes the popup.</summary>
        public void OnButtonClick(string p_buttonName)
        {
            if (Buttons.Contains(p_buttonName)) gameObject.SetActive(false);
            else Debug.LogWarning(name + " popup has no button '" + p_buttonName + "'");
        }
    }

    public class uMyGUI_PopupText : uMyGUI_PopupBase
    {
    }

    public class uMyGUI_PopupDropdown : uMyGUI_PopupBase
    {
        public string[] Entries = new string[0];
        Action<int> m_onSelected;

        internal override void Show()
        {
            base.Show();
            Entries = new string[0];
            m_onSelected = null;
        }

        public uMyGUI_PopupDropdown SetEntries(string[] p_entries)
        {
            Entries = p_entries;
            return this;
        }

        public uMyGUI_PopupDropdown SetOnSelected(Action<int> p_onSelected)
        {
            m_onSelected = p_onSelected;
            return this;
        }

        /// <summary>A click on an entry (from 0) calls the selection callback with its index.</summary>
        public void OnEntryClick(int p_index)
        {
            if (p_index < 0 || p_index >= Entries.Length) Debug.LogWarning("dropdown popup has no entry " + p_index);
            else if (m_onSelected != null) m_onSelected(p_index);
        }
    }
}
