/*
 * Copies the particle effect from the game's Fish1 jump effects into three pooled instances. It
 * strips their scripts and audio and plays them in turn on a ring around the food, firing faster
 * as the fish count rises. If no source effect is found, it logs a warning and Show and Stop do
 * nothing.
 */
using Jotunn.Managers;
using UnityEngine;
namespace WaterGardensKoi {
public sealed class KoiSplash : MonoBehaviour {
  private const int PoolSize = 3;
  private GameObject[] pool;
  private ParticleSystem[][] particles;
  private int slot;
  private float pulse;
  private void Awake() {
    var fish = PrefabManager.Instance.GetPrefab("Fish1")?.GetComponent<Fish>();
    GameObject source = null;
    // Uses the first jump effect whose prefab contains a particle system.
    if (fish) foreach (var effect in fish.m_jumpEffects.m_effectPrefabs) if (effect.m_prefab && effect.m_prefab.GetComponentInChildren<ParticleSystem>(true)) { source = effect.m_prefab; break; }
    if (!source) { Plugin.Log?.LogWarning("Native fish splash unavailable; feeding bob animation remains active."); return; }
    pool = new GameObject[PoolSize]; particles = new ParticleSystem[PoolSize][];
    for (int i = 0; i < PoolSize; i++) {
      pool[i] = Object.Instantiate(source, transform); pool[i].name = "koi_feeding_splash_" + i;
      // Removing behaviours and audio leaves the copies as pure particle emitters under this
      // object.
      foreach (var behavior in pool[i].GetComponentsInChildren<MonoBehaviour>(true)) Destroy(behavior);
      foreach (var sound in pool[i].GetComponentsInChildren<AudioSource>(true)) Destroy(sound);
      particles[i] = pool[i].GetComponentsInChildren<ParticleSystem>(true);
      foreach (var system in particles[i]) {
        system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); var main = system.main; main.playOnAwake = false; main.loop = false; main.maxParticles = Mathf.Min(main.maxParticles, 160);
      }
    }
  }
  internal void Show(Vector3 point, float water, float scale, int count) {
    if (pool == null || Time.time < pulse) return;
    // The interval falls from 0.35 s toward 0.16 s, reached at 30 fish. With 3 fish it is about
    // 0.33 s.
    pulse = Time.time + Mathf.Lerp(.35f, .16f, Mathf.Clamp01(count / 30f));
    // Steps of 2.4 radians plus time keep splashes from repeating in place on the 0.18×Scale ring.
    float angle = slot * 2.4f + Time.time;
    point.y = water + .01f;
    pool[slot].transform.position = point + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * .18f * scale;
    pool[slot].transform.localScale = Vector3.one * .5f * scale;
    foreach (var system in particles[slot]) system.Play(true);
    slot = (slot + 1) % PoolSize;
  }
  internal void Stop() { if (particles == null) return; foreach (var row in particles) foreach (var system in row) if (system && system.IsAlive(true)) system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }
  private void OnDisable() { Stop(); }
}
}
