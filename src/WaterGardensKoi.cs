/*
 * Adds a Koi Food item and a hammer-built supply pile to the game, attaches a KoiSchool to
 * qualifying lily pad garden pieces, and turns toolbar use of the food into dropping one item.
 * Harmony patches are applied in Awake. Item and piece registration waits for the vanilla-prefabs
 * event, because both clone native prefabs. KoiMotion holds the fish steering math that KoiSchool
 * calls with its fish array and index: stateless hashed random numbers, B-spline wander paths,
 * player avoidance and a surface crossfade.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;
namespace WaterGardensKoi {
 [BepInPlugin(Guid,"ArcaneDecor:WaterGardens:KoiFish","1.0.0")]
 [BepInDependency("lannenex.RunicLilyPads"),BepInDependency(Jotunn.Main.ModGuid)]
 [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod,VersionStrictness.Patch)] public sealed class Plugin:BaseUnityPlugin
 { public const string Guid="lannenex.WaterGardensKoi"; internal const string FoodName="WaterGardensKoiPellets"; internal static Material PelletMaterial;
  internal static BepInEx.Logging.ManualLogSource Log; Harmony harmony;
  void Awake()
  { Log=Logger;harmony=new(Guid);harmony.PatchAll();PrefabManager.OnVanillaPrefabsAvailable+=Register; }
  void OnDestroy(){PrefabManager.OnVanillaPrefabsAvailable-=Register;harmony?.UnpatchSelf();}
  void Register()
  { PrefabManager.OnVanillaPrefabsAvailable-=Register;
    // Any exception is logged rather than rethrown, so the plugin stays loaded without the food.
    try{RegisterFood();KoiAssets.Preload();Logger.LogInfo("Pond fish controls and native-toss Koi Food ready.");}
    catch(Exception e){Logger.LogError("Koi registration failed: "+e);} }
  void RegisterFood(){
    var prefab=PrefabManager.Instance.GetPrefab("Raspberry");
    // Unity's bool conversion treats both null and destroyed objects as missing.
    if(!prefab) throw new InvalidOperationException("Native Raspberry unavailable.");
    GameObject food=PrefabManager.Instance.CreateClonedPrefab(FoodName,prefab);
    var item=food.GetComponent<ItemDrop>(); var data=item.m_itemData.m_shared;
    data.m_name="Koi Food";
    data.m_description="Round koi pellets. Put in a toolbar slot and use to toss one pile. Place a supply pile with the Water Garden hammer menu, then pick it up.";
    data.m_itemType=ItemDrop.ItemData.ItemType.Material; data.m_weight=0.05f; data.m_maxStackSize=50; data.m_food=data.m_foodStamina=data.m_foodEitr=0;
    data.m_damages=default;data.m_useDurability=false;data.m_attack=new();data.m_secondaryAttack=new();
    // The material copies the first Raspberry renderer's material, inactive children included,
    // with a white texture so that only the brown _Color tint shows.
    PelletMaterial=new(prefab.GetComponentInChildren<Renderer>(true).sharedMaterial){mainTexture=Texture2D.whiteTexture};
    PelletMaterial.SetColor("_Color",new(.38f,.24f,.1f)); ReplaceVisuals(food);
    // The food gets a single icon sprite, which RegisterPile later reads as index 0, so the pile
    // must be registered after this point.
    item.m_autoPickup=false;data.m_icons=new[]{PelletIcon()};
    food.AddComponent<PondFood>();
    // Each craft yields 10 and needs no crafting station.
    var config=new ItemConfig{Name=data.m_name,Description=data.m_description,Amount=10,CraftingStation=null};
    config.AddRequirement("Raspberry",1,0);config.AddRequirement("Mushroom",1,0);
    if(!ItemManager.Instance.AddItem(new CustomItem(food,false,config))) throw new InvalidOperationException("Koi Food registration rejected.");
    RegisterPile(food);
  }
  void RegisterPile(GameObject food){
   // Clone the native mushroom pickup's piece setup, then
   // make the same prefab a hammer build choice.
   GameObject pile=PrefabManager.Instance.CreateClonedPrefab("piece_watergardens_koi_food","Pickable_Mushroom");
   // The returned pellet group is used as the picked-hidden object and as every wear state.
   GameObject visuals=ReplaceVisuals(pile);
   var pickable=pile.GetComponent<Pickable>();
   // Picking gives 10 food, which matches one craft.
   pickable.m_itemPrefab=food;pickable.m_amount=10;pickable.m_dontScale=true;
   pickable.m_respawnTimeMinutes=0;pickable.m_hideWhenPicked=visuals;pickable.m_overrideName="Koi Food";
   pickable.m_spawnOffset=.2f;pickable.m_useInteractAnimation=true;pickable.m_extraDrops=new DropTable();
   pickable.m_harvestable=false;pickable.m_aggravateRange=0;
   var piece=pile.GetComponent<Piece>() ?? pile.AddComponent<Piece>();
   piece.m_usage=0;piece.m_groundOnly=false;piece.m_groundPiece=false;piece.m_noInWater=false;piece.m_canBeRemoved=true;
   piece.m_icon=food.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0];
   var wear=pile.GetComponent<WearNTear>() ?? pile.AddComponent<WearNTear>();
   wear.m_supports=false;wear.m_health=100;wear.m_burnable=false;wear.m_new=wear.m_worn=wear.m_broken=visuals;
   wear.m_autoCreateFragments=false;wear.m_fragmentRoots=Array.Empty<GameObject>();wear.m_noSupportWear=wear.m_noRoofWear=false;
   var pieceConfig=new PieceConfig{Name="Koi Food",Description="A small supply pile of round koi pellets. Pick it up to receive 10 Koi Food, then use a toolbar slot to toss one pile.",PieceTable="Hammer",Category="Water Garden",Enabled=true};
   // The true flags mark the requirements as recovered when the piece is removed.
   pieceConfig.AddRequirement("Raspberry",1,true);pieceConfig.AddRequirement("Mushroom",1,true);
   if(!PieceManager.Instance.AddPiece(new CustomPiece(pile,false,pieceConfig))) throw new InvalidOperationException("Hammer Koi Food registration rejected.");
  }
  static Sprite PelletIcon(){
   var t=new Texture2D(64,64,TextureFormat.RGBA32,false);var p=new Color[4096];
   // Three discs of radius sqrt(95), about 9.7 pixels, sit on a 64×64 grid indexed y*64+x. Every
   // other pixel is left transparent.
   for(int y=0;y<64;y++)for(int x=0;x<64;x++){bool spot=false;foreach(var c in new[]{new Vector2(23,23),new Vector2(42,28),new Vector2(29,42)})if((new Vector2(x,y)-c).sqrMagnitude<95)spot=true;p[y*64+x]=spot?new(.65f,.43f,.18f,1):Color.clear;}
   t.SetPixels(p);t.Apply();return Sprite.Create(t,new Rect(0,0,64,64),new Vector2(.5f,.5f));
  }
  static GameObject ReplaceVisuals(GameObject root){
   // The original renderers are only disabled, while particle systems are destroyed outright with
   // DestroyImmediate.
   foreach(var r in root.GetComponentsInChildren<Renderer>(true)) r.enabled=false;
   foreach(var p in root.GetComponentsInChildren<ParticleSystem>(true)) DestroyImmediate(p);
   // Small collider-free pellet pile.
   var visual=new GameObject("koi_pellets"); visual.transform.SetParent(root.transform,false);
   // Nine spheres of scale 0.052 sit on a 0.075 ring, stepping 2.4 radians each. The last three
   // (i>5) are raised 0.035 to stack; for example, i=0 lands at (0, 0.027, 0.075).
   for(int i=0;i<9;i++){var b=GameObject.CreatePrimitive(PrimitiveType.Sphere);b.name="round_pellet";b.transform.SetParent(visual.transform,false);b.transform.localScale=Vector3.one*.052f;
    b.transform.localPosition=new Vector3(Mathf.Sin(i*2.4f)*.075f,.027f+(i>5?.035f:0),Mathf.Cos(i*2.4f)*.075f);DestroyImmediate(b.GetComponent<Collider>());b.GetComponent<Renderer>().sharedMaterial=PelletMaterial;}
   return visual;
  }
 }
 [HarmonyPatch(typeof(RunicLilyPads.GardenPiece),"Start")] internal static class AttachKoi
 { static void Postfix(RunicLilyPads.GardenPiece __instance){if(__instance.Shape>=0 && !__instance.GetComponent("RiverGardenSection") && !__instance.GetComponent<KoiSchool>())__instance.gameObject.AddComponent<KoiSchool>();}}
 // Only this mod's food is intercepted: using it from a toolbar slot drops one from the stack.
 [HarmonyPatch(typeof(Humanoid),nameof(Humanoid.UseItem))] internal static class TossKoiFood
 { static bool Prefix(Humanoid __instance,Inventory inventory,ItemDrop.ItemData item,bool fromInventoryGui)
  {
   // Returning true lets the original method run for other items, other players, or use from the
   // inventory GUI.
   if(item?.m_dropPrefab?.name!=Plugin.FoodName || __instance!=Player.m_localPlayer || fromInventoryGui) return true;
   inventory??=__instance.GetInventory();
   // One item is dropped only while it is still in the player's own inventory with a positive
   // stack. Returning false skips normal use in every intercepted case.
   if(inventory==__instance.GetInventory() && inventory.ContainsItem(item) && item.m_stack>0)
    __instance.DropItem(inventory,item,1);
   return false;
  }
 }
 internal static class KoiMotion
 {
  internal static Quaternion Turn(Quaternion desired,KoiSchool school,int index)
   => Quaternion.RotateTowards(school.fish[index].rotation,desired,120f*Mathf.Min(Time.deltaTime,.05f));
  internal static Vector3 Direction(Vector3 original,KoiSchool school,int index,Vector3 next)
  {
   Vector3 delta=next-school.fish[index].position;
   // When movement is under 1e-4 units, the previous direction is kept instead of a near-zero
   // vector.
   return delta.sqrMagnitude>1e-8f?delta:original;
  }
  // Local personal-space pass: pushes each fish's own swimming target away
  // from nearby players in the pond, then eases the fish toward it.
  internal static Vector3 Adjust(Vector3 desired,KoiSchool school,int index)
  {
   var fish=school.fish;
   if(fish==null || index>=fish.Length || !fish[index]) return desired;
   Vector3 current=fish[index].position; Vector3 push=Vector3.zero;
   foreach(var p in Player.GetAllPlayers())
   {
    if(!p || p.IsDead())continue;
    Vector3 b=p.transform.position;
    // Ignore players clearly above or below the school, or outside the pond.
    if(b.y>school.Water+.12f || b.y<school.Water-school.Depth-1.8f || !school.Inside(b,1f))continue;
    float dx=current.x-b.x,dz=current.z-b.z,dist=Mathf.Sqrt(dx*dx+dz*dz);
    if(dist>=1.6f)continue;
    // A player almost exactly over the fish gives no usable direction. A golden-angle direction
    // per index is used instead, so fish scatter apart.
    Vector3 away=dist<.025f
     ?new(Mathf.Cos(index*2.39996f),0,Mathf.Sin(index*2.39996f))
     :new Vector3(current.x-b.x,0,current.z-b.z)/dist;
    // The falloff is quadratic: at distance 0.8, closeness is 0.5 and the push is 0.4.
    float closeness=1-dist/1.6f;
    push+=away*(1.6f*closeness*closeness);
   }
   // The summed push is clamped to 1.6 before KeepInside bounds the target.
   desired=school.KeepInside(desired+Vector3.ClampMagnitude(push,1.6f),index);
   desired=Vector3.Lerp(current,desired,1-Mathf.Exp(-3*Mathf.Min(Time.deltaTime,.05f)));
   // After exponential easing, movement is capped at 0.8+0.35×Scale units per second.
   return Vector3.MoveTowards(current,desired,(.8f+.35f*school.Options.Scale)*Mathf.Min(Time.deltaTime,.05f));
  }
  // Deterministic per-fish random numbers in [0,1); no state is kept between frames.
  internal static double Random(double seed,int index,long step,int channel)
  {
   unchecked
   {
    // Inputs are combined with SplitMix64 constants and then passed through its xor-shift-multiply
    // finalizer.
    long z=(long)(seed*100003.0)^((index+1)*-7046029254386353131L)
     ^(step*-4658895280553007687L)^((channel+1)*-7723592293110705685L);
    z=(z^(long)((ulong)z>>30))*-4658895280553007687L; z=(z^(long)((ulong)z>>27))*-7723592293110705685L;
    // The top 53 bits are kept and scaled by 2^-53, giving a double in [0,1).
    return ((ulong)(z^(long)((ulong)z>>31))>>11)*(1.0/((ulong)1<<53));
   }
  }
  internal static void Point(double seed,int index,long step,out double x,out double z)
  {
   // Taking the square root of the uniform value spreads points evenly over the disc area. The
   // 0.86 factor keeps them inside the outline.
   double angle=Random(seed,index,step,0)*Math.PI*2,radius=Math.Sqrt(Random(seed,index,step,1))*.86;
   x=Math.Cos(angle)*radius; z=Math.Sin(angle)*radius;
  }
  // Uniform cubic B-spline through random points; period and phase differ stably per fish.
  internal static void Wander(int shape,double width,double time,int index,double seed,out double x,out double z)
  {
   // Each fish's period is 5 to 10 seconds, and its start offset is up to 100 spline steps.
   double period=5+Random(seed,index,0,2)*5;
   double u=time/period+Random(seed,index,0,3)*100,step=Math.Floor(u);
   double t=u-step,inv=1-t;
   // These are the cubic B-spline basis weights, which sum to 1; at t=0 they are 1/6, 4/6, 1/6 and
   // 0.
   double w0=inv*inv*inv/6,w1=(3*t*t*t-6*t*t+4)/6,w2=(-3*t*t*t+3*t*t+3*t+1)/6,w3=t*t*t/6;
   // The four control points are regenerated from the hash on each call, so no path needs storing.
   Point(seed,index,(long)step-1,out double x0,out double z0); x=x0*w0;z=z0*w0;
   Point(seed,index,(long)step,out x0,out z0); x+=x0*w1;z+=z0*w1;
   Point(seed,index,(long)step+1,out x0,out z0); x+=x0*w2;z+=z0*w2;
   Point(seed,index,(long)step+2,out x0,out z0); x+=x0*w3;z+=z0*w3;
   // Scale the spline point to the shape's outline, width and aspect.
   double r=KoiMath.Radius(shape,Math.Atan2(z,x))*width*.5; x*=r; z*=r*KoiMath.Aspect(shape);
  }
  // Long, bounded crossfade: one deterministic subset rises/falls at a time.
  internal static double SurfaceBlend(double time,int index,double seed)
  {
   // The cycle lasts 36 to 48 seconds. Offsetting each index by the golden ratio's fraction
   // staggers the fish.
   double phase=36+Random(seed,0,0,5)*12,local=time/phase+Random(seed,0,0,6)+index*.6180339887498949;
   local-=Math.Floor(local); double start=1d/3,fade=2/phase;
   if(local<start)return 1;
   if(local<start+fade)return 1-Smooth((local-start)/fade);
   // With phase 40, fade is 0.05. The result is 1 until 0.333, falls to 0 by 0.383, stays 0 until
   // 0.95, then rises back to 1 at the wrap.
   if(local>1-fade)return Smooth((local-1+fade)/fade);return 0;
  }
  /// <summary>
  /// This is the smoothstep curve, which has zero slope at both ends.
  /// </summary>
  static double Smooth(double t)=>t*t*(3-2*t);
 }
}
