/*
 * Animates a school of koi inside a pond piece and lets dropped food draw the fish to it. Each
 * KoiSchool takes its width and depth from the piece's private settings through reflection, its
 * water height from a static method found by name, and its fish counts and scale from a networked
 * text value. That data is polled every half second. Fish are built only while the local player is
 * within 60 units. Every frame each fish is placed from a function of the shared network clock, so
 * all clients see the same motion. PondFood joins the school beneath it; its owner timestamps it,
 * holds it at the surface and removes one item after three seconds of feeding.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RunicLilyPads;
using UnityEngine;
namespace WaterGardensKoi {
public sealed class KoiSchool : MonoBehaviour {
  /// <summary>
  /// Registry of live schools: Awake adds each school, OnDestroy removes it, and At and PondFood
  /// search it.
  /// </summary>
  internal static readonly List<KoiSchool> Schools = new List<KoiSchool>();
  private static readonly FieldInfo SettingsField = typeof(GardenPiece).GetField("Settings", BindingFlags.NonPublic | BindingFlags.Instance);
  /// <summary>
  /// Callers treat a negative infinity from Surface as no water reading and fall back to a local
  /// height.
  /// </summary>
  private static readonly Func<Vector3, float> Surface = (Func<Vector3, float>)Delegate.CreateDelegate(typeof(Func<Vector3, float>), typeof(GardenPiece).Assembly.GetType("RunicLilyPads.PondNetwork").GetMethod("WaterLevel", BindingFlags.NonPublic | BindingFlags.Static));
  internal GardenPiece Pond;
  internal readonly List<PondFood> Food = new List<PondFood>();
  internal float Width = 6f;
  internal float Depth = 1.2f;
  internal float Water;
  internal KoiSettings Options = new KoiSettings();
  private ZNetView view;
  internal Transform[] fish;
  private Transform[][] bones;
  private Vector3[] returnFrom;
  /// <summary>
  /// Starts in the past so the 1.5-second return blend in Position stays off until feeding ends or
  /// the target food changes.
  /// </summary>
  private double returnStart = -10.0;
  private float next;
  /// <summary>
  /// Set in Awake from the world position, so each pond wanders differently but the same way on
  /// every client.
  /// </summary>
  private double seed;
  private bool near;
  private string lastOptions = "";
  private KoiSettings pending;
  private float pendingUntil;
  private PondFood previousFood;
  private bool previousFed;
  private KoiSplash splash;
  internal int Count => Options.Total;
  /// <summary>
  /// Dividing DateTime ticks by 1e7 gives seconds on the network clock; without ZNet, local time is
  /// used.
  /// </summary>
  internal static double Clock => ZNet.instance ? ZNet.instance.GetTime().Ticks / 1e7 : Time.timeAsDouble;
  private void Awake() { Pond = GetComponent<GardenPiece>(); view = GetComponent<ZNetView>(); seed = transform.position.x * .163 + transform.position.z * .087; Schools.Add(this); }
  private void OnDestroy() { Schools.Remove(this); foreach (var food in Food) if (food) food.School = null; }
  internal bool Live => Pond && view && view.IsValid();
  /// <summary>
  /// Invalid settings are dropped. A valid copy waits five seconds for this client to own the
  /// object, and Update writes it out.
  /// </summary>
  internal void QueueOptions(KoiSettings settings) { if (!settings.Valid) return; pending = settings.Copy(); pendingUntil = Time.time + 5f; }
  internal bool Inside(Vector3 point, float margin = 1f) { return KoiMath.Distance(Pond.Shape, Local(point).x, Local(point).z, Width) < margin; }
  private Vector3 Local(Vector3 point) { return Quaternion.Inverse(Quaternion.Euler(0, transform.eulerAngles.y, 0)) * (point - transform.position); }
  /// <summary>
  /// A point matches when it is inside the footprint and its height lies between 2 above the water
  /// and depth plus 0.5 below it. If ponds overlap, the one with the higher water wins.
  /// </summary>
  internal static KoiSchool At(Vector3 point) {
    KoiSchool result = null;
    foreach (var school in Schools) if (school && school.Live && school.Inside(point) && point.y <= school.Water + 2 && point.y >= school.Water - school.Depth - 0.5f && (!result || school.Water > result.Water)) result = school;
    return result;
  }
  /// <summary>
  /// Options are decoded again only when the stored text changes. A failed decode keeps the old
  /// options and leaves lastOptions unchanged, so the text is tried again on the next poll.
  /// </summary>
  internal void ReadSettings() { var local = (GardenSettings)SettingsField.GetValue(Pond); Width = local.Width; Depth = local.Depth; float level = Surface(transform.position); Water = float.IsNegativeInfinity(level) ? transform.position.y - .15f : level; string raw = view.GetZDO().GetString("koi_settings_v1", ""); if (raw != lastOptions && KoiSettings.TryDecode(raw, out var parsed)) { Options = parsed; lastOptions = raw; Rebuild(); } }
  /// <summary>
  /// The allowed radius shrinks with fish length so the body stays within the rim; shapes 2 and 3
  /// get a tighter factor. For example, Width 6, aspect 1, shape 0, length 0.44 gives 0.95 -
  /// 0.242/3 ≈ 0.87. Points beyond it are scaled back radially while keeping their height.
  /// </summary>
  internal Vector3 KeepInside(Vector3 point, int index) { var local = Local(point); float distance = (float)KoiMath.Distance(Pond.Shape, local.x, local.z, Width); float edge = Mathf.Clamp(.95f - Length(index) * .55f / (Width * .5f * (float)KoiMath.Aspect(Pond.Shape) * (Pond.Shape == 2 ? .6f : Pond.Shape == 3 ? .8f : 1)), .15f, .9f); if (distance <= edge) return point; local.x *= edge / distance; local.z *= edge / distance; var result = transform.position + Quaternion.Euler(0, transform.eulerAngles.y, 0) * local; result.y = point.y; return result; }
  /// <summary>
  /// Blends between a cruising depth, at most 0.65, and a near-surface depth. With Depth 1.2 and
  /// Scale 1 these are 0.65 and 0.025 below the surface.
  /// </summary>
  internal Vector3 Orbit(int index, double time) {
    KoiMotion.Wander(Pond.Shape, Width, time, index, seed, out double x, out double z);
    Vector3 point = KeepInside(transform.position + Quaternion.Euler(0, transform.eulerAngles.y, 0) * new Vector3((float)x, 0, (float)z), index);
    float surface = Surface(point);
    if (float.IsNegativeInfinity(surface)) surface = Water;
    float nominalDepth = Mathf.Min(Depth * .55f, .65f);
    float depth = Mathf.Min(.025f * Options.Scale, Depth * .15f);
    point.y = surface - Mathf.Lerp(nominalDepth, depth, (float)KoiMotion.SurfaceBlend(time, index, seed));
    return point;
  }
  /// <summary>
  /// Picks the food with the earliest nonzero timestamp and breaks ties by the smaller x, so every
  /// client picks the same item.
  /// </summary>
  internal PondFood Target() { PondFood result = null; foreach (var food in Food) if (food && food.StartTicks > 0) { if (!result || food.StartTicks < result.StartTicks || food.StartTicks == result.StartTicks && food.transform.position.x < result.transform.position.x) result = food; } return result; }
  /// <summary>
  /// index % 3 gives lengths of 0.44, 0.465 and 0.49, times Scale.
  /// </summary>
  internal float Length(int index) { return (.44f + index % 3 * .025f) * Options.Scale; }
  /// <summary>
  /// Spreads the fish evenly on a ring around the food, just under the water. With 3 fish the
  /// angles are 0, 120 and 240 degrees, and the radius is min(0.25×Scale, 0.12×Width).
  /// </summary>
  private Vector3 Destination(int index, PondFood food) { float angle = index * Mathf.PI * 2 / Mathf.Max(1, Count); float radius = Mathf.Min(.25f * Options.Scale, Width * .12f); Vector3 result = food.transform.position + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * radius; result.y = Water - .04f; return KeepInside(result, index); }
  /// <summary>
  /// The time the slowest fish needs to swim from where it was at the drop to its ring spot, at
  /// 0.65×Scale per second, with a floor of 1.5 s. A distance of 2.6 at Scale 1 gives 4 s.
  /// </summary>
  internal double GatherDuration(PondFood food) { if (!food) return 0; double foodTime = food.StartTicks / 1e7; double result = 1.5; for (int i = 0; i < Count; i++) result = Math.Max(result, Vector3.Distance(Orbit(i, foodTime), Destination(i, food)) / (.65 * Options.Scale)); return result; }
  /// <summary>
  /// Negative while the fish are still gathering; feeding lasts while this is from 0 up to 3.
  /// </summary>
  internal double FeedingElapsed(PondFood food, double now) { return now - food.StartTicks / 1e7 - food.GatherSeconds; }
  internal bool Feeding(PondFood food, double now) { return food && Count > 0 && FeedingElapsed(food, now) >= 0 && FeedingElapsed(food, now) < 3; }
  /// <summary>
  /// Without food, a fish follows its orbit, blended from returnFrom over 1.5 s after feeding ends.
  /// With food, it moves from its orbit position at the drop time toward its ring spot, bobs at the
  /// surface during the feeding window, and is then kept inside the pond.
  /// </summary>
  internal Vector3 Position(int index, double time, PondFood food = null) { if (!food) food = Target(); if (!food) { Vector3 orbit = Orbit(index, time); return returnFrom != null && index < returnFrom.Length && time - returnStart < 1.5 ? Vector3.Lerp(returnFrom[index], orbit, (float)KoiMath.Blend(time - returnStart, 1.5)) : orbit; } double foodTime = food.StartTicks / 1e7; Vector3 destination = Destination(index, food); Vector3 approach = Vector3.Lerp(Orbit(index, foodTime), destination, (float)KoiMath.Blend(time - foodTime, food.GatherSeconds)); double elapsed = FeedingElapsed(food, time); if (elapsed >= 0 && elapsed < 3) approach.y = Water + (-.04f + .012f * (float)Math.Sin(elapsed * 3 + index * 1.7)) * Options.Scale; return KeepInside(approach, index); }
  /// <summary>
  /// Only the current target can be eaten, and only once three seconds of feeding have passed.
  /// </summary>
  internal bool ReadyToEat(PondFood food, double now) { return food && Target() == food && Count > 0 && FeedingElapsed(food, now) >= 3; }
  /// <summary>
  /// Clears the fish and the feeding history. New fish are built only while the player is near;
  /// otherwise Update builds them later.
  /// </summary>
  private void Rebuild() { if (fish != null) foreach (var piece in fish) if (piece) Destroy(piece.gameObject); fish = null; bones = null; returnFrom = null; previousFood = null; previousFed = false; if (near && Count > 0) Build(); }
  /// <summary>
  /// Update animates six bones per fish, so KoiAssets.Build must return at least six.
  /// </summary>
  private void Build() {
    fish = new Transform[Count];
    bones = new Transform[Count][];
    returnFrom = new Vector3[Count];
    for (int i = 0; i < Count; i++) {
      fish[i] = new GameObject("pond_koi_" + KoiAssets.Names[Options.Variety(i)]).transform;
      fish[i].SetParent(transform, false);
      fish[i].localScale = Vector3.one * Length(i);
      bones[i] = KoiAssets.Build(fish[i], Options.Variety(i));
    }
    if (!splash) splash = gameObject.AddComponent<KoiSplash>();
  }
  private void Update() {
    if (!Live) return;
    // Only the owner writes queued settings. Setting next to 0 makes the check below reread them
    // in this same frame.
    if (pending != null) { if (Time.time > pendingUntil) pending = null; else if (view.IsOwner()) { view.GetZDO().Set("koi_settings_v1", pending.Encode()); pending = null; next = 0; } }
    if (Time.time >= next) {
      next = Time.time + .5f;
      ReadSettings();
      // 3600 is 60 squared. A Null graphics device, as on a headless server, never shows fish.
      bool wanted = SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null && Player.m_localPlayer && (Player.m_localPlayer.transform.position - transform.position).sqrMagnitude < 3600;
      near = wanted;
      if (wanted && fish == null && Count > 0) Build();
      // Fish are hidden and shown rather than destroyed when the player leaves and comes back.
      if (fish != null) foreach (var piece in fish) if (piece.gameObject.activeSelf != wanted) piece.gameObject.SetActive(wanted);
    }
    if (!near || fish == null) { if (splash) splash.Stop(); return; }
    double time = Clock;
    PondFood targetFood = Target();
    bool feeding = Feeding(targetFood, time);
    // Records where the fish are when feeding ends, so Position can ease them back to their
    // orbits.
    if (previousFed && !feeding) {
      for (int i = 0; i < fish.Length; i++) returnFrom[i] = fish[i].position;
      returnStart = time;
    }
    // The same capture happens when the target food changes.
    if (targetFood != previousFood && previousFood) {
      for (int i = 0; i < fish.Length; i++) returnFrom[i] = fish[i].position;
      returnStart = time;
    }
    previousFood = targetFood;
    previousFed = feeding;
    if (splash) { if (feeding) splash.Show(targetFood.transform.position, Water, Options.Scale, Count); else splash.Stop(); }
    for (int i = 0; i < Count; i++) {
      // Heading comes from sampling the path 0.08 s ahead.
      Vector3 position = KoiMotion.Adjust(Position(i, time, targetFood), this, i), tail = KoiMotion.Direction(Position(i, time + .08, targetFood) - position, this, i, position);
      // If there is almost no motion, the fish faces the food.
      if (targetFood && tail.sqrMagnitude < .00001f) { tail = targetFood.transform.position - position; tail.y = 0; }
      // While feeding, the fish pitches up and down by up to 8 degrees.
      if (feeding) { tail.y = 0; float excite = (float)Math.Sin(time * 3 + i * 1.7) * 8; fish[i].rotation = KoiMotion.Turn(Quaternion.LookRotation(tail.sqrMagnitude > .00001f ? tail : Vector3.forward, Vector3.up) * Quaternion.Euler(excite, 0, 0), this, i); }
      else if (tail.sqrMagnitude > .000001f) fish[i].rotation = KoiMotion.Turn(Quaternion.LookRotation(tail, Vector3.up), this, i);
      fish[i].position = position;
      // The swing grows toward the tail, in degrees. Feeding beats faster, at 8 instead of 7, with
      // 0.8 of the amplitude.
      for (int b = 0; b < 6; b++) bones[i][b].localRotation = Quaternion.Euler(0, (float)Math.Sin(time * (feeding ? 8 : 7) - i * .8 - b * .7) * Amplitudes[b] * (feeding ? .8f : 1), 0);
    }
  }
  private static readonly float[] Amplitudes = { 0, 1, 3, 7, 14, 23 };
}
/// <summary>
/// Checks every 0.15 s which school the item floats in and keeps the school's Food list matching
/// that.
/// </summary>
public sealed class PondFood : MonoBehaviour {
  internal KoiSchool School; internal long StartTicks; private ZNetView view; private ItemDrop item; private Rigidbody body; private float next; private bool eating;
  internal double GatherSeconds = 2;
  private long measuredTicks;
  private int measuredCount;
  private float measuredScale;
  private void Awake() { view = GetComponent<ZNetView>(); item = GetComponent<ItemDrop>(); body = GetComponent<Rigidbody>(); }
  private void OnDestroy() { if (School) School.Food.Remove(this); }
  private void Update() {
    if (Time.time < next || !view || !view.IsValid()) return; next = Time.time + .15f; var found = KoiSchool.At(transform.position);
    // Resetting measuredTicks forces the gather time to be measured again for the new school.
    if (found != School) { if (School) School.Food.Remove(this); School = found; if (School) School.Food.Add(this); measuredTicks = 0; }
    // Outside a pond, with no fish, or more than 0.15 above the water, the item falls normally and
    // its owner clears its timestamp.
    if (!School || School.Count == 0 || transform.position.y > School.Water + .15f) { if (body) body.useGravity = true; if (view.IsOwner() && view.GetZDO().GetLong("koi_food_time", 0) != 0) view.GetZDO().Set("koi_food_time", 0L); StartTicks = 0; measuredTicks = 0; return; }
    var zdo = view.GetZDO(); StartTicks = zdo.GetLong("koi_food_time", 0);
    if (view.IsOwner()) {
      // Items with no timestamp, or stamped under a version below 2, get a fresh timestamp.
      if (StartTicks == 0 || zdo.GetInt("koi_food_version", 0) < 2) { StartTicks = ZNet.instance.GetTime().Ticks; zdo.Set("koi_food_time", StartTicks); zdo.Set("koi_food_version", 2); }
      // Holds the item 0.01 above the water. If it lies outside the 0.7 margin, it moves 0.05
      // toward the pond centre on each check.
      Vector3 position = transform.position; position.y = School.Water + .01f; if (!School.Inside(position, .7f)) { Vector3 inward = School.transform.position - position; inward.y = 0; position += inward.normalized * .05f; }
      if (body) { body.useGravity = false; body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero; body.position = position; } else transform.position = position;
    }
    // The owner measures the gather time again only when the timestamp, fish count or scale
    // changes; other clients read the stored value.
    if (view.IsOwner() && (StartTicks != measuredTicks || measuredCount != School.Count || measuredScale != School.Options.Scale)) { measuredTicks = StartTicks; measuredCount = School.Count; measuredScale = School.Options.Scale; GatherSeconds = School.GatherDuration(this); zdo.Set("koi_gather_seconds", (float)GatherSeconds); }
    else GatherSeconds = zdo.GetFloat("koi_gather_seconds", 2);
    if (!view.IsOwner()) return;
    // When more than one item was stacked, removing one restamps the rest so they start a new
    // gather and feed cycle.
    if (!eating && item.CanEat() && School.ReadyToEat(this, KoiSchool.Clock)) {
      eating = true;
      bool partial = item.m_itemData.m_stack > 1;
      if (item.RemoveOne() && partial) { StartTicks = ZNet.instance.GetTime().Ticks; zdo.Set("koi_food_time", StartTicks); }
      eating = false;
    }
  }
}
/// <summary>
/// Each count must be 0 to 10 and Scale must be 1 to 3.
/// </summary>
internal sealed class KoiSettings {
  internal int Orange = 1, Golden = 1, Kohaku = 1; internal float Scale = 1;
  internal int Total => Orange + Golden + Kohaku;
  internal bool Valid => Orange >= 0 && Orange <= 10 && Golden >= 0 && Golden <= 10 && Kohaku >= 0 && Kohaku <= 10 && !float.IsNaN(Scale) && !float.IsInfinity(Scale) && Scale >= 1f && Scale <= 3f;
  internal KoiSettings Copy() { return (KoiSettings)MemberwiseClone(); }
  /// <summary>
  /// Indices below Orange map to 3, the next Golden map to 4, and the rest map to 2. With counts
  /// 1/1/1, indices 0, 1 and 2 give 3, 4 and 2.
  /// </summary>
  internal int Variety(int index) { return index < Orange ? 3 : index < Orange + Golden ? 4 : 2; }
  /// <summary>
  /// The round-trip format with invariant culture lets TryDecode read the same float on any locale.
  /// </summary>
  internal string Encode() { return string.Join("|", Orange, Golden, Kohaku, Scale.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
  /// <summary>
  /// Empty text decodes to the defaults 1/1/1 at scale 1. Text over 80 characters, or without
  /// exactly four parts, fails.
  /// </summary>
  internal static bool TryDecode(string raw, out KoiSettings value) { value = new KoiSettings(); if (string.IsNullOrEmpty(raw)) return true; if (raw.Length > 80) return false; var parts = raw.Split('|'); return parts.Length == 4 && int.TryParse(parts[0], out value.Orange) && int.TryParse(parts[1], out value.Golden) && int.TryParse(parts[2], out value.Kohaku) && float.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value.Scale) && value.Valid; }
}
}
