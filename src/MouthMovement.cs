/*
 * Opens a jaw bone from its starting local rotation according to the loudness of the head's
 * AudioSource, and after playback stops eases it back for about one second.
 */
using UnityEngine;

public class MouthMovement : MonoBehaviour
{
	public Transform head;

	Vector3 startRotation;
	float jawAngle = 0;
	float widthFactor = 0;
	float moving = 0;

	public void Start()
	{
		startRotation = transform.localEulerAngles;
	}

	public void LateUpdate()
	{
		AudioSource source = head.GetComponent<AudioSource>();
		if (source != null && source.isPlaying)
		{
			moving = 1f;
			float[] sample = source.GetOutputData(256, 0);
			// Only the last of 256 output samples is read, clamped to 0..0.033.
			float volume = sample[255];

			if (volume < 0f)
			{
				volume = 0f;
			}

			if (volume > 0.033f)
			{
				volume = 0.033f;
			}
			// ×333 maps the 0.033 cap to about 11 degrees of jaw opening.
			jawAngle = Mathf.Lerp(jawAngle, volume * 333f, Time.deltaTime * 5f);
			widthFactor = Mathf.Lerp(widthFactor, Random.Range(-0.5f, 1f), Time.deltaTime * 4f);
			transform.localEulerAngles = startRotation - new Vector3(jawAngle, 0f, 0f);
			// Narrows the mouth by jawAngle / 18 times a random factor; 11 degrees with factor 1
			// gives an x scale near 0.39, and negative factors widen it.
			transform.localScale = new Vector3(1f - (jawAngle / 18f * widthFactor), transform.localScale.y, transform.localScale.z);
		}
		else
		{
			if (moving > 0)
			{
				transform.localEulerAngles = Vector3.Lerp(transform.localEulerAngles, startRotation, Time.deltaTime * 3f);
				moving -= Time.deltaTime;
			}
		}
	}
}
