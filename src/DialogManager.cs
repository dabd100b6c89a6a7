using TMPro;
using UnityEngine;

/// <summary>
/// The pop-up dialog: a title, a text, and OK or Yes/No buttons. The answer given runs when the
/// player clicks OK or Yes.
/// </summary>
public class DialogManager : MonoBehaviour
{
    public enum DialogType
    {
        OkDialog,
        YesNoDialog
    }

    public delegate void dialogAnswer();

    public static DialogManager instance;

    public CanvasGroup dialogPanel;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI bodyText;
    public GameObject okButton;
    public GameObject yesNoButtons;

    private dialogAnswer answer;

    void Awake()
    {
        instance = this;
        // The dialog starts hidden.
        Show(false);
    }

    public static void PopUpDialog(string title, string text, DialogType type = DialogType.OkDialog, dialogAnswer onAnswer = null)
    {
        // Logged even when there is no dialog to show.
        Debug.Log(title + ": " + text);
        if (instance == null)
            return;

        instance.titleText.text = title;
        instance.bodyText.text = text;
        instance.okButton.SetActive(type == DialogType.OkDialog);
        instance.yesNoButtons.SetActive(type == DialogType.YesNoDialog);
        // A new dialog replaces a pending answer without calling it.
        instance.answer = onAnswer;
        instance.Show(true);
    }

    public void Ok()
    {
        // OK and Yes both accept; only No drops the answer.
        Answer(true);
    }

    public void Yes()
    {
        Answer(true);
    }

    public void No()
    {
        Answer(false);
    }

    void Answer(bool accepted)
    {
        dialogAnswer given = answer;
        // The answer is taken and cleared before hiding and calling. A callback that opens a new
        // dialog keeps that dialog's answer and stays visible.
        answer = null;
        Show(false);
        if (accepted && given != null)
            given();
    }

    void Show(bool visible)
    {
        dialogPanel.alpha = visible ? 1f : 0f;
        dialogPanel.interactable = visible;
        dialogPanel.blocksRaycasts = visible;
    }
}
