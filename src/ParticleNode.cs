using System;
using UnityEngine;

/// <summary>
/// Plays the particle systems of this object and its children; while blocked, Play does nothing.
/// </summary>
public class ParticleNode : MonoBehaviour
{
	public bool blocked = false;

	public void Play()
	{
		if (blocked) {
			return;
		}
		ForAllParticles(p => p.Play());
	}

	public void ForAllParticles(Action<ParticleSystem> action)
	{
		foreach (var p in GetComponentsInChildren<ParticleSystem>()) {
			action(p);
		}
	}
}
