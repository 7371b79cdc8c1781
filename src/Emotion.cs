/*
 * Unity component whose only content is a nested enum listing emotion kinds.
 */
using UnityEngine;

public class Emotion : MonoBehaviour
{
    public enum types
    {
        /// <summary>
        /// None is the first member, so it is value zero and the enum's default.
        /// </summary>
        None, Love, Fear, Kindness, Apathy,
        Understanding, Lust, Bravery, Peace,
        Trust, Blame,
        Regret, Infamy, Forgiveness, Despair,
        Acceptance, Affliction, Rage, Pride, Goodwill
    };
}
