/*
 * Keeps a networked day/night clock: game time is ServerStartGameTime plus elapsed server time
 * scaled by TimeScale, cached per frame. A curve remaps the hour so day and night take their
 * configured shares. The server sends start time, offset and lengths on change, when hosting
 * begins, every five minutes and when a ready client asks; clients apply them and rebuild the
 * curve.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using ArabicSupport;

public class TimeManager : Singleton<TimeManager> {
	
	private GameTime _currentGameTime;
	private bool _hasCache = false;
	private double _serverStartRealTime;
	
	public UnityEngine.Events.UnityEvent OnTimeParametersUpdated;

	// GameTime @ server start
	public GameTime ServerStartGameTime;	
	public bool UpdateClientTime;

	// [Deprecated - use DayLength and NightLength instead]
	public float TimeScale {
		get {
			// Gives game seconds per real second: the defaults 900 + 420 give about 65.45, a
			// 22-minute cycle.
			return ((24f * 60f * 60f))/(DayLength+NightLength);
		}		
	}
	public float DayLengthInRealMinutes
	{
		get	
		{
			return 1f/TimeScale*60f*24f;
		}
	}
    [SerializeField]
	private float _dayLength = 15*60f;
	public float DayLength {
		get {
			return _dayLength;
		}
		set {
			// Near-equal values skip invalidation and its rebroadcast.
			if(Mathf.Approximately(_dayLength, value))
				return;
			_dayLength = value;
			InvalidateTimeParamters();
		}
	}
    [SerializeField]
	private float _initialTimeOffset = 22000;
	public float InitialTimeOffset {
		get {
			return _initialTimeOffset;
		}
		set {
			if(Mathf.Approximately(_initialTimeOffset, value))
				return;
			_initialTimeOffset = value;
			ServerStartGameTime = new GameTime(_initialTimeOffset);
			UpdateClientTime = true;
			InvalidateTimeParamters();
		}
	}
    [SerializeField]
	private float _nightLength = 7*60f;
	public float NightLength {
		get {
			return _nightLength;
		}
		set {
			if(Mathf.Approximately(_nightLength, value))
				return;
			_nightLength = value;
			InvalidateTimeParamters();
		}
	}
	
	AnimationCurve _biasedTimeCurve = AnimationCurve.Linear(0f,0f,24f,24f);
	
	public override void Awake() 
	{
		base.Awake();
		ServerStartGameTime = new GameTime(_initialTimeOffset);
		// Elapsed game time counts from the server time at Awake until a sync or seed replaces it.
		_serverStartRealTime = uLink.NetworkTime.serverTime;
		Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
		// Until UpdateBiasCurve runs, the curve stays the identity line.
		OnTimeParametersUpdated.AddListener(UpdateBiasCurve);
		
		// send out heartbeat messages every so often in case a client misses one
		StartCoroutine(Heartbeat());
	}

	private IEnumerator Heartbeat() {
		WaitForSeconds waiter = new WaitForSeconds(5f*60f);
		// never end
		while(true) {
			// Waits first, so the first heartbeat goes out five minutes after Awake.
			yield return waiter;
			if(uLink.Network.isServer && Singleton<GameManager>.Instance.GameState == EGameState.Hosting) {
				this.RPC("RPCUpdateClientClock", uLink.RPCMode.Others, _serverStartRealTime,InitialTimeOffset,DayLength,NightLength);
			}
		}
	}
	
	public void UpdateBiasCurve() {
		ApplyTimeBias(ref _biasedTimeCurve, DayLength, NightLength);
	}
	
	public float GetBiasedTime() {
		// DayPercentage scaled to 0–24 is the curve's input; 6 and 18 on the output bound the day.
		return _biasedTimeCurve.Evaluate(GetCurrentGameTime().DayPercentage*24f);
	}
	
	public bool GetIsDay() {
		return Mathfx.Between(GetBiasedTime(), 6f, 18f);
	}
	
	public GameTime GetCurrentGameTime() {
		if(!_hasCache) {
			_currentGameTime = GetGameTimeFromOffset();
		}
		// The cache lasts until LateUpdate clears it, so calls within a frame share one time.
		_hasCache = true;
		return _currentGameTime;
	}
	
	public static void ApplyTimeBias(ref AnimationCurve curve, float dayLengthInMinutes, float nightLengthInMinutes) {
		float sunRatio = dayLengthInMinutes/(dayLengthInMinutes+nightLengthInMinutes);
		// Defaults give sunRatio 900/1320 ≈ 0.68, so linear hours 3.82 to 20.18 map onto 6 to 18.
		float sunStart = 12f-(sunRatio/2f)*24f;
		float sunEnd = 12f+(sunRatio/2f)*24f;
		
		var keyframes = new Keyframe[] {
			new Keyframe(0f, 0f),
			new Keyframe(sunStart, 6f),
			new Keyframe(sunEnd, 18f),
			new Keyframe(24f, 24f),
			};
		curve.keys = keyframes;
		
		curve.preWrapMode = WrapMode.Clamp;
		curve.postWrapMode = WrapMode.Clamp;
		
		AnimationCurveUtility.CalculateLinearTangents(keyframes);
		for(int i = 1; i < keyframes.Length-1; ++i) {
			curve.SmoothTangents(i,0f);
		}
		
		curve.keys = keyframes;
		
		curve.preWrapMode = WrapMode.Loop;
		// Loop makes times past 24 repeat the daily mapping.
		curve.postWrapMode = WrapMode.Loop;
	}
	
	private void OnGameStateChange(EGameState oldState, EGameState newState) {
		// if the new state is hosting I would like to invalidate
		if(newState == EGameState.Hosting) {
			InvalidateTimeParamters();
		} 
		// if we're a client request an update on time params
		else if(newState == EGameState.ClientReady) {
			// The server answers this request to the sender only.
			this.RPC("RPCClientRequestSync", uLink.RPCMode.Server);
		}
	}
	
	public void InvalidateTimeParamters() {
		// New parameters move the clock, so this frame's cached time is stale.
		_hasCache = false;
		OnTimeParametersUpdated.Invoke();
		// if we're the server, invalidate the time for everyone else (once hosting, when the view
		// is registered; the switch to hosting broadcasts the parameters then)
		if(uLink.Network.isServer && Singleton<GameManager>.Instance.GameState == EGameState.Hosting) {
			// Dropping the old buffered call first leaves late joiners only the newest parameters.
			RemoveRPCsByName("RPCUpdateClientClock");
			this.RPC( "RPCUpdateClientClock", uLink.RPCMode.OthersBuffered, _serverStartRealTime, InitialTimeOffset, _dayLength, _nightLength);
		}
	}
	
	public void SeedTime( double time ) {
		_serverStartRealTime = uLink.NetworkTime.serverTime;
		UpdateClientTime = true;
	}
	
	void LateUpdate() {
		// Clears the per-frame cache after all Update calls.
		_hasCache = false;
	}
	
	public GameTime GetGameTimeFromOffset() {
		double offset = uLink.NetworkTime.serverTime - _serverStartRealTime;
		// For example, 10 real seconds at the default scale become an offset of about 654.5.
		offset *= TimeScale;
		return ServerStartGameTime + new GameTime(offset);		
	}
	
	[uLink.RPC]
	void RPCUpdateClientClock( double serverStart, float initialTimeOffset, float dayLength, float nightLength, uLink.NetworkMessageInfo info ) {
		// server doesn't need to perform this operation
		if(uLink.Network.isServer)
			return;
		_serverStartRealTime = serverStart;
		// The property setter rebuilds ServerStartGameTime when the offset differs.
		InitialTimeOffset = initialTimeOffset;
		_dayLength = dayLength;
		_nightLength = nightLength;
		// Rebuilds the bias curve and clears the cache; the rebroadcast is server-only, so it
		// stays local here.
		InvalidateTimeParamters();
	}
	
	[uLink.RPC]
	void RPCClientRequestSync( uLink.NetworkMessageInfo info ) {
		// only the server
		if(uLink.Network.isServer) {
			this.RPC( "RPCUpdateClientClock", info.sender, _serverStartRealTime, InitialTimeOffset, _dayLength, _nightLength);
		}
	}
}
