/*
 * Runs the hunt screen as a state machine registered in Bbh.HuntFsm through Create. InitState
 * checks the hunt location, loads the Quests prefab from the GuiMainBundle asset bundle under the
 * main UI root and records it for teardown, then passes through AnimatingInState to IdleState.
 * IdleState waits for the flag raised by CloseThisScreen, and AnimatingOutState then calls
 * Destroy, which removes the recorded objects, clears the registration and broadcasts
 * ScreenClosed.
 */
using System.Collections.Generic;
using System.IO;
using System;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
	public class BbhHuntFsm : LgFsm
	{

		//=======================================================================
		public BbhHuntFsm(HuntLocation huntMapType)
		{
			// Starts InitState unconditionally; only Create stores the machine in Bbh.HuntFsm, so
			// one built directly is never registered.
			_HuntMapType = huntMapType;
			SwapState(new InitState());
		}

		//=======================================================================
		public static BbhHuntFsm Create(HuntLocation huntMapType)
		{
			// With a machine already registered the location argument is ignored and the existing
			// one is returned, whatever location it was built for.
			if ( Bbh.HuntFsm == null)
			{
				Bbh.HuntFsm = new BbhHuntFsm(huntMapType);
			}
			return Bbh.HuntFsm;
		}

		//=======================================================================
		public void CloseThisScreen()
		{
			_bDoDestroyMe = true;
		}

		//=======================================================================
		public override void Destroy()
		{
			base.Destroy();
			// Entries already destroyed elsewhere compare equal to null in Unity and are skipped;
			// clearing the list keeps a second Destroy from visiting them again.
			foreach (GameObject go in _GoDestroy_List)
			{
				if (go != null)
				{
					UnityEngine.Object.Destroy(go);
				}
			}
			_GoDestroy_List.Clear();
			AssetManager.NotifyAssetsDeleted();
			// Clearing the registration lets Create build a fresh hunt machine afterwards.
			Bbh.HuntFsm = null;

			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhHuntFsm>(), false), false);
		}
		
		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class BaseState : LgFsmState<BbhHuntFsm>
		{
			public BaseState()
		    {
			}
		}

		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class InitState : BaseState
		{
			public InitState()
				:base()
			{	
			}
			
			protected override void EnterState()
			{
				base.EnterState();
				
				// WestVirginia needs no extra setup here; any other location only raises the
				// assert, and the quest menu is still loaded.
				switch ( parentFsm._HuntMapType )
				{
					case HuntLocation.WestVirginia:
						break;
						
					default:
						LgBaseClass.DebugAssert(false, "Add support for this hunt map type: " + parentFsm._HuntMapType);
						break;
				}

				UnityEngine.Object questMenuObj = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "Quests", typeof(GameObject));
				GameObject questMenuPrefab = AssetManager.InstantiatePrefab(questMenuObj);
				// Recorded right after creation so Destroy removes it together with the screen.
				parentFsm._GoDestroy_List.Add(questMenuPrefab);
				// The local transform is reset after parenting so the menu sits at the UI root's
				// origin with no rotation and unit scale.
				questMenuPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				questMenuPrefab.transform.localPosition = Vector3.zero;
				questMenuPrefab.transform.localRotation = Quaternion.identity;
				questMenuPrefab.transform.localScale = Vector3.one;

				// AnimatingInState swaps to IdleState straight from its EnterState.
				SwapState(new AnimatingInState());
			}
		}


		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class AnimatingInState : BaseState
		{
			public AnimatingInState()
				:base()
			{	
			}
			
			protected override void EnterState()
			{
				SwapState(new IdleState());
			}
		}
		
		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class IdleState : BaseState
		{
			bool bBlockInteraction = false;
			public IdleState()
				:base()
			{
			}
			
			protected override void EnterState()
			{
			}

			protected override void FrameUpdate()
			{
				// The flag is read each frame, so the close takes effect on the first update after
				// CloseThisScreen.
				if ( parentFsm._bDoDestroyMe == true)
				{
					bBlockInteraction = true;
					SwapState(new AnimatingOutState());
				}
			}
			
			protected override void ExitState()
			{
			}
		}
		
		//=======================================================================
		//===================== STATE ===========================================
		//=======================================================================
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState()
				:base()
			{	
			}
			
			protected override void EnterState()
			{
				// Destroy runs from a later update via DelayFrameUpdate and WaitOnAnimation, not
				// from the frame that requested the close.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation()
			{
				// We get here on a delay because the frameupdate might get called 1 last time
				SetFrameUpdateHandler(null);
				parentFsm.Destroy();
			}

		}
		
		//=======================================================================
		//===================== MEMBER VARS =====================================
		//=======================================================================
		

		HuntLocation _HuntMapType;
		bool _bDoDestroyMe = false;
		bool _bStartHunt = false;

		/// <summary>
		/// Objects created by this screen that Destroy removes.
		/// </summary>
		List<GameObject> _GoDestroy_List = new List<GameObject>();

		LgGameObjectPool _Type1_TargetAnimal_Pool = null;
		GameObject _AnimalPoolTemplate_Type1 = null;
		int _AnimalPoolSize_Type1Target = 10;

		LgGameObjectPool _Type2_TargetAnimal_Pool = null;
		GameObject _AnimalPoolTemplate_Type2 = null;
		int _AnimalPoolSize_Type2Target = 10;

		LgGameObjectPool _Type3_TargetAnimal_Pool = null;
		GameObject _AnimalPoolTemplate_Type3 = null;
		int _AnimalPoolSize_Type3Target = 10;

		LgGameObjectPool _FemaleAnimal_Pool = null;
		GameObject _AnimalPoolTemplate_Female = null;
		int _AnimalPoolSize_Female = 10;

		LgGameObjectPool _BlueBird_Critter_Pool = null;
		LgGameObjectPool _Cougar_Critter_Pool = null;
		LgGameObjectPool _Fox_Critter_Pool = null;
		LgGameObjectPool _Pigeon_Critter_Pool = null;
		LgGameObjectPool _Possum_Critter_Pool = null;
		LgGameObjectPool _Rabbit_Critter_Pool = null;
		LgGameObjectPool _Raccoon_Critter_Pool = null;
		LgGameObjectPool _Skunk_Critter_Pool = null;
		LgGameObjectPool _Squirrel_Critter_Pool = null;
		LgGameObjectPool _Wolf_Critter_Pool = null;

		List<GameObject> _SpawnStartPoints_List = new List<GameObject>();
		List<GameObject> _SpawnEndPoints_List = new List<GameObject>();
		int _CritterPoolSize_BlueBird = 10;
		int _CritterPoolSize_Cougar = 10;
		int _CritterPoolSize_Fox = 10;
		int _CritterPoolSize_Pigeon = 10;
		int _CritterPoolSize_Possum = 10;
		int _CritterPoolSize_Rabbit = 10;
		int _CritterPoolSize_Raccoon = 10;
		int _CritterPoolSize_Skunk = 10;
		int _CritterPoolSize_Squirrel = 10;
		int _CritterPoolSize_Wolf = 10;
	}
}
