using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plug-in's Harmony patches and the engine's objects are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaterGardensKoi.Tests
{
    /// <summary>The host's part, as the start does it: a new world with Jotunn and the plug-in loaded.</summary>
    internal static class World
    {
        internal static StringWriter Log;
        internal static Player Start(Action beforeLoad = null)
        {
            Console.SetOut(Log = new StringWriter());
            var player = Game.Start();
            beforeLoad?.Invoke();
            Chainloader.Load(typeof(Jotunn.Main));
            Chainloader.Load(typeof(Plugin));
            Engine.Frame();
            return player;
        }
        internal static Transform[] Koi(Component pond, bool includeInactive = false) => pond.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive).Select(koi => koi.transform).ToArray();
        /// <summary>The newest live button with that label.</summary>
        internal static Button Button(string label) => Resources.FindObjectsOfTypeAll<Button>().Last(button => button.GetComponentInChildren<TMP_Text>().text == label);
        internal static Slider Slider(string label) => Resources.FindObjectsOfTypeAll<Slider>().Last(slider => slider.name == label + " slider");
    }
}
