/*
 * Plays a reusable touch effect. Init must run first: it caches the Animator and child particles,
 * stops them and parks the object off-screen. Each Show restarts the animation from its start at
 * the touch position and schedules deactivation after 0.5 seconds.
 */
using UnityEngine;
using System.Collections;

internal class TouchAnim : MonoBehaviour
{
    Animator animator;
    ParticleSystem particle;

    Coroutine hideCoroutine;
    const float Duration = 0.5f;

    public void Init()
    {
        animator = GetComponent<Animator>();
        particle = GetComponentInChildren<ParticleSystem>();
        particle.Stop();
        transform.position = new Vector3(-1000, 0, 0);
    }

    public void Show(Vector3 pos)
    {
        gameObject.SetActive(true);
        animator.Play("Effect_touch", 0, 0);

        particle.Play();
        transform.position = pos;

		// Stopping the previous timer keeps an earlier touch from hiding a newer one early.
		if (hideCoroutine != null)
        {
            StopCoroutine(hideCoroutine);
        }

        hideCoroutine = StartCoroutine(Hide());
    }

    IEnumerator Hide()
    {
        yield return new WaitForSeconds(Duration);
        gameObject.SetActive(false);
    }
}
