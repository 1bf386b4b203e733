// The start: the host's part and no more. Starts the game stand-in, loads Jotunn and the plug-in as
// BepInEx does, places a pond beside the player, runs frames and prints what the player would see.
using System;
using BepInEx.Bootstrap;
using RunicLilyPads;
using UnityEngine;

Game.Start();
Chainloader.Load(typeof(Jotunn.Main));
Chainloader.Load(typeof(WaterGardensKoi.Plugin));
Engine.Frame();
var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
for (int second = 1; second <= 3; second++)
{
    Engine.Run(1);
    Console.WriteLine($"After {second} s, the koi in the pond at {pond.transform.position}:");
    foreach (var koi in pond.GetComponentsInChildren<SkinnedMeshRenderer>()) Console.WriteLine($"  {koi.name["pond_koi_".Length..]} at {koi.transform.position}");
}
