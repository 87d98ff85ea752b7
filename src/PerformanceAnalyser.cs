/*
 * Logs per-frame player position, rotation, velocity and frame rate to a CSV file while Enabled is
 * set. Update ticks an FPSCounter and a PlayerTracker every frame, packs their latest values into
 * a Snapshot and writes one line, and OnDestroy closes the writer. Start opens the writer only if
 * Enabled is already true, and Update and OnDestroy assume it exists whenever Enabled is true, so
 * the flag needs its final value before Start runs.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public class PerformanceAnalyser : MonoBehaviour
{
    private string _outPath;
    private FPSCounter _fpsCounter;
    private TextWriter _outStream;

    private GameObject _player;
    private PlayerTracker _playerTracker;
    private string _randString = string.Empty;

    public bool Enabled;
    public string OutPathLocal = "dump.csv";

    private void Start()
    {
        _fpsCounter = new FPSCounter();
        _playerTracker = new PlayerTracker();

        if (!Enabled)
            return;

        // Colons from the short time become dashes, and Random.value (0 to 1) is appended so runs
        // started in the same minute get different names.
        _randString = DateTime.Now.ToShortTimeString().Replace(':','-') + UnityEngine.Random.value;

        // No separator is inserted, so the generated name is appended directly to the data folder
        // path.
        _outPath = Application.dataPath + _randString + OutPathLocal;
        _outStream = new StreamWriter(_outPath);
    }

    private void Update()
    {
        _fpsCounter.Update();
        _playerTracker.Update();

        if (!Enabled)
            return;

        var snapshot = new Snapshot(_playerTracker.PlayerPosition, _playerTracker.PlayerRotation, _playerTracker.PlayerVelocity, _fpsCounter.FPS);

        _outStream.WriteLine(snapshot.Serialise());
    }

    private void OnDestroy()
    {
        if (!Enabled)
            return;
        
        _outStream.Close();
    }

    public class FPSCounter
    {        
        /// <summary>
        /// How often should the number be updated
        /// </summary>
        public float FPSUpdateInterval = 0.5f;
        public float FPS;

        // Internal variables
        private float _accum; // Time accumulated over the interval
        private int _frames; // Frames drawn over the interval

        /// <summary>
        /// Averages over whole intervals: with the 0.5 s default, 30 frames summing to 0.51 s give
        /// FPS = 30 / 0.51 ≈ 58.82. FPS stays 0 until the first interval ends.
        /// </summary>
        public void Update()
        {
            // Sum frame time
            _accum += Time.deltaTime;

            // Update sample count
            _frames++;

            // Interval ended - log and start new interval
            if (_accum > FPSUpdateInterval)
            {
                // Display two fractional digits (f2 format)
                FPS = _frames / _accum;
                var fpsText = string.Format("{0:F2} FPS", FPS);
                DebugHelper.Dump(fpsText, 0, DebugLoggingLevel.High);
                this._accum = 0f;
                this._frames = 0;
            }
        }
    }

    public class PlayerTracker
    {
        private GameObject _playerGameObject;

        public Vector3 PlayerPosition;
        public Vector3 PlayerRotation;
        public Vector3 PlayerVelocity;

        public void Update()
        {
            if (_playerGameObject == null)
            {
                // The first call only looks the player up and returns, so the vectors stay zero,
                // and snapshots log zeros, until a focused player is found; Unity's null check
                // also treats a destroyed player as missing.
                _playerGameObject = Singleton<GameManager>.Instance.FocusedPlayer;
                return;
            }

            PlayerPosition = _playerGameObject.transform.position;
            PlayerRotation = _playerGameObject.transform.rotation.eulerAngles;
            PlayerVelocity = _playerGameObject.GetComponentByInterface<CharacterMotorSimple>().CurrentVelocity;
        }
    }

    public struct Snapshot
    {
        private Vector3 _playerPosition;
        private Vector3 _playerRotation;
        private Vector3 _playerVelocity;
        private readonly float _frameRate;

        public Snapshot(Vector3 playerPosition, Vector3 playerRotation, Vector3 playerVelocity, float frameRate)
        {
            _playerPosition = playerPosition;
            _playerRotation = playerRotation;
            _playerVelocity = playerVelocity;
            _frameRate = frameRate;
        }

        public string Serialise()
        {
            // Ten comma-separated numbers in the order position xyz, rotation xyz, velocity xyz,
            // frame rate; no header row is written.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", _playerPosition.x, _playerPosition.y, _playerPosition.z, _playerRotation.x, _playerRotation.y, _playerRotation.z, _playerVelocity.x, _playerVelocity.y, _playerVelocity.z, _frameRate);
        }
    }


}
