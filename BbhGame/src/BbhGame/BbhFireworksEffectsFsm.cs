/*
 * Spawns random firework particle bursts over the UI. InitState loads the "FireWorks" prefab on
 * the GUI_Engine layer and builds a GameObject pool from a template found by UID. While
 * ShowEffects has turned bDoShowEffects on, IdleState accumulates frame time. Each time a randomly
 * drawn delay is reached, it takes one firework from the pool, places it alternately left and
 * right, plays it, tracks it and plays a sound. Before each spawn, stopped particle systems go
 * back to the pool. Destroy frees the UI and the pool, empties Bbh.FireworksEffectsFsm and
 * broadcasts ScreenClosed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
	public class BbhFireworksEffectsFsm : LgFsm
	{
		//UI Stuf
		private GameObject _MainPrefab = null;

		//Effects
		private GameObject					_FireworkTemplate;
		private LgGameObjectPool 			_FireworkPool = null;
		
		//triggers
		private bool bDoShowEffects = false;

		private BbhFireworksEffectsFsm() 
		{
			SwapState(new InitState());
		}
		
		public static BbhFireworksEffectsFsm Create()
		{
			if(Bbh.FireworksEffectsFsm == null)
			{
				Bbh.FireworksEffectsFsm = new BbhFireworksEffectsFsm();
			}
			return Bbh.FireworksEffectsFsm;
		}

		/// <summary>
		/// Only pauses or resumes spawning. Fireworks already playing keep going, and the
		/// accumulated delay is kept while effects are off.
		/// </summary>
		public void ShowEffects(bool bShow)
		{
			bDoShowEffects = bShow;
		}

		override public void Destroy()
		{
			base.Destroy();
			
			//free our UI
			GameObject.Destroy(_MainPrefab);
			
			//delete our promise
			AssetManager.NotifyAssetsDeleted();
			
			//allow another creation
			Bbh.FireworksEffectsFsm = null;

			// The pool exists only once InitState has run; this check lets Destroy work either
			// way.
			if(null != _FireworkPool)
			{
				_FireworkPool.Destroy();
			}

			//let any parent know we are gone
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhFireworksEffectsFsm>(), false), false);
		}

		private class BaseState:LgNguiFsmState<BbhFireworksEffectsFsm>
		{
		}
		
		private class InitState:BaseState
		{
			protected override void EnterState()
			{	
				//////////////////////////setup our UI//////////////////////////////
				UnityEngine.Object uiPrefabAsset = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "FireWorks", typeof(GameObject));
				GameObject instance = AssetManager.InstantiatePrefab(uiPrefabAsset);

				// Move our UI into the right place
				instance.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.identity;
				instance.transform.localScale = Vector3.one;

				// set the layer on the UI so NGUI events fire
				int guiLayerIndex = LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer(instance, guiLayerIndex);

				// get references for it's various pieces
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1435772576);

				//create fireworks pool
				parentFsm._FireworkTemplate = AssetManager.FindGameObjectByUID(1435777339);
				parentFsm._FireworkPool = new LgGameObjectPool("FireworkPool", parentFsm._FireworkTemplate, false, 10, 100);
		
				//forward to idle
				SwapState(new IdleState());
			}
		}


		
		private class IdleState:BaseState
		{
			/// <summary>
			/// Seconds counted since the last spawn; it only grows while effects are on.
			/// </summary>
			private float effectDelay = 0;

			private bool bLastSpawnedLeftSide = false;

			//Variables
			private float nextEffectDelay = 1f;
			private float nextEffect_Min = 0.3f;
			private float nextEffect_Max = 5f;
			/// <summary>
			/// X is drawn between 300 and 700 and negated on alternate spawns, giving two bands on
			/// either side of centre; Y is drawn between -300 and 500.
			/// </summary>
			private int   spawnPos_MinWidth = 300;
			private int   spawnPos_MaxWidth = 700;
			private int   spawnPos_MinHeight = -300;
			private int   spawnPos_MaxHeight = 500;

			private List<ParticleSystem> ActiveParticleList = new List<ParticleSystem>();

			/// <summary>
			/// Scratch list of ActiveParticleList indices, filled and cleared within each
			/// ParticleCheck.
			/// </summary>
			private List<int> ParticlesToRemoveList = new List<int>();

			protected override void EnterState()
			{
			}
			
			protected override void FrameUpdate()
			{
				SpawnEffect();
			}

			private void SpawnEffect()
			{
				if(parentFsm.bDoShowEffects)
				{
					// Example: with nextEffectDelay 1 and a deltaTime of about 0.0167, roughly 60
					// frames pass before the next spawn.
					effectDelay += Time.deltaTime;
					if(effectDelay >= nextEffectDelay)
					{
						// Finished fireworks are returned to the pool before a new one is taken,
						// so pool elements get reused.
						ParticleCheck();

						effectDelay = 0;
						
						nextEffectDelay = LgRandom.RandomFloat(nextEffect_Min, nextEffect_Max);
						// The flag starts false, so the first spawn flips it to true and lands on
						// the left. For example, a drawn X of 450 becomes -450 there and stays 450
						// on the next spawn.
						bLastSpawnedLeftSide = !bLastSpawnedLeftSide;

						int spawnPosX = LgRandom.RandomInt(spawnPos_MinWidth, spawnPos_MaxWidth);
						int spawnPosY = LgRandom.RandomInt(spawnPos_MinHeight, spawnPos_MaxHeight);

						if(bLastSpawnedLeftSide)
						{
							spawnPosX *= -1;
						}

						GameObject cloneFW = parentFsm._FireworkPool.UseElement();
						cloneFW.transform.localPosition = new Vector3(spawnPosX,spawnPosY,-480f);
						
						ParticleSystem particleCloneFW = cloneFW.GetComponent<ParticleSystem>();
						particleCloneFW.Play();
						
						// Tracked so that ParticleCheck can later hand the object back to the pool
						// once its particles stop.
						ActiveParticleList.Add(particleCloneFW);
						
						Bbh.SoundPlayer.Fireworks();
					}
				}
			}

			private void ParticleCheck()
			{
				ParticleSystem particleFW = null;
				for(int m = 0; m < ActiveParticleList.Count; ++m)
				{
					particleFW = ActiveParticleList[m];
					if(particleFW.isStopped)
					{
						if(!ParticlesToRemoveList.Contains(m))
						{
							ParticlesToRemoveList.Add(m);
						}
					}
				}
				
				if(ParticlesToRemoveList.Count > 0)
				{
					// Indices are removed from highest to lowest so each RemoveAt leaves the lower
					// indices valid. For stopped indices [1, 3], removing 1 first would shift the
					// element at 3 down to 2.
					ParticlesToRemoveList.Sort();
					
					for(int s = (ParticlesToRemoveList.Count-1); s >= 0; --s)
					{
						int id = ParticlesToRemoveList[s];
						parentFsm._FireworkPool.ReturnElement(ActiveParticleList[id].gameObject);
						ActiveParticleList.RemoveAt(id);
					}
					
					ParticlesToRemoveList.Clear();
				}
			}
		}
		
		
		private class AnimatingOutState:BaseState
		{
			protected override void EnterState()
			{
				parentFsm.Destroy();
			}
		}		
	}
}
