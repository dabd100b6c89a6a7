/*
 * Moves the main camera between fixed menu viewpoints with short eased tweens; it also loads the
 * level editor scene, opens external pages, shows a bug report sheet and quits. Each navigation
 * method hands a target Transform to GoToTransform, which cancels running camera tweens before
 * starting new ones so animations never stack. The aspect ratio picks the play viewpoint and,
 * separately, the camera's world Z.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
	public Transform cameraPosMain;
	public Transform cameraPosOptions, cameraPosProfile, cameraPosCredits;
	public Transform cameraPosPlay, cameraPosPlayAlt;
	
	void Awake ()
	{
		// Every menu session starts at the main viewpoint, tweened from wherever the camera was
		// placed in the scene.
		GoMainMenu ();
	}
	
	public void GoMainMenu ()
	{
		GoToTransform (cameraPosMain);
	}
	
	public void GoLevelEditor()
	{
        SceneManager.LoadScene("LevelEditor");
    }

	public void GoProfile ()
	{
        GoToTransform (cameraPosProfile);
	}
	
	public void GoOptions ()
	{
		GoToTransform (cameraPosOptions);
	}
	
	public void GoCredits ()
	{
		GoToTransform (cameraPosCredits);
	}
	
	public void GoPlayer ()
	{
	    // For a 16:9 aspect (1.78) the first branch picks cameraPosPlay. For 16:10 (1.6f, not
	    // above 1.601) the 1.55 branch also picks cameraPosPlay. For 1.65 the result is
	    // cameraPosPlayAlt, and 4:3 (1.33) reaches the final else.
	    if (Camera.main.aspect >= 1.7)
	    {
	        GoToTransform (cameraPosPlay);
	    }
	    else if (Camera.main.aspect > 1.601){
	        GoToTransform (cameraPosPlayAlt);
	    }
	    else if (Camera.main.aspect > 1.55f){
	        GoToTransform(cameraPosPlay);
	    }
	    else if (Camera.main.aspect >= 1.5)
	    {
	        GoToTransform (cameraPosPlayAlt);
	    }
	    else{
	        GoToTransform (cameraPosPlayAlt);
	    }
	}
	
	public void ShowBugReporter()
	{
		SRDebug.Instance.ShowBugReportSheet();
	}

	public void OpenDiscord()
	{
		Application.OpenURL("https://discord.gg/example");
	}

	public void OpenWorkshop()
	{
		Application.OpenURL("http://steamcommunity.com/workshop/browse/?appid=STEAM_APP_ID&browsesort=trend&section=readytouseitems");
		DialogManager.PopUpDialog("Workshop!", "If you subscribe to a map you might need to restart the game for it to show up on your list.");
	}

	public void DelayedAdjustForResolution()
	{
	    Debug.Log(Get.ColorString("Test",Color.red));
	    if (Camera.main.aspect >= 1.7)
	    {
	        Get.SetWorldZ(Camera.main.transform, -0.642f);
	    }
	    else if (Camera.main.aspect > 1.6){
	        Get.SetWorldZ(Camera.main.transform, -0.85f);
	    }
	    else if (Camera.main.aspect == 1.6)
	    {
	        Get.SetWorldZ(Camera.main.transform, -0.642f);
	    }
	    else if (Camera.main.aspect >= 1.5)
	    {
	        Get.SetWorldZ(Camera.main.transform, -0.85f);
	    }
	    else{
	        Get.SetWorldZ(Camera.main.transform, -0.85f);
	    }
	}
	
	public void GoToTransform(Transform t)
	{
		// This kills tweens on the camera transform so the new move and rotation replace an
		// unfinished one instead of fighting it.
		DOTween.Kill(Camera.main.transform);
		Camera.main.transform.DOMove(t.position,0.55f).SetEase(Ease.InOutQuad);
		Camera.main.transform.DORotateQuaternion (t.rotation,0.55f).SetEase(Ease.InOutQuad);
	}

	public void GoQuit()
	{
		Application.Quit();
	}
}
