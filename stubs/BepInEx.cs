// Stand-in for BepInEx, the loader of the game's plug-ins: the plug-in base class with its logger,
// the plug-in attributes, and the loader that puts a plug-in on a GameObject so that it wakes.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }
        protected BaseUnityPlugin() { Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to the console, as BepInEx's console log does.</summary>
    public sealed class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Loads a plug-in: its own GameObject, named by its GUID, with the plug-in on it.</summary>
        public static BaseUnityPlugin Load(Type plugin)
        {
            var info = plugin.GetCustomAttribute<BepInPlugin>() ?? throw new ArgumentException(plugin + " has no BepInPlugin attribute.");
            return (BaseUnityPlugin)new GameObject(info.GUID).AddComponent(plugin);
        }
    }
}
