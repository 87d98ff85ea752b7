/*
 * Runs queued director events on the server. It starts disabled, together with the event producers
 * on its GameObject, and the Hosting state turns both on; while it is disabled, EnqueueEvent drops
 * events. Every state change also copies the level's playable bounds into the static
 * PlayableBounds when a LevelRootRegister exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerDirector : Singleton<ServerDirector>
{
	private List<IDirectorEvent> _eventQueue;
	private LevelRootRegister _rootRegister;
	public static Bounds PlayableBounds;

	private ServerDirectorEventProducer[] _producers;

	public override void Awake()
	{
		base.Awake();

		_eventQueue = new List<IDirectorEvent>();
		GameManager.Instance.OnGameStateChange += OnGameStateChange;
		enabled = false;
		_producers = gameObject.GetComponents<ServerDirectorEventProducer>();

		for (int i = 0; i < _producers.Length; ++i)
		{
			_producers[i].enabled = false;
		}
	}

	private void OnEnable()
	{
		if (_eventQueue != null)
		{
			_eventQueue.Clear();
		}
	}
	
	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		if (newState == EGameState.Hosting)
		{
			enabled = true;

			for (int i = 0; i < _producers.Length; ++i)
			{
				_producers[i].enabled = true;
			}
		}

		_rootRegister = FindObjectOfType<LevelRootRegister>();
		if (_rootRegister)
		{
			PlayableBounds = _rootRegister.PlayableLevelBounds;
		}
	}

	public void EnqueueEvent(IDirectorEvent newEvent)
	{
		if(!enabled)
		{
			Debug.LogWarning("Could not queue event in Director as it is currently disabled.");
			return;
		}
		_eventQueue.Add(newEvent);
	}

	private void Update()
	{
		// Runs the newest event first. Events enqueued during Trigger are appended past i and wait
		// for the next frame.
		for (int i = _eventQueue.Count - 1; i >= 0; --i)
		{
			_eventQueue[i].Trigger();
			_eventQueue.RemoveAt(i);
		}
	}
}
