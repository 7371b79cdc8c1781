/*
 * Starts this scene event after a random delay of averageTime ± fluctuation share. The delay
 * counts only while no script runs and, optionally, while the player is not facing an
 * interactable. While the event is running or completed, Run is called every frame.
 */
using UnityEngine;

[AddComponentMenu("MGUB Event Editor/Random Event")]
public class RandomEvent : SceneEvent
{
	public bool doNotStartWhenCanInteract = true;

	public float averageTime = 30f;
	public float fluctuation = 0.8f;
	
	private float time = 0f;
	private float currentTime = -1f;

	void Update()
	{
		if (!running && !completed)
		{
			if (currentTime < 0f)
			{
				SetCurrentTime();
			}
			bool predicate = (SceneEvent.scriptRunning == null);
			if (doNotStartWhenCanInteract)
			{
				predicate = predicate && !(InteractiveTrigger.lastFacingInteractor != null && InteractiveTrigger.lastFacingInteractor.interactable);
			}
			if (predicate)
			{
				// Any blocked frame resets the count to zero rather than pausing it.
				time += Time.deltaTime;
			}
			else if (time > 0f)
			{
				time = 0f;
			}

			if (time >= currentTime)
			{
				time = 0f;
				SetCurrentTime();
				Run();
			}
		}
		else
		{
			Run();
		}
	}

	void SetCurrentTime()
	{
		if (averageTime < 0f)
		{
			// A negative average gives a 9999-second delay.
			currentTime = 9999f;
		}
		else
		{
			// For example, 30 with 0.8 gives a delay between 6 and 54 seconds.
			currentTime = Random.Range(averageTime * (1f - fluctuation), averageTime * (1f + fluctuation));
		}
	}

	public new void Reset()
	{
		canBeInterrupted = true;
		looping = true;
	}
}
