// Stand-in for SRDebugger and its SRF utilities: a plain stand-in. The debug panel and the bug report sheet
// are never shown; the options of src/SROptions.cs get the change delegate they raise.
using System;
using SRDebugger;
using UnityEngine;
using Object = UnityEngine.Object;

public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public static class SRDebug
{
    static readonly IDebugService service = new DebugService();

    public static IDebugService Instance { get { return service; } }

    class DebugService : IDebugService
    {
        public bool IsDebugPanelVisible { get { return false; } }
        public void ShowBugReportSheet(Action<bool> onComplete = null, bool takeScreenshot = true, string descriptionContent = null) { }
    }
}

namespace SRDebugger
{
    public interface IDebugService
    {
        bool IsDebugPanelVisible { get; }
        void ShowBugReportSheet(Action<bool> onComplete = null, bool takeScreenshot = true, string descriptionContent = null);
    }
}

namespace SRF
{
    public static class SRFGameObjectExtensions
    {
        public static void RemoveComponentIfExists<T>(this GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            if (c != null) Object.Destroy(c);
        }
    }
}
