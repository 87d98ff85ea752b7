// Stand-in for Rewired (input library): a player's buttons, input events and controller maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        ButtonJustReleased,
        ButtonDoublePressed,
        BoolButtonDown
    }

    public struct InputActionEventData
    {
        public readonly string actionName;
        public readonly InputActionEventType eventType;
        private readonly bool _button;

        internal InputActionEventData(string actionName, InputActionEventType eventType, bool button)
        {
            this.actionName = actionName;
            this.eventType = eventType;
            _button = button;
        }

        public bool GetButton()
        {
            return _button;
        }
    }

    public struct ControllerPollingInfo
    {
        public bool success;
        public int elementIdentifierId;
        public string elementIdentifierName;
        public KeyCode keyboardKey;
    }

    public sealed class Player
    {
        private const long DoublePressMilliseconds = 300;

        private readonly HashSet<string> _pressed = new HashSet<string>();
        private readonly Dictionary<string, long> _lastPress = new Dictionary<string, long>();
        private readonly List<(Action<InputActionEventData> callback, UpdateLoopType loop, InputActionEventType type, string action)> _delegates =
            new List<(Action<InputActionEventData>, UpdateLoopType, InputActionEventType, string)>();

        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player()
        {
        }

        public bool GetButton(string actionName)
        {
            return _pressed.Contains(actionName);
        }

        /// <summary>
        /// Stand-in hook (there is no input device): presses or releases the named action's button
        /// and fires the matching input events. A second press within 0.3 s is a double press.
        /// </summary>
        public void SetButton(string actionName, bool pressed)
        {
            if (pressed ? !_pressed.Add(actionName) : !_pressed.Remove(actionName))
            {
                return;
            }
            if (!pressed)
            {
                Fire(actionName, InputActionEventType.ButtonJustReleased, false);
                return;
            }
            long now = Environment.TickCount64;
            bool doublePress = _lastPress.TryGetValue(actionName, out long last) && now - last <= DoublePressMilliseconds;
            _lastPress[actionName] = doublePress ? long.MinValue / 2 : now;
            Fire(actionName, InputActionEventType.ButtonJustPressed, true);
            Fire(actionName, InputActionEventType.BoolButtonDown, true);
            if (doublePress)
            {
                Fire(actionName, InputActionEventType.ButtonDoublePressed, true);
            }
        }

        /// <summary>
        /// Events fire at once, inside SetButton, instead of during the chosen update loop as
        /// Rewired dispatches them. Here updateLoop only has to match for RemoveInputEventDelegate
        /// to find the delegate.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName)
        {
            _delegates.Add((callback, updateLoop, eventType, actionName));
        }

        /// <summary>Without an action name, the delegate is removed for every action.</summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName = null)
        {
            _delegates.RemoveAll(d => d.callback == callback && d.loop == updateLoop && d.type == eventType && (actionName == null || d.action == actionName));
        }

        /// <summary>
        /// This stub ignores userAssignableMapsOnly, so maps of every kind are included. Rewired
        /// leaves out maps that are not user-assignable when it is true.
        /// </summary>
        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
        {
            return new PlayerSaveData(controllers.maps);
        }

        private void Fire(string actionName, InputActionEventType eventType, bool button)
        {
            InputActionEventData data = new InputActionEventData(actionName, eventType, button);
            foreach (var d in _delegates.ToArray())
            {
                if (d.type == eventType && d.action == actionName)
                {
                    d.callback(data);
                }
            }
        }

        public sealed class ControllerHelper
        {
            public readonly Keyboard Keyboard = new Keyboard();
            public readonly Mouse Mouse = new Mouse();
            public readonly MapHelper maps = new MapHelper();

            internal ControllerHelper()
            {
            }
        }

        public sealed class MapHelper
        {
            private readonly List<ControllerMap> _maps = new List<ControllerMap>();

            internal MapHelper()
            {
                LoadDefaultMaps(ControllerType.Keyboard);
                LoadDefaultMaps(ControllerType.Mouse);
            }

            internal IEnumerable<T> Maps<T>() where T : ControllerMap => _maps.OfType<T>();

            /// <summary>
            /// The default bindings are fixed in code here, whereas Rewired loads the defaults set
            /// up in its Input Manager data.
            /// </summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                ClearMaps(controllerType, false);
                if (controllerType == ControllerType.Keyboard)
                {
                    KeyboardMap map = new KeyboardMap();
                    BindKey(map, "Use", KeyCode.E);
                    BindKey(map, "Inventory", KeyCode.Tab);
                    BindKey(map, "TextChat", KeyCode.Return);
                    BindKey(map, "Menu", KeyCode.Escape);
                    BindKey(map, "ConstructionMenu", KeyCode.Q);
                    BindKey(map, "AutoEquip", KeyCode.LeftShift);
                    BindKey(map, "SplitStack", KeyCode.LeftControl);
                    BindKey(map, "VoiceChat", KeyCode.V);
                    BindKey(map, "EmoteMenu", KeyCode.G);
                    _maps.Add(map);
                }
                else
                {
                    MouseMap map = new MouseMap();
                    map.Bind(ReInput.mapping.GetAction("PrimaryFire").id, ControllerElementType.Button, 3, KeyCode.None);
                    map.Bind(ReInput.mapping.GetAction("SecondaryFire").id, ControllerElementType.Button, 4, KeyCode.None);
                    map.Bind(ReInput.MappingHelper.LookVerticalId, ControllerElementType.Axis, 1, KeyCode.None);
                    _maps.Add(map);
                }
            }

            private static void BindKey(KeyboardMap map, string actionName, KeyCode key)
            {
                map.Bind(ReInput.mapping.GetAction(actionName).id, ControllerElementType.Button, (int)key, key);
            }

            public void SetAllMapsEnabled(bool state)
            {
                foreach (ControllerMap map in _maps)
                {
                    map.enabled = state;
                }
            }

            /// <summary>
            /// This stub ignores userAssignableOnly, so every map of the controller type is
            /// removed. Rewired keeps maps that are not user-assignable when it is true.
            /// </summary>
            public void ClearMaps(ControllerType controllerType, bool userAssignableOnly)
            {
                _maps.RemoveAll(m => m.controllerType == controllerType);
            }

            /// <summary>
            /// This stub ignores controllerId, so the map is not tied to any controller, unlike
            /// Rewired, which adds it to that controller.
            /// </summary>
            public bool AddMapFromXml<T>(int controllerId, string xml) where T : ControllerMap, new()
            {
                T map = ControllerMap.FromXml<T>(xml);
                if (map == null)
                {
                    return false;
                }
                _maps.Add(map);
                return true;
            }

            /// <summary>The first element map bound to the named action, or null.</summary>
            public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
            {
                InputAction action = ReInput.mapping.GetAction(actionName);
                foreach (ControllerMap map in _maps)
                {
                    if (action == null || (skipDisabledMaps && !map.enabled))
                    {
                        continue;
                    }
                    foreach (ActionElementMap element in map.AllMaps)
                    {
                        if (element.actionId == action.id)
                        {
                            return element;
                        }
                    }
                }
                return null;
            }
        }
    }

    public sealed class Keyboard
    {
        private readonly List<KeyCode> _held = new List<KeyCode>();

        internal Keyboard()
        {
        }

        /// <summary>
        /// Stand-in hook (there is no keyboard): holds or lets go of a key.
        /// </summary>
        public void SetKey(KeyCode key, bool pressed)
        {
            _held.Remove(key);
            if (pressed)
            {
                _held.Add(key);
            }
        }

        // The first key held, if any.
        public ControllerPollingInfo PollForFirstKey()
        {
            if (_held.Count == 0)
            {
                return new ControllerPollingInfo();
            }
            KeyCode key = _held[0];
            return new ControllerPollingInfo { success = true, elementIdentifierId = (int)key, elementIdentifierName = key.ToString(), keyboardKey = key };
        }
    }

    public sealed class Mouse
    {
        private readonly List<int> _held = new List<int>();

        internal Mouse()
        {
        }

        /// <summary>
        /// Stand-in hook (there is no mouse): holds or lets go of a button by its element id
        /// (3 left, 4 right, 5 middle).
        /// </summary>
        public void SetButton(int elementId, bool pressed)
        {
            _held.Remove(elementId);
            if (pressed)
            {
                _held.Add(elementId);
            }
        }

        // The first button held, if any.
        public ControllerPollingInfo PollForFirstButton()
        {
            if (_held.Count == 0)
            {
                return new ControllerPollingInfo();
            }
            int id = _held[0];
            return new ControllerPollingInfo { success = true, elementIdentifierId = id, elementIdentifierName = ControllerMap.MouseElementName(id) };
        }
    }

    public sealed class KeyboardMapSaveData
    {
        public readonly KeyboardMap keyboardMap;

        internal KeyboardMapSaveData(KeyboardMap map)
        {
            keyboardMap = map;
        }
    }

    public sealed class MouseMapSaveData
    {
        private readonly MouseMap _map;

        internal MouseMapSaveData(MouseMap map)
        {
            _map = map;
        }

        public T GetMap<T>() where T : ControllerMap
        {
            return _map as T;
        }
    }

    /// <summary>The player's live maps, so edits made through it change the player's bindings.</summary>
    public sealed class PlayerSaveData
    {
        public readonly KeyboardMapSaveData[] keyboardMapSaveData;
        public readonly MouseMapSaveData[] mouseMapSaveData;

        internal PlayerSaveData(Player.MapHelper maps)
        {
            keyboardMapSaveData = maps.Maps<KeyboardMap>().Select(m => new KeyboardMapSaveData(m)).ToArray();
            mouseMapSaveData = maps.Maps<MouseMap>().Select(m => new MouseMapSaveData(m)).ToArray();
        }
    }
}
