/*
 * Runs one hunt session as a chain of states: it waits for the location's asset bundle plus the
 * animal and shared hunt bundles to load, builds the environment, player, animals and guns from
 * them, plays the hunt, replays kills through a kill camera, shows the report and then tears
 * itself down. The constructor registers the instance in Bbh.HuntModeFsm and queues
 * LoadHuntBundleState. From there each state swaps to the next, mostly through DelaySwapState, in
 * the order load, init, playing, kill cam, report, leave. The nested states reach the outer
 * instance through parentFsm and fill its fields, so InitState must run before anything that reads
 * the containers, avatar, camera or pools. Other code borrows and returns pooled animals through
 * GetAnimalFromPool and ReturnAnimalToPool, and Destroy releases everything the session created.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AnimationManager;
using BelviMex.AssetManager;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;

using System;
using System.IO;
using System.Collections.Generic;

namespace BbhGame
{
	// ---------------------------------------------------------------------
	public class BbhHuntModeFsm : LgFsm
	{
		/// <summary>
		/// Read by PlayingState.Blur on every frame and set from outside this class. While it is
		/// true the blur ramps up, and once it is false again the blur ramps down and then switches
		/// off.
		/// </summary>
		public bool 			bBlur;
		private bool 			_bIsSafari;
		/// <summary>
		/// Looked up once by UID in InitState and handed out through GetRightTarget.
		/// </summary>
		private GameObject 		_RightTarget;
		/// <summary>
		/// Set only by the constructor. LoadHuntBundleState uses its Location to choose the bundle,
		/// and InitState uses its asset list to choose which prefabs to instantiate.
		/// </summary>
		private HuntData.HuntInfo	_HuntInfo;
		/// <summary>
		/// Bundle name chosen from the hunt location in LoadHuntBundleState.EnterState and polled
		/// in FrameUpdate until it is loaded. It stays null if the location has no case.
		/// </summary>
		private string				_HuntBundleName;
		
		/// <summary>
		/// Child named "KillStageRoot" of the instantiated environment root, found in InitState.
		/// </summary>
		private GameObject 			KillCam_Root;
		
		/// <summary>
		/// Root that KillCamState animates for the left or right camera move. InitState deactivates
		/// it.
		/// </summary>
		private GameObject			KillCam_CameraRoot;
		private GameObject			KillCam_AnimalRotationObj;
		/// <summary>
		/// Parent under which a killed animal is placed while the kill camera shows it.
		/// CleanupAnimal moves the animal back to its original parent.
		/// </summary>
		private GameObject			KillCam_AnimalRoot;
		
		/// <summary>
		/// Scene object found by UID while the environment prefab is processed, and lifted to y =
		/// 10000. Every pool holder is created under it, and HuntReportState detaches it and queues
		/// it for Destroy.
		/// </summary>
		private GameObject			_AnimalsContainer;
		private GameObject 			_HuntEnvironment;
		/// <summary>
		/// Wrapper object around the instantiated "Player" prefab. SetPlayerAvatar re-parents it
		/// under _PlayerContainer.
		/// </summary>
		private GameObject			_PlayerAvatar;
		private GameObject			_PlayerContainer;
		/// <summary>
		/// Camera component of the avatar's "Player Camera" child. PlayingState drives its field of
		/// view and its Blur effect.
		/// </summary>
		private Camera				_HuntCamera;

		/// <summary>
		/// Each animal and critter type has a pool, a pool size and a template. InstantiatePrefabs
		/// sets the template, CreateAnimalPools builds the pool of the given size from it, and the
		/// pool stays null for any type that was not instantiated.
		/// </summary>
		private LgGameObjectPool	_AnimalPool_WhiteTail_Buck;
		private int					_AnimalPoolSize_WhiteTail_Buck				= 1;
		private GameObject			_AnimalPoolTemplate_WhiteTail_Buck;
		
		private LgGameObjectPool	_AnimalPool_WhiteTail_BigBuck;
		private int					_AnimalPoolSize_WhiteTail_BigBuck			= 1;
		private GameObject			_AnimalPoolTemplate_WhiteTail_BigBuck;
		
		private LgGameObjectPool	_AnimalPool_WhiteTail_MonsterBuck;
		private int					_AnimalPoolSize_WhiteTail_MonsterBuck		= 1;
		private GameObject			_AnimalPoolTemplate_WhiteTail_MonsterBuck;
		
		private LgGameObjectPool	_AnimalPool_WhiteTail_Female;
		private int					_AnimalPoolSize_WhiteTail_Female			= 1;
		private GameObject			_AnimalPoolTemplate_WhiteTail_Female;
	
		private LgGameObjectPool	_AnimalPool_BigHorn_Buck;
		private int					_AnimalPoolSize_BigHorn_Buck				= 1;
		private GameObject			_AnimalPoolTemplate_BigHorn_Buck;
		
		private LgGameObjectPool	_AnimalPool_BigHorn_BigBuck;
		private int					_AnimalPoolSize_BigHorn_BigBuck				= 1;
		private GameObject			_AnimalPoolTemplate_BigHorn_BigBuck;
		
		private LgGameObjectPool	_AnimalPool_BigHorn_MonsterBuck;
		private int					_AnimalPoolSize_BigHorn_MonsterBuck			= 1;
		private GameObject			_AnimalPoolTemplate_BigHorn_MonsterBuck;
		
		private LgGameObjectPool	_AnimalPool_BigHorn_Female;
		private int					_AnimalPoolSize_BigHorn_Female				= 1;
		private GameObject			_AnimalPoolTemplate_BigHorn_Female;
		
		private LgGameObjectPool	_AnimalPool_Elk_Buck;
		private int					_AnimalPoolSize_Elk_Buck					= 1;
		private GameObject			_AnimalPoolTemplate_Elk_Buck;
		
		private LgGameObjectPool	_AnimalPool_Elk_BigBuck;
		private int					_AnimalPoolSize_Elk_BigBuck					= 1;
		private GameObject			_AnimalPoolTemplate_Elk_BigBuck;
		
		private LgGameObjectPool	_AnimalPool_Elk_MonsterBuck;
		private int					_AnimalPoolSize_Elk_MonsterBuck				= 1;
		private GameObject			_AnimalPoolTemplate_Elk_MonsterBuck;
		
		private LgGameObjectPool 	_AnimalPool_Elk_Female;
		private int					_AnimalPoolSize_Elk_Female					= 1;
		private GameObject			_AnimalPoolTemplate_Elk_Female;
		
		private LgGameObjectPool	_CritterPool_BlueBird;
		private int 				_CritterPoolSize_BlueBird 					= 1;
		private GameObject 			_CritterPoolTemplate_BlueBird;
		
		private LgGameObjectPool 	_CritterPool_Cougar;
		private int 				_CritterPoolSize_Cougar 					= 1;
		private GameObject 			_CritterPoolTemplate_Cougar;		

		private LgGameObjectPool	_CritterPool_Fox;
		private int 				_CritterPoolSize_Fox 						= 1;
		private GameObject 			_CritterPoolTemplate_Fox;
		
		private LgGameObjectPool 	_CritterPool_Pigeon;
		private int 				_CritterPoolSize_Pigeon 					= 1;
		private GameObject 			_CritterPoolTemplate_Pigeon;
		
		private LgGameObjectPool 	_CritterPool_Possum;
		private int 				_CritterPoolSize_Possum 					= 1;
		private GameObject 			_CritterPoolTemplate_Possum;		
		
		private LgGameObjectPool 	_CritterPool_Rabbit;
		private int 				_CritterPoolSize_Rabbit						= 1;
		private GameObject 			_CritterPoolTemplate_Rabbit;		
		
		private LgGameObjectPool 	_CritterPool_Raccoon;
		private int 				_CritterPoolSize_Raccoon					= 1;
		private GameObject 			_CritterPoolTemplate_Raccoon;		
		
		private LgGameObjectPool 	_CritterPool_Skunk;
		private int 				_CritterPoolSize_Skunk						= 1;
		private GameObject 			_CritterPoolTemplate_Skunk;		
		
		private LgGameObjectPool 	_CritterPool_Squirrel;
		private int 				_CritterPoolSize_Squirrel					= 1;
		private GameObject 			_CritterPoolTemplate_Squirrel;		
		
		private LgGameObjectPool 	_CritterPool_Wolf;
		private int 				_CritterPoolSize_Wolf						= 1;
		private GameObject 			_CritterPoolTemplate_Wolf;		

		/// <summary>
		/// Every pool created by CreateAnimalPools, kept so that Destroy can release them all in
		/// one loop.
		/// </summary>
		private List<LgGameObjectPool>				_PoolList 					= new List<LgGameObjectPool>();
		/// <summary>
		/// Roots created for this session: every wrapper from InstantiatePrefabs and, later, the
		/// animals container. Destroy calls UnityEngine.Object.Destroy on each entry that is not
		/// null.
		/// </summary>
		private List<GameObject>					_DestroyList				= new List<GameObject>();
		/// <summary>
		/// Maps a prefab name to the bundle it loads from. It is filled and then cleared inside
		/// InstantiatePrefabs. Because it is filled with Add, the same prefab name must not be
		/// listed twice.
		/// </summary>
		private Dictionary<string, string>			_AssetsToInstantiate_Dict	= new Dictionary<string, string>();
		/// <summary>
		/// Templates gathered in the order of _AnimalsTypes_List; CreateAnimalPools builds one pool
		/// for each entry.
		/// </summary>
		private List<GameObject>					_AnimaleTemplate_List		= new List<GameObject>();
		/// <summary>
		/// Animal types whose prefab was instantiated this session, appended in the order the asset
		/// dictionary is enumerated.
		/// </summary>
		private List<AnimalType>					_AnimalsTypes_List			= new List<AnimalType>();

		
		/// <summary>
		/// Static, so the values outlive any single instance. LoadHuntBundleState sets the flag of
		/// the chosen location to true.
		/// </summary>
		private static bool _bBundleLoaded_Hunt_BritishColumbia;
		private static bool _bBundleLoaded_Hunt_Idaho;
		private static bool _bBundleLoaded_Hunt_Illinois;
		private static bool _bBundleLoaded_Hunt_Minnesota;
		private static bool _bBundleLoaded_Hunt_Montana;
		private static bool _bBundleLoaded_Hunt_Nevada;
		private static bool _bBundleLoaded_Hunt_Saskatchewan;
		private static bool _bBundleLoaded_Hunt_WestVirginia;
		private static bool _bBundleLoaded_Hunt_Wyoming;
		
		// ---------------------------------------------------------------------------------------------
		public BbhHuntModeFsm(HuntData.HuntInfo huntInfo, bool bIsSafari = false)
		{
			// Only one hunt mode may exist at a time. If Bbh.HuntModeFsm is already set, this
			// constructor leaves the new instance empty and queues no state. Otherwise it needs
			// the player to own at least one gun, because Guns[0] becomes the current gun.
			if (Bbh.HuntModeFsm == null)
			{
				Bbh.HuntModeFsm = this;
				Bbh.CurrentGun = Bbh.CurrentPlayer.Guns[0]; 
				
				_HuntInfo	= huntInfo;
				_bIsSafari	= bIsSafari;
				
				// The first state, LoadHuntBundleState, starts after a one second DelaySwapState.
				SwapState(new DelaySwapState(new LoadHuntBundleState(), 1.0f));
			}
		}

		// ----------------------------------------------		
		public HuntData.HuntInfo GetCurrentHuntInfo()
		{
			HuntData.HuntInfo result = null;
			
			if (_HuntInfo != null)
				result = _HuntInfo;
			
			return result;
		}
		
		public bool IsSafari()
		{
			return _bIsSafari;
		}
		
		/// <summary>
		/// Unity overloads == for its objects, so a destroyed object compares equal to null. This
		/// null check therefore returns a true null instead of a destroyed wrapper. GetAvatar,
		/// GetHuntCamera and Get_AnimalsContainer follow the same pattern.
		/// </summary>
		public GameObject GetRightTarget()
		{
			GameObject result = null;
			if (_RightTarget != null)
				result = _RightTarget;
			return result;
		}
		
		
		// ---------------------------------------------------------------------------------------------
		public GameObject GetAnimalFromPool(AnimalType type)
		{
			// Takes the next element from the pool that matches the type and renames it after the
			// type, so "WhiteTail_Buck" names a deer taken from the white-tail buck pool. The pool
			// for that type must already exist, which means its prefab was instantiated in
			// InitState.
			GameObject result = null;
			
			switch(type)
			{
				case AnimalType.BigHorn_Buck: 			result = _AnimalPool_BigHorn_Buck.UseElement();				break;
				case AnimalType.BigHorn_BigBuck: 		result = _AnimalPool_BigHorn_BigBuck.UseElement();			break;
				case AnimalType.BigHorn_MonsterBuck:	result = _AnimalPool_BigHorn_MonsterBuck.UseElement();		break;
				case AnimalType.BigHorn_Female:			result = _AnimalPool_BigHorn_Female.UseElement();			break;
				case AnimalType.Elk_Buck:				result = _AnimalPool_Elk_Buck.UseElement();					break;
				case AnimalType.Elk_BigBuck:			result = _AnimalPool_Elk_BigBuck.UseElement();				break;
				case AnimalType.Elk_MonsterBuck:		result = _AnimalPool_Elk_MonsterBuck.UseElement();			break;
				case AnimalType.Elk_Female:				result = _AnimalPool_Elk_Female.UseElement();				break;
				case AnimalType.WhiteTail_Buck:			result = _AnimalPool_WhiteTail_Buck.UseElement();			break;
				case AnimalType.WhiteTail_BigBuck:		result = _AnimalPool_WhiteTail_BigBuck.UseElement();		break;
				case AnimalType.WhiteTail_MonsterBuck:	result = _AnimalPool_WhiteTail_MonsterBuck.UseElement();	break;
				case AnimalType.WhiteTail_Female:		result = _AnimalPool_WhiteTail_Female.UseElement();			break;
				
				case AnimalType.BlueBird:				result = _CritterPool_BlueBird.UseElement();				break;
				case AnimalType.Cougar:					result = _CritterPool_Cougar.UseElement();					break;
				case AnimalType.Fox:					result = _CritterPool_Fox.UseElement();						break;
				case AnimalType.Pigeon:					result = _CritterPool_Pigeon.UseElement();					break;
				case AnimalType.Possum:					result = _CritterPool_Possum.UseElement();					break;
				case AnimalType.Rabbit:					result = _CritterPool_Rabbit.UseElement();					break;
				case AnimalType.Raccoon:				result = _CritterPool_Raccoon.UseElement();					break;
				case AnimalType.Skunk:					result = _CritterPool_Skunk.UseElement();					break;
				case AnimalType.Squirrel:				result = _CritterPool_Squirrel.UseElement();				break;
				case AnimalType.Wolf:					result = _CritterPool_Wolf.UseElement();					break;
				
				default:								LgBaseClass.DebugAssert(false, "Add support for this animal type: " + type.ToString());
														break;
			}

			// The name is reset on every call because the pool element may carry a different name
			// when it is handed out.
			result.name = type.ToString();
			return result;
		}
		
		/// <summary>
		/// Mirror of GetAnimalFromPool. The caller must pass the same type the object was taken
		/// with, so that it goes back into the pool it came from.
		/// </summary>
		public void ReturnAnimalToPool(AnimalType type, GameObject go)
		{
			switch(type)
			{				
				case AnimalType.BigHorn_Buck:			_AnimalPool_BigHorn_Buck.ReturnElement(go);					break;
				case AnimalType.BigHorn_BigBuck:		_AnimalPool_BigHorn_BigBuck.ReturnElement(go);				break;
				case AnimalType.BigHorn_MonsterBuck:	_AnimalPool_BigHorn_MonsterBuck.ReturnElement(go);			break;
				case AnimalType.BigHorn_Female:			_AnimalPool_BigHorn_Female.ReturnElement(go);				break;
				case AnimalType.Elk_Buck:				_AnimalPool_Elk_Buck.ReturnElement(go);						break;
				case AnimalType.Elk_BigBuck:			_AnimalPool_Elk_BigBuck.ReturnElement(go);					break;
				case AnimalType.Elk_MonsterBuck:		_AnimalPool_Elk_MonsterBuck.ReturnElement(go);				break;
				case AnimalType.Elk_Female:				_AnimalPool_Elk_Female.ReturnElement(go);					break;
				case AnimalType.WhiteTail_Buck:			_AnimalPool_WhiteTail_Buck.ReturnElement(go);				break;
				case AnimalType.WhiteTail_BigBuck:		_AnimalPool_WhiteTail_BigBuck.ReturnElement(go);			break;
				case AnimalType.WhiteTail_MonsterBuck:	_AnimalPool_WhiteTail_MonsterBuck.ReturnElement(go);		break;
				case AnimalType.WhiteTail_Female:		_AnimalPool_WhiteTail_Female.ReturnElement(go);				break;

				case AnimalType.BlueBird:				_CritterPool_BlueBird.ReturnElement(go);					break;
				case AnimalType.Cougar:					_CritterPool_Cougar.ReturnElement(go);						break;
				case AnimalType.Fox:					_CritterPool_Fox.ReturnElement(go);							break;
				case AnimalType.Pigeon:					_CritterPool_Pigeon.ReturnElement(go);						break;
				case AnimalType.Possum:					_CritterPool_Possum.ReturnElement(go);						break;
				case AnimalType.Rabbit:					_CritterPool_Rabbit.ReturnElement(go);						break;
				case AnimalType.Raccoon:				_CritterPool_Raccoon.ReturnElement(go);						break;
				case AnimalType.Skunk:					_CritterPool_Skunk.ReturnElement(go);						break;
				case AnimalType.Squirrel:				_CritterPool_Squirrel.ReturnElement(go);					break;
				case AnimalType.Wolf:					_CritterPool_Wolf.ReturnElement(go);						break;
				
				default:								LgBaseClass.DebugAssert(false, "Add support for this animal type: " + type.ToString());
														break;
			}		
		}
		
		/// <summary>
		/// Does something only in mobile device builds (iOS or Android, not the editor). It
		/// static-batches the "site_illinois" child of the object with this UID, and does nothing
		/// if either object is absent.
		/// </summary>
		public void CombineEnvironment()
		{
			if(LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
			{
				if(!LgBaseClass.IsEditor())
				{
					GameObject b = AssetManager.TryFindGameObjectByUID(1429826619);
					if(b != null)
					{
						GameObject illinois = LgBaseClass.GameObjectFindChild(b, "site_illinois");
						if(illinois != null)
						{
							StaticBatchingUtility.Combine(illinois);
						}
					}
				}
			}
		}
		
		// ----------------------------------------------		
		public GameObject GetAvatar()
		{
			GameObject result = null;
			if (_PlayerAvatar != null)
				result = _PlayerAvatar;
			return result;
		}
		
		public Camera GetHuntCamera()
		{
			Camera result = null;
			if (_HuntCamera != null)
				result = _HuntCamera;
			return result;
		}

		/// <summary>
		/// Returns the live list, not a copy, so anything a caller adds to it or removes from it
		/// changes what this instance holds.
		/// </summary>
		public List<AnimalType> GetHuntAnimalTypes()
		{
			return _AnimalsTypes_List;
		}
		
		public List<GameObject> GetAnimalTemplateList()
		{
			return _AnimaleTemplate_List;
		}
		
		// ----------------------------------------------
		public GameObject Get_AnimalsContainer()
		{
			GameObject result = null;
			if ( _AnimalsContainer != null)
				result = _AnimalsContainer;
			return result;
		}
		
		/// <summary>
		/// Unlike the getters above, this returns the field directly, without the null
		/// normalization.
		/// </summary>
		public GameObject GetHuntEnvironmentGo()
		{
			return _HuntEnvironment;
		}

		// ---------------------------------------------------------------------
		public override void Destroy()
		{
			// Teardown runs in this order: base cleanup, instantiated roots, the hunt instance if
			// it is still alive, the global registration, the asset notice, the pools, the
			// surviving animals, and the shared kill lists. A ScreenClosed message carrying this
			// FSM's default name is broadcast last.
			base.Destroy();
			
			// Destroy all the stuff we instantiated
			for (int i = 0; i < _DestroyList.Count; i++)
				if (_DestroyList[i] != null)
					UnityEngine.Object.Destroy(_DestroyList[i]);
			
			// See if we still have a hunt instance then clear it
			if ((Bbh.CurrentHunt.HuntInstanceFsm != null) && (Bbh.CurrentHunt.HuntInstanceFsm.WasDestroyed()==false))		
			{
				// The hunt instance is destroyed only when it has not already destroyed itself,
				// and the reference is cleared afterwards so that no other code reaches a dead
				// FSM.
				Bbh.CurrentHunt.HuntInstanceFsm.Destroy();
				Bbh.CurrentHunt.HuntInstanceFsm = null;
			}			

			// Clearing the registration lets the constructor's singleton check pass for the next
			// hunt.
			Bbh.HuntModeFsm = null;
			_DestroyList.Clear();
			
			// Notify we destroyed the assets
			AssetManager.NotifyAssetsDeleted();
			
			// Destroy all the pools
			for (int i = 0; i < _PoolList.Count; i++)
				if (_PoolList[i] != null)
					_PoolList[i].Destroy();
			
			// Destroy all the animals
			if(Bbh.CurrentHunt.AliveAnimalList != null)
			{
				// DestroySafe is called on each live animal before the list is cleared, so no
				// animal stays behind once the list is emptied.
				for (int i = 0; i < Bbh.CurrentHunt.AliveAnimalList.Count; i++)	
					if (Bbh.CurrentHunt.AliveAnimalList[i] != null)
						Bbh.CurrentHunt.AliveAnimalList[i].DestroySafe();
				
				// The kill lists are only cleared, not set to null, so later hunts reuse the same
				// list objects.
				Bbh.CurrentHunt.AliveAnimalList.Clear();
			}
			
			if(Bbh.CurrentHunt.AnimalKillList != null)
			{
				Bbh.CurrentHunt.AnimalKillList.Clear();
			}
			
			if(Bbh.CurrentHunt.TrophyKillReportList != null)
			{
				Bbh.CurrentHunt.TrophyKillReportList.Clear();
			}
			
			if(Bbh.CurrentHunt.CritterKillReportList != null)
			{
				Bbh.CurrentHunt.CritterKillReportList.Clear();
			}
			
			if(Bbh.CurrentHunt.BonusKillReportList != null)
			{
				Bbh.CurrentHunt.BonusKillReportList.Clear();
			}
			
			if(Bbh.CurrentHunt.SpecialKillReportList != null)
			{
				Bbh.CurrentHunt.SpecialKillReportList.Clear();
			}
			
			// Code elsewhere that waits for this hunt mode to close can recognise the message by
			// this class's default name.
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhHuntModeFsm>(), false));
		}

		// ---------------------------------------------------------------------------------------------
		private class BaseState : LgFsmState<BbhHuntModeFsm>
		{ }
		
		// ---------------------------------------------------------------------------------------------
		private class LoadHuntBundleState : BaseState
		{
			/// <summary>
			/// Latches after the first LoadBundle call that returns true, so the load is requested
			/// only once. If LoadBundle returns false, the request is tried again on the next
			/// frame.
			/// </summary>
			bool bRequestedBundleLoad;

			// ---------------------------------------------------
			protected override void EnterState()
			{
				// First unloads the bundle of every other area so that only the current area's
				// bundle stays in memory. Both "Area_0001" and "Area_0002" map to the West
				// Virginia bundle, so neither one unloads it while the other is the current area.
				// Area ids with no case give an empty name and are skipped.
				foreach (AreaData.AreaInfo area in AreaData.GetAllAreas())
				{
					// Area filtering reads Bbh.CurrentHunt.HuntInfo, while the bundle choice
					// further down reads the parent's _HuntInfo.
					if (Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId != area.UniqueId)
					{
						string bundleName = string.Empty;
						switch (area.UniqueId)
						{
							case "Area_0001":
							{
								if (Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId != "Area_0002")
									bundleName = "BundleName_Hunt_WestVirginia";
							}break;
							
							case "Area_0002":
							{
								if (Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId != "Area_0001")
									bundleName = "BundleName_Hunt_WestVirginia";
							}break;
							
							case "Area_0003":
							{
								bundleName = "BundleName_Hunt_Illinois";
							}break;
							
							case "Area_0004":
							{
								bundleName = "BundleName_Hunt_BritishColumbia";
							}break;
							
							case "Area_0005":
							{
								bundleName = "BundleName_Hunt_Minnesota";
							}break;
						}
						
						if (!string.IsNullOrEmpty(bundleName))
						{
							// A bundle is unloaded only when it is loaded. The message is logged
							// at error level, so it appears in error logs.
							if (BundleManager.IsBundleLoaded(bundleName))
							{
								LgBaseClass.LogError("Unloading Bundle: " + bundleName);
								BundleManager.UnloadBundle(bundleName);
							}
						}
					}
				}
			
				// Selects the bundle for the hunt location and marks that location's static flag.
				// FrameUpdate does the loading itself.
				switch(parentFsm._HuntInfo.Location)
				{
					case HuntLocation.BritishColumbia: 
					{
						_bBundleLoaded_Hunt_BritishColumbia = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_BritishColumbia";
						break;
					}
					
					case HuntLocation.Idaho: 
					{
						_bBundleLoaded_Hunt_Idaho = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Idaho";
						break;
					}
					
					case HuntLocation.Illinois: 
					{
						_bBundleLoaded_Hunt_Illinois = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Illinois";
						break;
					}
					
					case HuntLocation.Minnesota: 
					{
						_bBundleLoaded_Hunt_Minnesota = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Minnesota";
						break;
					}
					
					case HuntLocation.Montana: 
					{
						_bBundleLoaded_Hunt_Montana = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Montana";
						break;
					}
					
					case HuntLocation.Nevada:
					{
						_bBundleLoaded_Hunt_Nevada = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Nevada";
						break;
					}
					
					case HuntLocation.Saskatchewan: 
					{
						_bBundleLoaded_Hunt_Saskatchewan = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Saskatchewan";
						break;
					}
					
					case HuntLocation.WestVirginia: 
					{
						_bBundleLoaded_Hunt_WestVirginia = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_WestVirginia";
						break;
					}
					
					case HuntLocation.Wyoming: 
					{
						_bBundleLoaded_Hunt_Wyoming = true;
						parentFsm._HuntBundleName = "BundleName_Hunt_Wyoming";
						break;
					}

					// For an unmapped location _HuntBundleName stays null, and FrameUpdate then
					// polls with that null name.
					default :
					{
						LgBaseClass.DebugAssert(false, "Add support for this hunt map: " + parentFsm._HuntInfo.Location.ToString());
						break;	
					}
				}			
			}

			/// <summary>
			/// Downloaded byte count captured on the first frame it is non-zero. It is subtracted
			/// from both the done and the total counts so the progress bar starts at 0 for this
			/// session.
			/// </summary>
			uint _StartSize;
			// ---------------------------------------------------
			protected override void FrameUpdate()
			{
				// Each frame it requests the hunt bundle if needed, publishes a progress fraction
				// to the board transition, and moves on once all three required bundles are
				// loaded.
				base.FrameUpdate();
				
				if ((!BundleManager.IsBundleLoaded(parentFsm._HuntBundleName)) && (!bRequestedBundleLoad))
					bRequestedBundleLoad = BundleManager.LoadBundle(parentFsm._HuntBundleName);
				
				// Progress bar calculation
				uint totalSize, totalDownloaded;
				
				// Progress adds the background downloader's figures for the West Virginia bundle
				// to the size of this hunt's bundle. The bundle currently being downloaded is
				// counted only when it is this hunt's bundle.
				Bbh.BackgroundDownloader.GetProgressToBundle("BundleName_Hunt_WestVirginia", out totalSize, out totalDownloaded);
				totalSize		+= BundleManager.GetBundleSize(parentFsm._HuntBundleName);
				
				if (_StartSize == 0u)
					_StartSize = totalDownloaded;
				
				int currentBundleTotalSize;
				int currentBundleDownloadedSize;

				string currentBundle = BundleManager.GetCurrentBundleDownloadedProgress(out currentBundleDownloadedSize, out currentBundleTotalSize);
				if (currentBundle == parentFsm._HuntBundleName)
					totalDownloaded += (uint)currentBundleDownloadedSize;
				
				// Worked example: a reported total of 100 plus a hunt bundle of 50 gives 150. With
				// 40 already downloaded at the start and 25 of the current bundle now done, the
				// result is (65 - 40) / (150 - 40), about 0.23. All values are uint, so the
				// subtraction happens before the float conversion.
				BbhBoardTransitionFsm._CurrentProgress = (float)(totalDownloaded - _StartSize) / (float)(totalSize - _StartSize);
				
				// The hunt bundle, AnimalsBundle and BundleName_SharedHuntStuff must all be
				// loaded, because InitState loads prefabs from each of them.
				if ((BundleManager.IsBundleLoaded(parentFsm._HuntBundleName)) &&
					(BundleManager.IsBundleLoaded("AnimalsBundle")) &&
					(BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff")))
				{
					// The frame handler is removed before swapping, so this check cannot run again
					// during the swap delay.
					SetFrameUpdateHandler(null);
					Leave();
				}
			}

			// ---------------------------------------------------
			void Leave()
			{
				LgBaseClass.Assert(BundleManager.IsBundleLoaded(parentFsm._HuntBundleName), "how is our bundle not loaded: " + parentFsm._HuntBundleName);
				
				SwapState(new InitState());
			}	
		}

		// ---------------------------------------------------------------------------------------------
		private class InitState : BaseState
		{
			// ---------------------------------------------------
			protected override void EnterState()
			{
				// Builds the whole session in one call. It resets the shared hunt record, costs
				// the powerups, instantiates the prefabs, builds the pools, places the avatar,
				// looks up the scene objects, sets the female kill limit, and creates the avatar
				// and hunt instance FSMs. It then swaps to PlayingState.
				Bbh.CurrentHunt.Reset();
				
				// Adds up the cost of every powerup moved into this hunt and skips ids that
				// PowerupData does not know. For example, costs of 100 and 250 plus one unknown id
				// give 350.
				int cost = 0;
				for(int i = 0; i < Bbh.CurrentPlayer.Powerups_MoveToCurrentHunt.Count; ++i)
				{
					BbhPowerup.Powerup currentPowerup = Bbh.CurrentPlayer.Powerups_MoveToCurrentHunt[i];
					PowerupData.PowerupInfo info = PowerupData.GetPowerupById(currentPowerup.UniqueId);
					if(info != null)
					{
						cost += info.GetCost();
					}
				}
				
				Bbh.CurrentHunt.PowerupCosts = cost;
				
				// The tournament flag comes from MustBeatPrimary. When the flag is set, the
				// one-time progression event is recorded as well.
				Bbh.bJustPlayedTournamentHunt = Bbh.CurrentHunt.HuntInfo.MustBeatPrimary;
				if(Bbh.bJustPlayedTournamentHunt)
				{
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.PlayedTournamentHunt);
				}
				
				Bbh.CharacterMessages.ClearAllMessages();
				
				for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
				{
					Bbh.CurrentPlayer.Guns[i].UpdateStats();
				}
				
				// These calls must stay in this order. InstantiatePrefabs sets the templates, the
				// containers and the avatar, and CreateAnimalPools and SetPlayerAvatar both read
				// those fields.
				InstantiatePrefabs();
				CreateAnimalPools();
				SetPlayerAvatar();
				CreatePaths();
				
				parentFsm._RightTarget		= AssetManager.FindGameObjectByUID(1428706812);

				// KillCam_Root is found under the environment, which InstantiatePrefabs must
				// already have set. The camera root is switched off until KillCamState needs it.
				parentFsm.KillCam_Root = LgBaseClass.GameObjectFindChild(parentFsm._HuntEnvironment, "KillStageRoot");
				parentFsm.KillCam_CameraRoot = AssetManager.FindGameObjectByUID(1428007596);
				parentFsm.KillCam_CameraRoot.SetActive(false);
				parentFsm.KillCam_AnimalRotationObj = AssetManager.FindGameObjectByUID(1428007597);
				parentFsm.KillCam_AnimalRoot = AssetManager.FindGameObjectByUID(1428007598);

				// The environment helper is chosen by the hunt's UniqueId among the children of
				// this container. It is activated and asked to update the environment.
				GameObject huntEnvs = AssetManager.FindGameObjectByUID(1429820396);
				GameObject huntEnv = LgBaseClass.GameObjectFindChild(huntEnvs, Bbh.CurrentHunt.HuntInfo.UniqueId);
				huntEnv.SetActive(true);                       
				LgBaseClass.DebugAssert(huntEnv != null, "Add support for hunt: " + Bbh.CurrentHunt.HuntInfo.UniqueId + ", make a hunthelper in the scene...");
				huntEnv.GetComponent<EnvironmentPlacementHelper>().UpdateEnvironment = true;

				// Bloom intensity is overridden only for the web player and WebGL; on every other
				// platform it keeps the prefab's value.
				GameObject bloomObj = AssetManager.FindGameObjectByUID(1437059185);
				UnityStandardAssets.ImageEffects.Bloom bloom = bloomObj.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();

				if (LgBaseClass.IsWeb())
				{
					bloom.bloomIntensity = Bbh.BloomIntensity_WebPlayer;
				}
				else if (LgBaseClass.IsWebGL())
				{
					bloom.bloomIntensity = Bbh.BloomIntensity_WebGL;
				}

				
				// Example: with the DoeTag powerup and the tunable at its default of 1, the limit
				// becomes 1 + 1 = 2. Without the powerup it is 1. PlayingState ends the hunt once
				// this limit is reached.
				int FemaleKillLimitPowerup	= 0;
				if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.DoeTag).UniqueId))
				{
					FemaleKillLimitPowerup	+= Bbh.GameTunables.GetValue<int>("PowerupValue_DoeTag", 1);
				}
				Bbh.CurrentHunt.FemaleKillLimit = 1 + FemaleKillLimitPowerup;

				BbhHuntAvatarFsm.Create();
				
				// The hunt instance FSM is created after the pools and containers exist, and it is
				// stored on Bbh.CurrentHunt, where Destroy and PlayingState reach it.
				Bbh.CurrentHunt.HuntInstanceFsm = new BbhHuntInstanceFsm(parentFsm._HuntInfo);
				
				// On mobile device builds the Animation components under "site_illinois" are
				// turned off, through a callback on its children.
				if(LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
				{
					if(!LgBaseClass.IsEditor())
					{
						GameObject b = AssetManager.TryFindGameObjectByUID(1429826619);
						if(b != null)
						{
							GameObject illinois = LgBaseClass.GameObjectFindChild(b, "site_illinois");
							if(illinois != null)
							{
								LgBaseClass.GameObjectChildCallback(illinois, DisableAnimation);
							}
						}
					}
				}
				
				SwapState(new DelaySwapState(new PlayingState(), 0.01f));
			}
			
			/// <summary>
			/// GetComponentsInChildren with no arguments skips inactive objects, so animations
			/// under disabled children stay enabled.
			/// </summary>
			private void DisableAnimation(GameObject go)
			{
				Animation[] animations = null;
				animations = go.GetComponentsInChildren<Animation>();
				
				for(int i = 0; i < animations.Length; ++i)
				{
					animations[i].enabled = false;
				}
			}
			
			// ----------------------------------------------
			private void InstantiatePrefabs()
			{
				// At first we determine if we should instantiate anything from this bundle...
				HuntData.HuntAssets assetsToInstantiate 	= parentFsm._HuntInfo.GetAssetsList();
				
				// Collects prefab-to-bundle pairs from the hunt's asset list, keyed by bundle. Add
				// throws if one prefab name appears under two bundles.
				string[] bundleAssets = assetsToInstantiate.GetKeys();
				for(int i=0;i<bundleAssets.Length;i++)
				{
					HuntData.BundledItems b 	= assetsToInstantiate.GetItemsForBundle(bundleAssets[i]);
					for(int j=0;j<b.Count;j++)
						parentFsm._AssetsToInstantiate_Dict.Add(b[j].Prefab, b[j].RegisteredBundleName);
				}
				
				// Get all the animal types we have at our disposal...
				Array allTypes 								= Enum.GetValues(typeof(AnimalType));
				// Every AnimalType except INVALID and names starting with "Rare_" is instantiated
				// from AnimalsBundle, unless the hunt's list already names it. ContainsKey
				// prevents a duplicate Add.
				for (int i=0;i<allTypes.Length;i++)
				{
					AnimalType type			= (AnimalType)allTypes.GetValue(i);
					
					if(type == AnimalType.INVALID)	continue;
					if(type.ToString().StartsWith("Rare_"))	continue;
					
					if(!parentFsm._AssetsToInstantiate_Dict.ContainsKey(type.ToString()))
					{
						// Lets assume all the animals are in the Animals bundle
						parentFsm._AssetsToInstantiate_Dict.Add(type.ToString(), "AnimalsBundle");
					}
				}

				// Add the assets that are always needed
				parentFsm._AssetsToInstantiate_Dict.Add("Player", "BundleName_SharedHuntStuff");
				
				// Each prefab is loaded, instantiated and wrapped in a new parent at the identity
				// transform. The wrapper takes the asset key as its name and the model is renamed
				// "FbxObject". CreateAnimalPools and the kill camera later find the model by that
				// child name.
				foreach (KeyValuePair<string, string> kvp in parentFsm._AssetsToInstantiate_Dict)
				{
					UnityEngine.Object subobject = AssetManager.LoadObjectFromAssetBundle(kvp.Value, kvp.Key, typeof(UnityEngine.GameObject));
					GameObject go = AssetManager.InstantiatePrefab(subobject);
					
					GameObject goParent = new GameObject();
					goParent.transform.localPosition = Vector3.zero;
					goParent.transform.localRotation = Quaternion.identity;
					goParent.transform.localScale = Vector3.one;
					
					go.transform.parent = goParent.transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
					
					go.name = "FbxObject";
					goParent.name = kvp.Key;
					
					// Sometimes we will need multiple instances of the same prefab, but register them differently
					// For example : we will have 4 of each animal, we will need to instantiate that model 4 times, and change the layer on each instantiated model
					parentFsm._DestroyList.Add(goParent);
					
					// Does this even belong here ?? Maybe this is the hunt instance fsm's job ??
					int layer = 0;
					// A key ending in "_Environment" sets the environment root and looks up the
					// animal and player containers by UID. If several such keys exist, the last
					// one enumerated wins.
					if (kvp.Key.EndsWith("_Environment"))
					{
						layer = LayerMask.NameToLayer("Hunt_Environment");
						parentFsm._HuntEnvironment = goParent;
						parentFsm._AnimalsContainer = AssetManager.FindGameObjectByUID(1426262257);
						parentFsm._AnimalsContainer.transform.localPosition = new Vector3(0, 10000, 0);
						parentFsm._PlayerContainer = AssetManager.FindGameObjectByUID(1426280481);
					}
					else
					{
						layer = LayerMask.NameToLayer("Hunt_Animals");
					}
					
					// The player wrapper is put on the environment layer and becomes the avatar,
					// and its camera drift distance is set to 3.
					if (kvp.Key == "Player") 
					{
						layer = LayerMask.NameToLayer("Hunt_Environment");
						parentFsm._PlayerAvatar = goParent;
						go.GetComponent<HuntCameraDrift>().maxDistance = 3f;
					}
					
					// Applies the layer to the wrapper and all of its children.
					NGUITools.SetLayer(goParent, layer);

					// Wrapper names match AnimalType names. A match records the type and stores
					// the wrapper as that type's template. Bird templates also get a random
					// NavMeshAgent base offset between 3 and 8, chosen once per session.
					if (kvp.Key == "WhiteTail_Buck")         { parentFsm._AnimalsTypes_List.Add(AnimalType.WhiteTail_Buck);				parentFsm._AnimalPoolTemplate_WhiteTail_Buck = goParent;				} else
					if (kvp.Key == "WhiteTail_BigBuck")      { parentFsm._AnimalsTypes_List.Add(AnimalType.WhiteTail_BigBuck);			parentFsm._AnimalPoolTemplate_WhiteTail_BigBuck = goParent;				} else
					if (kvp.Key == "WhiteTail_MonsterBuck")  { parentFsm._AnimalsTypes_List.Add(AnimalType.WhiteTail_MonsterBuck);		parentFsm._AnimalPoolTemplate_WhiteTail_MonsterBuck = goParent;			} else
					if (kvp.Key == "WhiteTail_Female")       { parentFsm._AnimalsTypes_List.Add(AnimalType.WhiteTail_Female);			parentFsm._AnimalPoolTemplate_WhiteTail_Female = goParent;				} else

					if (kvp.Key == "BigHorn_BigBuck")        { parentFsm._AnimalsTypes_List.Add(AnimalType.BigHorn_BigBuck);			parentFsm._AnimalPoolTemplate_BigHorn_BigBuck = goParent;				} else
					if (kvp.Key == "BigHorn_Buck")           { parentFsm._AnimalsTypes_List.Add(AnimalType.BigHorn_Buck);				parentFsm._AnimalPoolTemplate_BigHorn_Buck = goParent;					} else
					if (kvp.Key == "BigHorn_Female")         { parentFsm._AnimalsTypes_List.Add(AnimalType.BigHorn_Female);				parentFsm._AnimalPoolTemplate_BigHorn_Female = goParent;				} else
					if (kvp.Key == "BigHorn_MonsterBuck")    { parentFsm._AnimalsTypes_List.Add(AnimalType.BigHorn_MonsterBuck);		parentFsm._AnimalPoolTemplate_BigHorn_MonsterBuck = goParent;			} else
					
					if (kvp.Key == "Elk_BigBuck")            { parentFsm._AnimalsTypes_List.Add(AnimalType.Elk_BigBuck);				parentFsm._AnimalPoolTemplate_Elk_BigBuck = goParent;					} else
					if (kvp.Key == "Elk_Buck")               { parentFsm._AnimalsTypes_List.Add(AnimalType.Elk_Buck);					parentFsm._AnimalPoolTemplate_Elk_Buck = goParent;						} else
					if (kvp.Key == "Elk_Female")             { parentFsm._AnimalsTypes_List.Add(AnimalType.Elk_Female);					parentFsm._AnimalPoolTemplate_Elk_Female = goParent;					} else
					if (kvp.Key == "Elk_MonsterBuck")        { parentFsm._AnimalsTypes_List.Add(AnimalType.Elk_MonsterBuck);			parentFsm._AnimalPoolTemplate_Elk_MonsterBuck = goParent;				} else

					if (kvp.Key == "BlueBird")               { parentFsm._AnimalsTypes_List.Add(AnimalType.BlueBird);					parentFsm._CritterPoolTemplate_BlueBird = goParent;						go.GetComponent<UnityEngine.NavMeshAgent>().baseOffset = UnityEngine.Random.Range(3f, 8f); } else
					if (kvp.Key == "Cougar")                 { parentFsm._AnimalsTypes_List.Add(AnimalType.Cougar);						parentFsm._CritterPoolTemplate_Cougar = goParent;						} else
					if (kvp.Key == "Fox")                    { parentFsm._AnimalsTypes_List.Add(AnimalType.Fox);						parentFsm._CritterPoolTemplate_Fox = goParent;							} else
					if (kvp.Key == "Pigeon")                 { parentFsm._AnimalsTypes_List.Add(AnimalType.Pigeon);						parentFsm._CritterPoolTemplate_Pigeon = goParent;						go.GetComponent<UnityEngine.NavMeshAgent>().baseOffset = UnityEngine.Random.Range(3f, 8f); } else
					if (kvp.Key == "Possum")                 { parentFsm._AnimalsTypes_List.Add(AnimalType.Possum);						parentFsm._CritterPoolTemplate_Possum = goParent;						} else
					if (kvp.Key == "Rabbit")                 { parentFsm._AnimalsTypes_List.Add(AnimalType.Rabbit);						parentFsm._CritterPoolTemplate_Rabbit = goParent;						} else
					if (kvp.Key == "Raccoon")                { parentFsm._AnimalsTypes_List.Add(AnimalType.Raccoon);					parentFsm._CritterPoolTemplate_Raccoon = goParent;						} else
					if (kvp.Key == "Skunk")                  { parentFsm._AnimalsTypes_List.Add(AnimalType.Skunk);						parentFsm._CritterPoolTemplate_Skunk = goParent;						} else
					if (kvp.Key == "Squirrel")               { parentFsm._AnimalsTypes_List.Add(AnimalType.Squirrel);					parentFsm._CritterPoolTemplate_Squirrel = goParent;						} else
					if (kvp.Key == "Wolf")                   { parentFsm._AnimalsTypes_List.Add(AnimalType.Wolf);						parentFsm._CritterPoolTemplate_Wolf = goParent;							}
				}
				
				// The dictionary is emptied after use, so a later InitState on the same instance
				// starts from nothing.
				parentFsm._AssetsToInstantiate_Dict.Clear();

				{				
					// Instantiate & Setup Primary Gun
					UnityEngine.Object gunSub = null;
					// A gun is built only when its weapon id is set. The RentedRifle and
					// RentedShotgun powerups swap in a fixed prefab name, but SetupGun still
					// receives the player's own gun for the equipped id.
					GameObject gun = null;
					GunData.GunInfo currentGun = null;
					GunSetupHelper gunHelper = null;

					if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.PrimaryWeaponId))
					{
						currentGun = GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
						GameObject primaryGunContainer = AssetManager.FindGameObjectByUID(1435611363);
						
						string prefabName				= currentGun.PrefabName;
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId))
						{
							prefabName = "Rifle_Pinpoint";
						}

						// Gun prefabs come from the shared hunt bundle and are parented to a
						// UID-found container at the identity transform, on the environment layer.
						gunSub 							= AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff", prefabName, typeof(UnityEngine.GameObject));
						gun 							= AssetManager.InstantiatePrefab(gunSub);
						gun.transform.parent 			= primaryGunContainer.transform;
						gun.transform.localPosition 	= Vector3.zero;
						gun.transform.localRotation 	= Quaternion.identity;
						gun.transform.localScale 		= Vector3.one;
						NGUITools.SetLayer(gun, LayerMask.NameToLayer("Hunt_Environment"));
						
						gunHelper = gun.GetComponent<GunSetupHelper>();
						if(gunHelper != null)
						{
							gunHelper.SetupGun(Bbh.CurrentPlayer.GetOurGunById(currentGun.UniqueId));
						}
					}
					
					// Instantiate & Setup Secondary Gun
					if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.SecondaryWeaponId))
					{
						// The secondary gun follows the same steps as the primary, with its own
						// container and its own powerup override.
						currentGun 						= GunData.GetGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
						GameObject secondaryGunContainer = AssetManager.FindGameObjectByUID(1435615321);
						
						string prefabName				= currentGun.PrefabName;
						if(Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId))
						{
							prefabName = "Shotgun_Havok";
						}

						gunSub 							= AssetManager.LoadObjectFromAssetBundle("BundleName_SharedHuntStuff", prefabName, typeof(UnityEngine.GameObject));
						gun 							= AssetManager.InstantiatePrefab(gunSub);
						gun.transform.parent 			= secondaryGunContainer.transform;
						gun.transform.localPosition 	= Vector3.zero;
						gun.transform.localRotation 	= Quaternion.identity;
						gun.transform.localScale 		= Vector3.one;
						NGUITools.SetLayer(gun, LayerMask.NameToLayer("Hunt_Environment"));
						
						gunHelper = gun.GetComponent<GunSetupHelper>();
						if(gunHelper != null)
						{
							gunHelper.SetupGun(Bbh.CurrentPlayer.GetOurGunById(currentGun.UniqueId));
						}
					}
				}
			}
			
			// ----------------------------------------------
			private void CreateAnimalPools()
			{
				// Get all thw animal types we need prefabs for
				for(int i = 0; i < parentFsm._AnimalsTypes_List.Count; ++i)
				{
					// Maps each recorded type to its template. The order of _AnimaleTemplate_List
					// follows the order of _AnimalsTypes_List.
					switch(parentFsm._AnimalsTypes_List[i])
					{
						case AnimalType.WhiteTail_Buck: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_WhiteTail_Buck); 			break;
						case AnimalType.WhiteTail_BigBuck: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_WhiteTail_BigBuck); 		break;
						case AnimalType.WhiteTail_MonsterBuck: 	parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_WhiteTail_MonsterBuck);	break;
						case AnimalType.WhiteTail_Female: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_WhiteTail_Female); 		break;
						case AnimalType.BigHorn_Buck: 			parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_BigHorn_Buck); 			break;
						case AnimalType.BigHorn_BigBuck: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_BigHorn_BigBuck); 			break;
						case AnimalType.BigHorn_MonsterBuck: 	parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_BigHorn_MonsterBuck); 	break;
						case AnimalType.BigHorn_Female: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_BigHorn_Female); 			break;
						case AnimalType.Elk_Buck:				parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_Elk_Buck);				break;
						case AnimalType.Elk_BigBuck: 			parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_Elk_BigBuck);				break;
						case AnimalType.Elk_MonsterBuck: 		parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_Elk_MonsterBuck);			break;
						case AnimalType.Elk_Female: 			parentFsm._AnimaleTemplate_List.Add(parentFsm._AnimalPoolTemplate_Elk_Female);				break;
							
						case AnimalType.BlueBird: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_BlueBird); 				break;
						case AnimalType.Cougar: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Cougar); 				break;
						case AnimalType.Fox: 					parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Fox); 					break;
						case AnimalType.Pigeon: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Pigeon); 					break;
						case AnimalType.Possum: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Possum); 					break;
						case AnimalType.Rabbit: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Rabbit); 					break;
						case AnimalType.Raccoon: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Raccoon); 				break;
						case AnimalType.Skunk: 					parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Skunk); 					break;
						case AnimalType.Squirrel: 				parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Squirrel); 				break;
						case AnimalType.Wolf: 					parentFsm._AnimaleTemplate_List.Add(parentFsm._CritterPoolTemplate_Wolf); 					break;
						
						default:								LgBaseClass.DebugAssert(false, "Add support for this animal type: " + parentFsm._AnimalsTypes_List[i].ToString());
																break;
					}
				}
				
				// Create pools for all of the animals...
				for(int i = 0; i < parentFsm._AnimaleTemplate_List.Count; ++i)
				{
					// The starting value of 10 is replaced by the per-type size in every matched
					// case, and all of those sizes are 1.
					GameObject template = null;
					GameObject go = null;
					int poolSize = 10;
					
					template = parentFsm._AnimaleTemplate_List[i];

					// Each template is moved into its own holder, named "Pool_" plus the template
					// name, under the animals container at x = -5000.
					go = new GameObject();
					go.name = "Pool_" + template.name;
					go.transform.parent = parentFsm._AnimalsContainer.transform;
					go.transform.localPosition = new Vector3 (-5000, 0, 0);
					go.transform.localScale = Vector3.one;
					go.transform.localRotation = Quaternion.identity;
					template.transform.parent = go.transform;
					template.transform.localPosition = Vector3.zero;
					template.transform.localRotation = Quaternion.identity;
					template.transform.localScale = Vector3.one;

					// On the template's model the Animation component is destroyed and the
					// NavMeshAgent is turned off. Object.Destroy takes effect at the end of the
					// frame, not at once.
					GameObject templateFbx = LgBaseClass.GameObjectFindChild(template, "FbxObject");
					if(templateFbx.GetComponent<Animation>() != null)
					{
						UnityEngine.Object.Destroy(templateFbx.GetComponent<Animation>());
					}
					
					if(templateFbx.GetComponent<NavMeshAgent>() != null)
					{
						templateFbx.GetComponent<NavMeshAgent>().enabled = false;
					}
					
					// The template's name equals its asset key, so it matches the AnimalType names
					// in these cases.
					switch(parentFsm._AnimaleTemplate_List[i].name)
					{
						case "WhiteTail_Buck":
						{	
							poolSize = parentFsm._AnimalPoolSize_WhiteTail_Buck;
							parentFsm._AnimalPool_WhiteTail_Buck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_WhiteTail_Buck);
							break;
						}
						
						case "WhiteTail_BigBuck":	
						{
							poolSize = parentFsm._AnimalPoolSize_WhiteTail_BigBuck;
							parentFsm._AnimalPool_WhiteTail_BigBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_WhiteTail_BigBuck);
							break;
						}
						
						case "WhiteTail_MonsterBuck":
						{	
							poolSize = parentFsm._AnimalPoolSize_WhiteTail_MonsterBuck;
							parentFsm._AnimalPool_WhiteTail_MonsterBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_WhiteTail_MonsterBuck);
							break;
						}
						
						case "WhiteTail_Female":	
						{
							poolSize = parentFsm._AnimalPoolSize_WhiteTail_Female;
							parentFsm._AnimalPool_WhiteTail_Female = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_WhiteTail_Female);
							break;
						}
						
						case "Elk_Buck":
						{
							poolSize = parentFsm._AnimalPoolSize_Elk_Buck;
							parentFsm._AnimalPool_Elk_Buck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_Elk_Buck);
							break;
						}
						
						case "Elk_BigBuck":
						{
							poolSize = parentFsm._AnimalPoolSize_Elk_BigBuck;
							parentFsm._AnimalPool_Elk_BigBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_Elk_BigBuck);
							break;
						}
						
						case "Elk_MonsterBuck":
						{
							poolSize = parentFsm._AnimalPoolSize_Elk_MonsterBuck;
							parentFsm._AnimalPool_Elk_MonsterBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_Elk_MonsterBuck);
							break;
						}
						
						case "Elk_Female":
						{
							poolSize = parentFsm._AnimalPoolSize_Elk_Female;
							parentFsm._AnimalPool_Elk_Female = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_Elk_Female);
							break;
						}
						
						case "BigHorn_Buck":
						{
							poolSize = parentFsm._AnimalPoolSize_BigHorn_Buck;
							parentFsm._AnimalPool_BigHorn_Buck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_BigHorn_Buck);
							break;
						}
						
						case "BigHorn_BigBuck":
						{
							poolSize = parentFsm._AnimalPoolSize_BigHorn_BigBuck;
							parentFsm._AnimalPool_BigHorn_BigBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_BigHorn_BigBuck);
							break;
						}
						
						case "BigHorn_MonsterBuck":
						{
							poolSize = parentFsm._AnimalPoolSize_BigHorn_MonsterBuck;
							parentFsm._AnimalPool_BigHorn_MonsterBuck = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_BigHorn_MonsterBuck);
							break;
						}
						
						case "BigHorn_Female":
						{
							poolSize = parentFsm._AnimalPoolSize_BigHorn_Female;
							parentFsm._AnimalPool_BigHorn_Female = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._AnimalPool_BigHorn_Female);
							break;
						}
						
						case "BlueBird":
						{
							poolSize = parentFsm._CritterPoolSize_BlueBird;
							parentFsm._CritterPool_BlueBird = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_BlueBird);
							break;
						}
						
						case "Cougar":
						{
							poolSize = parentFsm._CritterPoolSize_Cougar;
							parentFsm._CritterPool_Cougar = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Cougar);
							break;
						}
						
						case "Fox":
						{
							poolSize = parentFsm._CritterPoolSize_Fox;
							parentFsm._CritterPool_Fox = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Fox);
							break;
						}
						
						case "Pigeon":
						{
							poolSize = parentFsm._CritterPoolSize_Pigeon;
							parentFsm._CritterPool_Pigeon = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Pigeon);
							break;
						}
						
						case "Possum":
						{
							poolSize = parentFsm._CritterPoolSize_Possum;
							parentFsm._CritterPool_Possum = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Possum);
							break;
						}
						
						case "Rabbit":
						{
							poolSize = parentFsm._CritterPoolSize_Rabbit;
							parentFsm._CritterPool_Rabbit = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Rabbit);
							break;
						}
						
						case "Raccoon":
						{
							poolSize = parentFsm._CritterPoolSize_Raccoon;
							parentFsm._CritterPool_Raccoon = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Raccoon);
							break;
						}
						
						case "Skunk":
						{
							poolSize = parentFsm._CritterPoolSize_Skunk;
							parentFsm._CritterPool_Skunk = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Skunk);
							break;
						}
						
						case "Squirrel":
						{
							poolSize = parentFsm._CritterPoolSize_Squirrel;
							parentFsm._CritterPool_Squirrel = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Squirrel);
							break;
						}
						
						case "Wolf":
						{
							poolSize = parentFsm._CritterPoolSize_Wolf;
							parentFsm._CritterPool_Wolf = new LgGameObjectPool(go.name, template, false, poolSize, poolSize);
							parentFsm._PoolList.Add(parentFsm._CritterPool_Wolf);
							break;
						}
						
						default:
						{
							LgBaseClass.DebugAssert(false, "Add support for this template: " + parentFsm._AnimaleTemplate_List[i].name);
							break;
						}
					}
				}
			}

			// -----------------------------------------------
			private void FixStandardShader(GameObject go)
			{
				// Re-applies the "Standard" shader to every child renderer that uses it. For
				// materials in _Mode 2 it sets alpha blending with ZWrite off and render queue
				// 3000. Renderer.material gives each renderer its own material instance.
				Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
				for (int i=0;i<renderers.Length;i++)
				{
					if(renderers[i].material.shader.name == "Standard")
					{
						renderers[i].material.shader = Shader.Find("Standard");
						if(renderers[i].material.GetFloat("_Mode") == 2.0f)
						{
							renderers[i].material.SetFloat("_Mode", 2.0f);
							renderers[i].material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
							renderers[i].material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
							renderers[i].material.SetInt("_ZWrite", 0);
							renderers[i].material.DisableKeyword("_ALPHATEST_ON");
							renderers[i].material.EnableKeyword("_ALPHABLEND_ON");
							renderers[i].material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
							renderers[i].material.renderQueue = 3000;
						}
					}
				}
			}
			
			// ----------------------------------------------
			private void SetPlayerAvatar()
			{
				// Fix player avatar
				parentFsm._PlayerAvatar.transform.parent 			= parentFsm._PlayerContainer.transform;
				// Requires InstantiatePrefabs to have set both _PlayerAvatar and _PlayerContainer.
				// The avatar is placed at the identity transform inside the container.
				parentFsm._PlayerAvatar.transform.localPosition 	= Vector3.zero;
				parentFsm._PlayerAvatar.transform.localScale 		= Vector3.one;
				parentFsm._PlayerAvatar.transform.localRotation 	= Quaternion.identity;
				
				// Grab the hunt camera
				parentFsm._HuntCamera = LgBaseClass.GameObjectFindChild(parentFsm._PlayerAvatar, "Player Camera").GetComponent<Camera>();
			}
			
			// ----------------------------------------------
			private void CreatePaths()
			{
			}
		}
		
		// ---------------------------------------------------------------------------------------------
		private class PlayingState : BaseState
		{
			/// <summary>
			/// Blur component taken from the hunt camera. _BlurDelta counts its iterations from 0
			/// up to 10.
			/// </summary>
			private UnityStandardAssets.ImageEffects.Blur	_BlurEffect;
			private float									_BlurDelta;
			
			// ---------------------------------------------------
			protected override void EnterState()
			{
				// Resets the blur to off, creates the HUD and subscribes to three messages. A
				// ScreenClosed from the HUD moves the session on to the kill camera.
				base.EnterState();								
				
				_BlurEffect = parentFsm._HuntCamera.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
				_BlurEffect.iterations = 0;
				_BlurEffect.blurSpread = 0;
				_BlurEffect.enabled = false;
				
				BbhHuntHudFsm.Create();
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(HuntFinishedHandler);
				AddMessageHandler<BbhFsmMessages.HuntHud.HuntEnd> (EndHuntHandler);
				AddMessageHandler<BbhFsmMessages.HuntHud.LastSpawn>(LastSpawnHandler);
			}

			// ----------------------------------------------
			private void EndHuntHandler(BbhFsmMessages.HuntHud.HuntEnd m)
			{
				// Reached when any code, including this state's FrameUpdate, broadcasts HuntEnd.
				Bbh.HuntHudFsm.ShowHuntFinished();
			}
			
			// ----------------------------------------------
			private void LastSpawnHandler(BbhFsmMessages.HuntHud.LastSpawn m)
			{
				// Marks on the shared hunt record that no more animals will spawn.
				Bbh.CurrentHunt.bSpawningFinished = true;
			}
			
			// ----------------------------------------------
			private void HuntFinishedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				//because we have more messages now
				if(m.ScreenName == LgObject.GetDefaultName<BbhHuntHudFsm>())
				{
					Leave();
				}
			}
			
			// ---------------------------------------------------
			protected override void FrameUpdate()
			{
				// Checked on every frame, but it fires only once because bKilledFemaleMax latches.
				// When it fires it stops spawning and broadcasts HuntEnd.
				if (Bbh.CurrentHunt.bKilledFemaleMax == false)
				{
					if (Bbh.CurrentHunt.FemaleKillCount >= Bbh.CurrentHunt.FemaleKillLimit)
					{
						Bbh.CurrentHunt.bKilledFemaleMax = true;
						Bbh.CurrentHunt.HuntInstanceFsm.StopSpawning();
						BroadcastMessage(BbhFsmMessages.HuntHud.HuntEnd.Create());
					}
				}
							
				Blur();

				// The field of view grows as the aspect ratio falls below 1.7777. At 16:9 (ratio
				// 1.7777) it is 33 degrees. At 4:3 (ratio 1.3333) it is 33 + 25 * 0.4444, about
				// 44.1 degrees.
				float ratio = (float)Screen.width/(float)Screen.height;
				
				// Ipad ratio .75
				// Iphone ratio .5555
				// Monitor/Web ratio 1.77
				parentFsm._HuntCamera.fieldOfView = 33.0f + 25.0f * (1.7777f-ratio);
			}

			/// <summary>
			/// Moves the blur one step per frame. When blur is requested, the first frame enables
			/// it and the next ten frames raise iterations from 1 to 10. When blur is not
			/// requested, ten frames lower iterations back to 0 and the frame after that disables
			/// it.
			/// </summary>
			private void Blur()
			{
				if (parentFsm.bBlur)
				{
					if (_BlurEffect.enabled == false)
					{
						_BlurEffect.enabled = true;
					}
					else
					{
						if (_BlurDelta < 10.0f)
						{
							_BlurDelta += 1.0f;
							_BlurEffect.iterations = (int)_BlurDelta;
						}
					}
				}
				else
				{
					if (_BlurEffect.enabled)
					{
						if (_BlurDelta > 0.0f)
						{
							_BlurDelta -= 1.0f;
							_BlurEffect.iterations = (int)_BlurDelta;
						}
						else
						{
							_BlurEffect.enabled = false;
						}
					}
				}
			}
			
			// ---------------------------------------------------
			void Leave()
			{
				// Moves to the kill camera state after a 0.05 second delay.
				SwapState(new DelaySwapState(new KillCamState(), 0.05f));
			}
		}
		
		// ---------------------------------------------------------------------------------------------
		private class KillCamState : BaseState
		{
			/// <summary>
			/// Index of the next trophy report to show. WaitOnKill advances it past each report
			/// after the report is shown.
			/// </summary>
			private int						_CurrentIndex;
			/// <summary>
			/// Number passed to the announcer for each kill. It starts at 1 and grows by one for
			/// each announcement.
			/// </summary>
			private int						_SfxCount;

			private GameObject				_AnimalGo;
			private GameObject				_AnimalAnimGo;
			private AnimalType				_AnimalType;
			
			private LgAnimationBank.AnimationSettings		_Death;
			private LgAnimationBank.AnimationSettings		_Run;
			
			/// <summary>
			/// Time accumulated in WaitOnKill before the death animation and sound start.
			/// </summary>
			private float					_TillDeathCount;
			
			private bool					bShowingKillCam;

			/// <summary>
			/// Parent the animal had before the kill camera took it. CleanupAnimal restores it.
			/// </summary>
			private GameObject				_OriginalParent;
			private Camera					_KillCam;
			/// <summary>
			/// Latches once the kill camera's viewport has reached x = 0.
			/// </summary>
			private bool					bCamWipeFinished;

			/// <summary>
			/// Extra seconds, 2 for a record kill and 0 otherwise, added to the wait before the
			/// next kill is shown.
			/// </summary>
			private float 					recordKillDelay;
			
			// ---------------------------------------------------
			protected override void EnterState()
			{
				// The kill camera's viewport starts at x = 1, and CheckForWipeFinished waits for
				// it to reach exactly 0.
				_KillCam					= LgBaseClass.GameObjectFindChild(parentFsm.KillCam_CameraRoot, "KillCamera").GetComponent<Camera>();
				_KillCam.rect				= new Rect(1,0,1,1);
				
				_CurrentIndex				= 0;
				_SfxCount					= 1;
				
				// Determine if any animals were killed...
				int count					= 0;
				for (int i = 0; i < Bbh.CurrentHunt.TrophyKillReportList.Count; i ++)
				{
					if (Bbh.CurrentHunt.TrophyKillReportList[i].WasKilled)
					{
						count++;
						break;
					}
				}
				
				// Leave queues the swap to the report state through DelaySwapState, and record
				// trophies are then marked in this same call.
				Leave();
				CheckForRecordTrophies();
			}
			
			// ---------------------------------------------------
			private void CheckForRecordTrophies()
			{
				// Within each category (monster, big, male trophy) it keeps the index of the
				// heaviest killed report. A type is counted only in the first category it matches,
				// in that order. Each winner is then asked whether it sets an area record.
				int maleTrophyAnimalBestIndex 		= -1;
				int maleTrophyAnimalTopWeight		= -1;

				int bigAnimalBestIndex 				= -1;
				int bigAnimalTopWeight				= -1;
				
				int monsterAnimalBestIndex 			= -1;
				int monsterAnimalTopWeight			= -1;
				
				for(int i = 0; i < Bbh.CurrentHunt.TrophyKillReportList.Count; ++i)
				{
					AnimalKillReport report = Bbh.CurrentHunt.TrophyKillReportList[i];
					
					if(report.WasKilled == false)
					{
						continue;
					}
					
					if(AnimalData.IsMonsterTrophy(report.AnimalInfo.Type))
					{
						if(monsterAnimalBestIndex == -1)
						{
							monsterAnimalBestIndex = i;
						}
						else
						{
							// Only a strictly heavier weight replaces the current best, so on a
							// tie the earlier report is kept. For example, monster weights 200 at
							// index 1, 250 at index 4 and 250 at index 6 select index 4.
							if(Bbh.CurrentHunt.TrophyKillReportList[monsterAnimalBestIndex].Weight < report.Weight)
							{
								monsterAnimalBestIndex = i;
							}
						}
					}
					else if(AnimalData.IsBigTrophy(report.AnimalInfo.Type))
					{
						if(bigAnimalBestIndex == -1)
						{
							bigAnimalBestIndex = i;
						}
						else
						{
							if(Bbh.CurrentHunt.TrophyKillReportList[bigAnimalBestIndex].Weight < report.Weight)
							{
								bigAnimalBestIndex = i;
							}
						}
					}
					else if(AnimalData.IsMaleTrophyAnimal(report.AnimalInfo.Type))
					{
						if(maleTrophyAnimalBestIndex == -1)
						{
							maleTrophyAnimalBestIndex = i;
						}
						else
						{
							if(Bbh.CurrentHunt.TrophyKillReportList[maleTrophyAnimalBestIndex].Weight < report.Weight)
							{
								maleTrophyAnimalBestIndex = i;
							}
						}
					}	
				}
				
				// Only the best report of each category can be marked bIsRecord, so one hunt marks
				// at most three records.
				if(maleTrophyAnimalBestIndex != -1)
				{
					AnimalKillReport killReport = Bbh.CurrentHunt.TrophyKillReportList[maleTrophyAnimalBestIndex];
					if(Bbh.AreaFsm.IsRecordTrophyKill(Bbh.CurrentPlayer.GetCurrentMapAreaId(), killReport.AnimalInfo.Type, killReport.Weight))
					{
						killReport.bIsRecord = true;
					}
				}
				
				if(bigAnimalBestIndex != -1)
				{
					AnimalKillReport killReport = Bbh.CurrentHunt.TrophyKillReportList[bigAnimalBestIndex];
					if(Bbh.AreaFsm.IsRecordTrophyKill(Bbh.CurrentPlayer.GetCurrentMapAreaId(), killReport.AnimalInfo.Type, killReport.Weight))
					{
						killReport.bIsRecord = true;
					}
				}
				
				if(monsterAnimalBestIndex != -1)
				{
					AnimalKillReport killReport = Bbh.CurrentHunt.TrophyKillReportList[monsterAnimalBestIndex];
					if(Bbh.AreaFsm.IsRecordTrophyKill(Bbh.CurrentPlayer.GetCurrentMapAreaId(), killReport.AnimalInfo.Type, killReport.Weight))
					{
						killReport.bIsRecord = true;
					}
				}
				
				// Player metrics are refreshed after the record flags are set.
				Bbh.CurrentPlayer.Metrics.UpdateRecordKills();
			}
			
			// ----------------------------------------------
			private void CheckForWipeFinished()
			{
				// Runs once the viewport reaches x = 0. It hides the player container and the
				// object with this UID, which is the same UID CombineEnvironment uses.
				if(bCamWipeFinished == false)
				{
					if(_KillCam.rect.x == 0)
					{
						bCamWipeFinished = true;
						
						parentFsm._PlayerContainer.SetActive(false);
						AssetManager.FindGameObjectByUID(1429826619).SetActive(false);
					}
				}
			}
			
			// ----------------------------------------------
			private void ShowKill()
			{
				// One step of the kill replay chain: ShowKill shows a kill, WaitOnKill waits 0.45
				// seconds, AnnouncerSfx plays the call, and ShowKill runs again. When no killed
				// report remains after _CurrentIndex, it calls Leave after a one second delay.
				CheckForWipeFinished();
				
				// The delay and the handler are cleared first, so each branch below sets its own
				// next step.
				DelayFrameUpdate(0);
				SetFrameUpdateHandler(null);
				
				// Determine if any further past animals were killed
				bool found = false;
				// Searches from _CurrentIndex for the next report whose animal was killed.
				for (int i = _CurrentIndex; i < Bbh.CurrentHunt.TrophyKillReportList.Count; i ++)
				{
					if (Bbh.CurrentHunt.TrophyKillReportList[i].WasKilled)
					{
						found = true;
						_CurrentIndex = i;
						break;
					}
				}
				
				// There exists an animal to kill
				if (found)
				{
					// Cleanup the animal we were showing/killing
					if (_AnimalGo != null)
					{
						// Before the next animal is taken, the previous one is returned to its
						// original parent.
						CleanupAnimal();
					}
					
					// Values below 5 choose the left camera move with an animal yaw of 90 to 130
					// degrees. Other values choose the right move with a yaw of -90 to -130
					// degrees.
					int dir						= LgRandom.RandomInt(0, 10);
					
					// Move the camera
					recordKillDelay = 0;
					// A record kill broadcasts NewRecordKill with the type and weight, and adds 2
					// seconds before the next kill is shown.
					if(Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].bIsRecord == true)
					{
						BroadcastMessage(BbhFsmMessages.Area.NewRecordKill.Create(Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].AnimalInfo.Type, Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].Weight));
						recordKillDelay = 2.0f;
					}
					
					Vector3 animalPositionRotation									= Vector3.zero;
						
					// -- animal coming toward us to left or right
					if (dir < 5) {
						AnimationManager.PlayAnimation(parentFsm.KillCam_CameraRoot, BbhAnimalAnimBank.Animations.KillCam_Camera_Left, false, false);
						animalPositionRotation = new Vector3(0, LgRandom.RandomFloat(90f, 130f), 0);
					}
					else {
						AnimationManager.PlayAnimation(parentFsm.KillCam_CameraRoot, BbhAnimalAnimBank.Animations.KillCam_Camera_Right, false, false);
						animalPositionRotation = new Vector3(0,LgRandom.RandomFloat(-90f, -130f), 0);
					}
						
					parentFsm.KillCam_AnimalRotationObj.transform.localEulerAngles  = animalPositionRotation;
						
					// Grab the animal representation
					_AnimalType													= Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].AnimalInfo.Type;
					// bFacingLeft is read from the report here.
					bool bFacingLeft											= Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].bFacingLeft;

					// Steal the animal actually out of the environment
					_AnimalGo													= Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].AnimalFsm.GetAnimalGo();
					// The live animal is moved out of the environment and into the kill stage at
					// the identity transform. Its original parent is saved first, so CleanupAnimal
					// can put it back.
					_OriginalParent												= _AnimalGo.transform.parent.gameObject;
					_AnimalGo.transform.parent									= parentFsm.KillCam_AnimalRoot.transform;
					_AnimalGo.transform.localPosition							= Vector3.zero;
					_AnimalGo.transform.localRotation							= Quaternion.identity;
					_AnimalGo.transform.localScale								= Vector3.one;
					
					// The pose is reset on the "FbxObject" model too, because the model may carry
					// its own offset from the hunt.
					_AnimalAnimGo												= LgBaseClass.GameObjectFindChild(_AnimalGo, "FbxObject");
					_AnimalAnimGo.transform.localPosition						= Vector3.zero;
					_AnimalAnimGo.transform.localRotation						= Quaternion.identity;
					_AnimalAnimGo.transform.localScale							= Vector3.one;
					
					_Death														= Bbh.CurrentHunt.TrophyKillReportList[_CurrentIndex].DeathAnim;
					
					// Only the deer, elk and bighorn types have a run animation here. Any other
					// type triggers the assert.
					switch (_AnimalType)
					{
						case AnimalType.WhiteTail_Female	: _Run = BbhAnimalAnimBank.Animations.WhiteTail_Run; break;
						case AnimalType.WhiteTail_BigBuck	: _Run = BbhAnimalAnimBank.Animations.WhiteTail_Run; break;
						case AnimalType.WhiteTail_MonsterBuck: _Run = BbhAnimalAnimBank.Animations.WhiteTail_Run; break;
						case AnimalType.WhiteTail_Buck		: _Run = BbhAnimalAnimBank.Animations.WhiteTail_Run; break;
						case AnimalType.Elk_Female			: _Run = BbhAnimalAnimBank.Animations.Elk_Run; break;
						case AnimalType.Elk_BigBuck			: _Run = BbhAnimalAnimBank.Animations.Elk_Run; break;
						case AnimalType.Elk_MonsterBuck		: _Run = BbhAnimalAnimBank.Animations.Elk_Run; break;
						case AnimalType.Elk_Buck			: _Run = BbhAnimalAnimBank.Animations.Elk_Run; break;
						case AnimalType.BigHorn_Female		: _Run = BbhAnimalAnimBank.Animations.BigHorn_Run; break;
						case AnimalType.BigHorn_BigBuck		: _Run = BbhAnimalAnimBank.Animations.BigHorn_Run; break;
						case AnimalType.BigHorn_MonsterBuck	: _Run = BbhAnimalAnimBank.Animations.BigHorn_Run; break;
						case AnimalType.BigHorn_Buck		: _Run = BbhAnimalAnimBank.Animations.BigHorn_Run; break;

						default : LgBaseClass.DebugAssert(false, "Add support for this animal type: " + _AnimalType.ToString()); break;
					}
					
					{
						// Both clips are started in this order, so the run plays last. The model's
						// Animation component is switched on, and the stage root plays the
						// kill-cam animal move.
						AnimationManager.PlayAnimation(_AnimalAnimGo, _Death, false, false);
						AnimationManager.PlayAnimation(_AnimalAnimGo, _Run, false, false);
						
						_AnimalAnimGo.GetComponent<Animation>().enabled = true;
						AnimationManager.PlayAnimation(parentFsm.KillCam_AnimalRoot, BbhAnimalAnimBank.Animations.KillCam_Animal, false, false);
					}
					
					// Not the cleanest, but lets wait till the animal is dying to show our delayed kill sfx...
					SetFrameUpdateHandler(WaitOnKill);
				}
				else
				{
					DelayFrameUpdate(1);
					SetFrameUpdateHandler(Leave);
				}
			}
			
			// ---------------------------------------------------
			void CleanupAnimal()
			{
				// Puts the animal back under its saved parent at the identity transform, replays
				// the run clip and forgets the animal. It does nothing if no animal is currently
				// held.
				if (_AnimalGo != null)
				{
					// Cleanup the animal
					_AnimalGo.transform.parent									= _OriginalParent.transform;
					_AnimalGo.transform.localPosition							= Vector3.zero;
					_AnimalGo.transform.localRotation							= Quaternion.identity;
					_AnimalGo.transform.localScale								= Vector3.one;

					// -- placing animals back to run animation..then could reset telemetry..or add a new animation for a more dramatic frame
					AnimationManager.PlayAnimation(_AnimalAnimGo, _Run, false, false);

					_AnimalGo													= null;
				}
			}
			
			// ---------------------------------------------------
			private void WaitOnKill()
			{
				// Accumulates frame time. Once 0.45 seconds have passed, it resets the timer,
				// plays the death sound, crossfades to the death clip over 0.2 seconds and hands
				// off to AnnouncerSfx after 0.25 seconds.
				CheckForWipeFinished();
				
				_TillDeathCount += Time.deltaTime;
				if (_TillDeathCount >= 0.45f)
				{
					_TillDeathCount = 0;
					
					Bbh.SoundPlayer.KillCam_AnimalDeath();
					AnimationManager.PlayCrossfadeAnimation(_AnimalAnimGo, _Death, 0.2f);
					DelayFrameUpdate(.25f);
					SetFrameUpdateHandler(AnnouncerSfx);
					
					// The index moves past this report so the next ShowKill search does not find
					// it again.
					_CurrentIndex++;
				}
			}
			
			// ---------------------------------------------------
			private void AnnouncerSfx()
			{
				CheckForWipeFinished();
				// The next ShowKill comes 1.25 seconds later, or 3.25 seconds after a record kill.
				DelayFrameUpdate(1.25f + recordKillDelay);
				SetFrameUpdateHandler(ShowKill);
				
				// Finally actually play the SFX
				Bbh.SoundPlayer.Announcer_KillCam(_SfxCount);
				
				_SfxCount++;
			}
			
			// ---------------------------------------------------
			void Leave()
			{
				// Counts the killed trophy reports. bKilledEverything is true when every report
				// was killed, which includes the case of an empty list (0 >= 0).
				int animalsKilled = 0;
				for(int i = 0; i < Bbh.CurrentHunt.TrophyKillReportList.Count; ++i)
				{
					if(Bbh.CurrentHunt.TrophyKillReportList[i].WasKilled)
					{
						++animalsKilled;
					}
				}
				
				bool bKilledEverything = false;
				if(animalsKilled >= Bbh.CurrentHunt.TrophyKillReportList.Count)
				{
					bKilledEverything = true;
				}
				
				// The closing announcement depends on whether every trophy was killed.
				Bbh.SoundPlayer.Announcer_KillCamFinished(bKilledEverything);
				
				if (bShowingKillCam)
				{
					Bbh.SoundPlayer.KillCamMusic(false);
				}
				
				// Any animal still on the kill stage is returned before the state changes.
				CleanupAnimal();
				
				// Moves to the hunt report state after a 0.01 second delay.
				SwapState(new DelaySwapState(new HuntReportState(), 0.01f));
			}
		}
		
		// ---------------------------------------------------------------------------------------------
		private class HuntReportState : BaseState
		{
			/// <summary>
			/// Length of the result audio, read from the sound player when this state starts.
			/// </summary>
			private float audioTimer = 0.0f;
			
			// ---------------------------------------------------
			protected override void EnterState()
			{
				// Counts the finished hunt, starts the result audio, shows the cursor and hands
				// the animals container to _DestroyList so that Destroy removes it.
				Bbh.HuntsCompletedThisSession++;
				
				Bbh.SoundPlayer.HuntResult(true, Bbh.CurrentHunt.bPlaySuccessMusic);
				audioTimer = Bbh.SoundPlayer.ReturnHuntResultAudioTimer(Bbh.CurrentHunt.bPlaySuccessMusic);				

				Cursor.visible = true;
				// The container is detached from its parent before it is queued for destruction.
				parentFsm._AnimalsContainer.transform.parent = null;
				parentFsm._DestroyList.Add(parentFsm._AnimalsContainer);
				
				BbhHuntReportFsm.Create();				
				// Powerups are removed as soon as the report opens, and gun stats are recalculated
				// afterwards.
				Bbh.CurrentPlayer.RemoveAllPowerups();
				for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
				{
					Bbh.CurrentPlayer.Guns[i].UpdateStats();
				}

				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
			}

			private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				// Reacts only when the hunt report screen closes. It stops the result audio,
				// starts the board transition and moves on after 0.5 seconds.
				if (m.ScreenName == LgObject.GetDefaultName<BbhHuntReportFsm>())
				{
					Bbh.SoundPlayer.HuntResult(false, Bbh.CurrentHunt.bPlaySuccessMusic);
					Leave();
				}
			}

			// ---------------------------------------------------
			void Leave ()
			{
				Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
				SwapState(new DelaySwapState(new LeaveModeState(), 0.5f));
			}
		}

		// ---------------------------------------------------------------------------------------------
		private class LeaveModeState : BaseState
		{
			/// <summary>
			/// Final state: it resets the popup-ad flag, strips powerups unless a replay is
			/// pending, turns off fog and hunt music, and destroys the parent FSM.
			/// </summary>
			protected override void EnterState()
			{
				Bbh.bHaveShownPopupAdAfterLastHunt = false;
				// When bGoingToReplay is set, powerups are kept and gun stats are not
				// recalculated.
				if(Bbh.CurrentHunt.bGoingToReplay == false)
				{
					Bbh.CurrentPlayer.RemoveAllPowerups();
					for(int i = 0; i < Bbh.CurrentPlayer.Guns.Count; ++i)
					{
						Bbh.CurrentPlayer.Guns[i].UpdateStats();
					}
				}
				
				RenderSettings.fog = false;
				Bbh.SoundPlayer.HuntMusic(false);
				// This is the last call. After it, Bbh.HuntModeFsm is null and every pool and
				// instantiated root is gone.
				parentFsm.Destroy();
			}
		}
	}
}
