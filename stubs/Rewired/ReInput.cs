// Stand-in for Rewired (input library): ReInput with the project's actions and input behaviours.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Rewired
{
    public enum InputActionType
    {
        Axis,
        Button
    }

    public sealed class InputAction
    {
        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; }
        public InputActionType type { get; }
        public bool userAssignable { get; }

        internal InputAction(int id, string name, InputActionType type, bool userAssignable)
        {
            this.id = id;
            this.name = name;
            // Here descriptiveName puts a space before each capital that follows a lower-case
            // letter, so "ConstructionMenu" gives "Construction Menu". Rewired takes the
            // descriptive name set for the action in its editor data.
            descriptiveName = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
            this.type = type;
            this.userAssignable = userAssignable;
        }
    }

    public sealed class InputBehavior
    {
        public float mouseXYAxisSensitivity = 1f;

        public string ToXmlString()
        {
            return new XElement("InputBehavior",
                new XAttribute("mouseXYAxisSensitivity", mouseXYAxisSensitivity.ToString("R", CultureInfo.InvariantCulture))).ToString();
        }

        public bool ImportXmlString(string xmlString)
        {
            try
            {
                XElement root = XElement.Parse(xmlString);
                mouseXYAxisSensitivity = float.Parse((string)root.Attribute("mouseXYAxisSensitivity"), CultureInfo.InvariantCulture);
                return true;
            }
            catch (System.Exception e) when (e is XmlException || e is System.FormatException || e is System.ArgumentNullException)
            {
                return false;
            }
        }
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();

            internal PlayerHelper()
            {
            }

            public Player GetPlayer(int playerId)
            {
                if (!_players.TryGetValue(playerId, out Player player))
                {
                    _players[playerId] = player = new Player();
                }
                return player;
            }
        }

        public sealed class MappingHelper
        {
            // The actions the code names: buttons, the emote hotkeys (EEmoteType names) and the
            // look-vertical axis, whose id 30 ControlMenuManager treats as the invert-Y axis.
            private static readonly string[] ButtonNames =
            {
                "PrimaryFire", "SecondaryFire", "Use", "Inventory", "TextChat", "Menu", "ConstructionMenu",
                "AutoEquip", "SplitStack", "VoiceChat", "EmoteMenu",
                "Salute", "Bird", "HandsUp", "Airhump", "Facepalm", "Surrender", "Point"
            };

            internal const int LookVerticalId = 30;

            private readonly List<InputAction> _actions = new List<InputAction>();
            private readonly Dictionary<(int, int), InputBehavior> _behaviors = new Dictionary<(int, int), InputBehavior>();

            internal MappingHelper()
            {
                for (int i = 0; i < ButtonNames.Length; i++)
                {
                    _actions.Add(new InputAction(i, ButtonNames[i], InputActionType.Button, true));
                }
                _actions.Add(new InputAction(LookVerticalId, "LookVertical", InputActionType.Axis, false));
            }

            public IList<InputAction> Actions => _actions.AsReadOnly();

            internal InputAction GetAction(string name)
            {
                return _actions.Find(a => a.name == name);
            }

            public InputBehavior GetInputBehavior(int playerId, int behaviorId)
            {
                if (!_behaviors.TryGetValue((playerId, behaviorId), out InputBehavior behavior))
                {
                    _behaviors[(playerId, behaviorId)] = behavior = new InputBehavior();
                }
                return behavior;
            }
        }
    }
}
