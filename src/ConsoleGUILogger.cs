using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleGUILogger : MonoBehaviour
{
    public KeyCode toggleKey = KeyCode.BackQuote;
    public int logMax = 10;
    Vector2 scrollPosition;
    public bool show;
    bool collapse;
    public bool autoClear;
    public bool reverseLogs;
    public TextMeshProUGUI screenText;

    public static ConsoleGUILogger instance;
    
    static int _logMax = 10;

    static Application.LogCallback UnityCallback;

    private StringBuilder strBuilder = new StringBuilder();

    public static List<Log> logs = new List<Log>();

    float lastTimeKilled;

    public struct Log
    {
        public string message;
        public string stackTrace;
        public LogType type;
    }

    void Awake()
    {
        _logMax = logMax;
        DontDestroyOnLoad(gameObject);
        instance = this;
    }

#if UNITY_5_4_OR_NEWER
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
#endif
    static void OnRuntimeMethodLoad()
    {
        if (UnityCallback == null) UnityCallback = new Application.LogCallback(HandleLog);
        Application.logMessageReceived += UnityCallback;
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            show = !show;
            screenText.gameObject.SetActive(show);
            UpdateScreen();
        }

        if (Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.R)) {
                Debug.Log("Play random music!");
                MusicManager.instance.PlayRandomMusic();
            }
        }

    }

    private static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color>()
    {
        { LogType.Assert, Color.white },
        { LogType.Error, Color.red },
        { LogType.Exception, Color.red },
        { LogType.Log, Color.white },
        { LogType.Warning, Color.yellow },
    };

    void UpdateScreen()
    {
        if (!show)
            return;

        strBuilder.Length = 0;

        for (int i = 0; i < logs.Count; i ++)
        {
            Color color = Color.white;
            if (logs[i].type == LogType.Warning)
                color = Color.yellow;
            if (logs[i].type == LogType.Error || logs[i].type == LogType.Exception)
                color = Color.red;

            if (logs[i].message.Contains("color"))
            {
                strBuilder.Append(logs[i].message);
            } else
            {
                strBuilder.Append(Get.ColorString(logs[i].message, color));
            }
            
            strBuilder.AppendLine();
        }

        screenText.text = strBuilder.ToString();
    }

    public static void AddLog(string message)
    {
        if (instance == null)
            return;

        if (logs.Count > 100)
        {
            if (instance.autoClear)
                logs.Clear();
        }

        HandleLog(message, string.Empty, LogType.Log);
    }

    static void HandleLog(string message, string stackTrace, LogType type)
    {
        if (logs.Count >= _logMax)
        {
            if (logs.Count > 1)
                logs.RemoveAt(0);
        }

        if (type == LogType.Exception)
            logs.Add(new Log() { message = message + " " + stackTrace, stackTrace = stackTrace, type = type });
        else
            logs.Add(new Log() { message = message, stackTrace = stackTrace, type = type });

        if (instance)
        instance.UpdateScreen();
    }
}
