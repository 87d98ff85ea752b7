/*
 * Base for producers that start their Think coroutine from Start and pass events to the
 * ServerDirector queue through SendEvent.
 */
using System.Collections;
using UnityEngine;

public abstract class ServerDirectorEventProducer : MonoBehaviour
{
	public float ThinkSpeed = 1.0f;
	public bool Enabled;

	private ServerDirector _director;

	public abstract IEnumerator Think();

	private void Start()
	{
		_director = ServerDirector.Instance;
		StartCoroutine(Think());
	}

	protected void SendEvent(IDirectorEvent newEvent)
	{
		_director.EnqueueEvent(newEvent);
	}

	protected static bool DoRoll(float p)
	{
		float rand = Random.value;
		// Returns true with chance p; a p of 0 or less never passes.
		if (rand < p) { return true; }
		return false;
	}
}
