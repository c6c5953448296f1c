/*
 * Sets the Animator speed from SpeedScale and, when RandomStart is set, restarts the current
 * layer-0 state at a random normalized time between 0 and 1. Without an Animator, nothing happens.
 */
using UnityEngine;

public class RandomAnimation : MonoBehaviour
{
    public bool RandomStart;
    public float SpeedScale = 1;

    void Start()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.speed = SpeedScale;
            if (!RandomStart)
            {
                return;
            }
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            animator.Play(state.fullPathHash, 0, Random.Range(0f, 1f));
        }
    }
}
