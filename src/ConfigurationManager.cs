/*
 * Declares an empty singleton class that adds no members of its own.
 */
using UnityEngine;
using System.Xml.Serialization;
using Pathfinding.Ionic.Zip;

public class ConfigurationManager : Singleton<ConfigurationManager>
{
}
