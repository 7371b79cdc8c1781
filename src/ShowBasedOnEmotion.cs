/*
 * Shows a renderer only while the player's entity has the chosen emotion, checking every fourth
 * frame, and drives an optional particle system's emission opposite to that visibility.
 */
using UnityEngine;

public class ShowBasedOnEmotion : MonoBehaviour
{
    public Renderer renderer;
    public ParticleSystem particleSystem;
    public Emotion.types emotion;

    private Entity mainEntity;
    
    private int counter;
    
    private bool wasVisible;
    
    void Start()
    {
        // A random starting countdown spreads the checks of many instances over different frames.
        counter = Random.Range(0, 4);
    }
    
    public void Reset()
    {
        renderer = GetComponent<Renderer>();
        particleSystem = GetComponent<ParticleSystem>();
    }
    
    void Update()
    {
        if (mainEntity == null)
            mainEntity = ThirdPersonController.main.entity;
        
        counter--;
        if (counter < 0)
        {
            renderer.enabled = mainEntity.emotions.Contains(emotion);

            if (particleSystem != null)
            {
                var em = particleSystem.emission;
                // Particles emit at 10 per second only while the renderer is hidden, and stop
                // while it is shown.
                em.rateOverTime = renderer.enabled ? 0 : 10;
            }
            counter = 3;
            wasVisible = renderer.enabled;
        }
    }
}
