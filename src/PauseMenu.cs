using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	public CanvasGroup pauseBlack;
	static public bool paused = false;
	static public string log = "";
	/// <summary>
	/// "%y" logs under the player's name. Above 1500 characters, the log is cut after the first
	/// closing italic tag, or without one before its second entry, so the oldest lines go.
	/// </summary>
	public static void AddToLog(string text, string speaker = "")
	{
		if (speaker == "%y" && ThirdPersonController.main != null)
		{
			log += "\n\n<i>" + ThirdPersonController.main.entity.charName + ":</i>\n" + text;
		}
		else if (speaker != "")
		{
			log += "\n\n<i>" + speaker + ":</i>\n" + text;
		}
		else
		{
			log += "\n\n" + text;
		}
		if (log.Length > 1500)
		{
			int tagIndex = log.IndexOf("</i>");
			if (tagIndex > 0)
			{
				log = log.Substring(tagIndex + 4);
			}
			else if (log.IndexOf("\n\n", 2) > 0)
			{
				log = log.Substring(log.IndexOf("\n\n", 2));
			}
		}
	}

	bool wasPaused = false;

	void Start()
	{

	}

	void OnDestroy()
	{
	}

	void Update()
	{
		if (paused)
		{
			pauseBlack.alpha = Mathf.Lerp(pauseBlack.alpha, 1f, Time.unscaledDeltaTime * 3f);

			// Time scale and cursor change only on the frame paused flips, so other code can set
			// them while the state holds.
			if (!wasPaused)
			{
				Time.timeScale = 0f;
				Cursor.lockState = CursorLockMode.None;
			}
		}
		else
		{
			pauseBlack.alpha = Mathf.Lerp(pauseBlack.alpha, 0f, Time.unscaledDeltaTime * 3f);

			if (wasPaused)
			{
				Time.timeScale = 1f;
				Cursor.lockState = CursorLockMode.Locked;
			}
		}
		wasPaused = paused;
	}
}
