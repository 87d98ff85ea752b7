// Stand-in for Rewired (input library): controller maps, their element maps and XML form.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Only Keyboard and Mouse are defined here, while Rewired also has Joystick and Custom
    /// controller types.
    /// </summary>
    public enum ControllerType
    {
        Keyboard,
        Mouse
    }

    public enum ControllerElementType
    {
        Axis,
        Button
    }

    /// <summary>
    /// Only Full is defined here, while Rewired's AxisRange also has Positive and Negative.
    /// </summary>
    public enum AxisRange
    {
        Full
    }

    /// <summary>
    /// Only None is defined here, while Rewired's flags also name modifier keys such as Control,
    /// Alt and Shift.
    /// </summary>
    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0
    }

    /// <summary>
    /// Only Positive is defined here, while Rewired's Pole also has Negative.
    /// </summary>
    public enum Pole
    {
        Positive
    }

    public struct ElementAssignment
    {
        public ControllerType controllerType;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public KeyCode keyboardKey;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;

        /// <summary>
        /// The axisRange and modifierKeyFlags arguments are accepted but not stored, whereas
        /// Rewired's ElementAssignment keeps both as fields.
        /// </summary>
        public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId = -1)
        {
            this.controllerType = controllerType;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.keyboardKey = keyboardKey;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.invert = invert;
            this.elementMapId = elementMapId;
        }

        // The short form is made from mouse polls, so it binds a mouse button.
        public ElementAssignment(int elementIdentifierId, int actionId, bool invert)
            : this(ControllerType.Mouse, ControllerElementType.Button, elementIdentifierId, AxisRange.Full, KeyCode.None, ModifierKeyFlags.None, actionId, Pole.Positive, invert)
        {
        }
    }

    public sealed class ActionElementMap
    {
        public int id;
        public int actionId;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public string elementIdentifierName;
        public KeyCode keyCode;
        public Pole axisContribution;
        public bool invert;
    }

    public abstract class ControllerMap
    {
        private static readonly string[] MouseElementNames =
        {
            "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button", "Middle Mouse Button"
        };

        private readonly List<ActionElementMap> _maps = new List<ActionElementMap>();
        private int _nextId;

        public bool enabled = true;

        public abstract ControllerType controllerType { get; }

        public IEnumerable<ActionElementMap> AllMaps => _maps;

        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            if (assignment.controllerType != controllerType)
            {
                return false;
            }
            ActionElementMap map = _maps.Find(m => m.id == assignment.elementMapId);
            if (map == null)
            {
                map = new ActionElementMap { id = _nextId++ };
                _maps.Add(map);
            }
            map.actionId = assignment.actionId;
            map.elementType = assignment.elementType;
            map.elementIdentifierId = assignment.elementIdentifierId;
            map.keyCode = assignment.keyboardKey;
            map.elementIdentifierName = ElementName(assignment.elementIdentifierId, assignment.keyboardKey);
            map.axisContribution = assignment.axisContribution;
            map.invert = assignment.invert;
            return true;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return _maps.RemoveAll(m => m.id == elementMapId) > 0;
        }

        public string ToXmlString()
        {
            XElement root = new XElement("ControllerMap", new XAttribute("controllerType", controllerType), new XAttribute("enabled", enabled));
            foreach (ActionElementMap m in _maps)
            {
                root.Add(new XElement("ActionElementMap",
                    new XAttribute("id", m.id),
                    new XAttribute("actionId", m.actionId),
                    new XAttribute("elementType", m.elementType),
                    new XAttribute("elementIdentifierId", m.elementIdentifierId),
                    new XAttribute("elementIdentifierName", m.elementIdentifierName ?? string.Empty),
                    new XAttribute("keyCode", m.keyCode),
                    new XAttribute("axisContribution", m.axisContribution),
                    new XAttribute("invert", m.invert)));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Reads a map written by ToXmlString; null when the text is not such a map.</summary>
        internal static T FromXml<T>(string xml) where T : ControllerMap, new()
        {
            try
            {
                XElement root = XElement.Parse(xml);
                T map = new T();
                if (root.Name != "ControllerMap" || (string)root.Attribute("controllerType") != map.controllerType.ToString())
                {
                    return null;
                }
                map.enabled = (bool)root.Attribute("enabled");
                foreach (XElement e in root.Elements("ActionElementMap"))
                {
                    ActionElementMap m = new ActionElementMap
                    {
                        id = (int)e.Attribute("id"),
                        actionId = (int)e.Attribute("actionId"),
                        elementType = Enum.Parse<ControllerElementType>((string)e.Attribute("elementType")),
                        elementIdentifierId = (int)e.Attribute("elementIdentifierId"),
                        elementIdentifierName = (string)e.Attribute("elementIdentifierName"),
                        keyCode = Enum.Parse<KeyCode>((string)e.Attribute("keyCode")),
                        axisContribution = Enum.Parse<Pole>((string)e.Attribute("axisContribution")),
                        invert = (bool)e.Attribute("invert")
                    };
                    map._maps.Add(m);
                    map._nextId = Math.Max(map._nextId, m.id + 1);
                }
                return map;
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }

        internal void Bind(int actionId, ControllerElementType elementType, int elementId, KeyCode key)
        {
            ReplaceOrCreateElementMap(new ElementAssignment(controllerType, elementType, elementId, AxisRange.Full, key, ModifierKeyFlags.None, actionId, Pole.Positive, false));
        }

        private string ElementName(int elementId, KeyCode key)
        {
            if (controllerType == ControllerType.Keyboard)
            {
                return key.ToString();
            }
            return MouseElementName(elementId);
        }

        internal static string MouseElementName(int elementId)
        {
            return elementId >= 0 && elementId < MouseElementNames.Length ? MouseElementNames[elementId] : "Mouse Button " + elementId;
        }
    }

    public sealed class KeyboardMap : ControllerMap
    {
        public override ControllerType controllerType => ControllerType.Keyboard;
    }

    public sealed class MouseMap : ControllerMap
    {
        public override ControllerType controllerType => ControllerType.Mouse;
    }
}
