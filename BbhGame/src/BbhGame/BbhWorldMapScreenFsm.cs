/*
 * Runs the world map screen as a state machine: the constructor enters InitState, which loads and
 * parents the WorldMap prefab, looks up its parts by numeric UID, fills a pool of nine scroll
 * items from the Maps list, then moves through AnimatingInState to IdleState. Create keeps a
 * single instance in Bbh.WorldMapScreen. Closing starts either from the close button or from
 * CloseThisScreen setting bDoDestroyMe, which IdleState checks every frame; both paths lead to
 * AnimatingOutState. That state waits for the main root's fade-out animation and then calls
 * Destroy, which frees the prefab and pool, clears the shared instance and broadcasts
 * ScreenClosed.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex.CoreClasses;
using BelviMex.AssetManager;
using static BelviMex.LgFsmMessages;
using BelviMex;
using static BelviMex.LgFsmHelperStates;

namespace BbhGame
{
  public class BbhWorldMapScreenFsm : LgFsm
  {
    #region Data
		/// <summary>
		/// The declaration order sets the order of the scroll items, and each value's ToString name
		/// is the key that CreateScrollItems compares against.
		/// </summary>
		private enum Maps
		{
			BritishColumbia,
			Idaho,
			Illinois,
			Minnesota,
			Montana,
			Nevada,
			Saskatchewan,
			WestVirginia,
			Wyoming
		}
		
		/// <summary>
		/// Set by CloseThisScreen and read by IdleState.FrameUpdate, which then starts the
		/// fade-out.
		/// </summary>
		private bool bDoDestroyMe = false;
		/// <summary>
		/// Passed as the cancel flag in the ScreenClosed message that Destroy broadcasts.
		/// </summary>
		private bool bCanceled = false;
    
    /// <summary>
    /// The instantiated screen root, found by UID; Destroy removes the whole screen by destroying
    /// this one object.
    /// </summary>
    private GameObject _MainPrefab;
    private GameObject _MainRoot;
    private GameObject _Fade;
    private GameObject _CloseButton;
    
		private GameObject _Scrollview;
		private GameObject _ScrollTemplate;
		/// <summary>
		/// Holds the nine scroll items; Destroy must destroy it separately because the pool is not
		/// removed with the prefab.
		/// </summary>
		private LgGameObjectPool _ScrollPool;
		
		/// <summary>
		/// Index-aligned with _MapName_List: item i shows the map name at index i.
		/// </summary>
		private List<GameObject> _MapGo_List = new List<GameObject>();
		private List<string> _MapName_List = new List<string>();
		#endregion Data
    
    #region Initialization
    /// <summary>
    /// Creating an instance immediately enters InitState, so constructing the object loads the
    /// screen and shows it.
    /// </summary>
    public BbhWorldMapScreenFsm()
    {
      SwapState(new InitState());
    }
    /// <summary>
    /// Returns the existing screen if there is one. Destroy sets Bbh.WorldMapScreen back to null,
    /// so the next call builds a new screen.
    /// </summary>
    public static BbhWorldMapScreenFsm Create()
    {
      if(Bbh.WorldMapScreen == null)
      {
        Bbh.WorldMapScreen = new BbhWorldMapScreenFsm();
      }
      return Bbh.WorldMapScreen;
    }    
    #endregion Initialization
    
    #region Use
    /// <summary>
    /// Only sets a flag; the screen closes when IdleState's FrameUpdate next sees it.
    /// </summary>
    public void CloseThisScreen()
    {
      bDoDestroyMe = true;
    }
    #endregion use

    #region Shutdown
    /// <summary>
    /// Steps run in this order: base teardown, then prefab destruction, the asset notice, clearing
    /// the shared instance, pool destruction, and last the close broadcast.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();
      
      UnityEngine.Object.Destroy(_MainPrefab);
      
      AssetManager.NotifyAssetsDeleted();
      Bbh.WorldMapScreen = null;

			if(_ScrollPool != null)
			{
				_ScrollPool.Destroy();
			}
			
      this.BroadcastMessage(
        BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhWorldMapScreenFsm>(), bCanceled)
      );
    }
    #endregion Shutdown

    #region States
    private class BaseState : LgNguiFsmState<BbhWorldMapScreenFsm>
    {}
    
    #region InitState
    private class InitState : BaseState
    {
      protected override void EnterState()
      {
        base.EnterState();
        
        // Loads the "WorldMap" prefab asset from the "GuiMainBundle" bundle.
        UnityEngine.Object BigContainer = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "WorldMap", typeof(GameObject));
				GameObject newPrefab = AssetManager.InstantiatePrefab(BigContainer);
        
				// Parents the prefab under the UI screen root and resets its local position,
				// rotation and scale, so it sits exactly at the root whatever transform the asset
				// was saved with.
				newPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				newPrefab.transform.localPosition = Vector3.zero;
				newPrefab.transform.localRotation = Quaternion.identity;
				newPrefab.transform.localScale = Vector3.one;
        
        // These UID lookups work only after InstantiatePrefab, because the objects exist only from
        // that point.
        parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1425669649);
        parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1425669650);
        // Main root and fade both start fully transparent, so nothing shows until AnimatingInState
        // fades them in.
        parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
        parentFsm._Fade = AssetManager.FindGameObjectByUID(1425669651);
        parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
        parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1425669652);
        
        parentFsm._Scrollview = AssetManager.FindGameObjectByUID(1425675802);
        parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1425675803);
        
				//Create a pool of scroll items
				int Count = 9;
				// Count is passed twice and equals the nine names added below, giving one pooled
				// item per map.
				parentFsm._ScrollPool = new LgGameObjectPool("_ScrollPool", parentFsm._ScrollTemplate, false, Count, Count);
				
				//Generate specific content
				parentFsm._MapName_List.Add(Maps.BritishColumbia.ToString());
				parentFsm._MapName_List.Add(Maps.Idaho.ToString());
				parentFsm._MapName_List.Add(Maps.Illinois.ToString());
				parentFsm._MapName_List.Add(Maps.Minnesota.ToString());
				parentFsm._MapName_List.Add(Maps.Montana.ToString());
				parentFsm._MapName_List.Add(Maps.Nevada.ToString());
				parentFsm._MapName_List.Add(Maps.Saskatchewan.ToString());
				parentFsm._MapName_List.Add(Maps.WestVirginia.ToString());
				parentFsm._MapName_List.Add(Maps.Wyoming.ToString());

				// Must run after the name list is filled, because it loops over that list.
				CreateScrollItems();
				
        SwapState(new AnimatingInState());
      }
			/// <summary>
			/// For each map name it takes a pool element, picks a display title, a lock text and a
			/// texture name from the if-chain, and fills the item. Only British Columbia is marked
			/// "Unlocked". A name that matches no branch leaves both labels empty and leaves the
			/// texture unchanged.
			/// </summary>
			private void CreateScrollItems()
			{
				for(int i = 0; i < parentFsm._MapName_List.Count; i ++)
				{
					GameObject newScrollItem = parentFsm._ScrollPool.UseElement();
					GameObject mapTextureObject = LgBaseClass.GameObjectFindChild(newScrollItem, "MapTexture");
					
					string titleLabel = string.Empty;
					string descriptionLabel = string.Empty;
					string textureName = string.Empty;
					
					if(parentFsm._MapName_List[i] == Maps.BritishColumbia.ToString())
					{
						titleLabel = "British Columbia";
						descriptionLabel = "Unlocked";
						textureName = "WorldMap_BritishColumbia";
					}
					else if(parentFsm._MapName_List[i] == Maps.Idaho.ToString())
					{
						titleLabel = "Idaho";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Idaho";
					}
					else if(parentFsm._MapName_List[i] == Maps.Illinois.ToString())
					{
						titleLabel = "Illinois";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Illinois";
					}
					else if(parentFsm._MapName_List[i] == Maps.Minnesota.ToString())
					{
						titleLabel = "Minnesota";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Minnesota";
					}
					else if(parentFsm._MapName_List[i] == Maps.Montana.ToString())
					{
						titleLabel = "Montana";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Montana";
					}
					else if(parentFsm._MapName_List[i] == Maps.Nevada.ToString())
					{
						titleLabel = "Nevada";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Nevada";
					}
					else if(parentFsm._MapName_List[i] == Maps.Saskatchewan.ToString())
					{
						titleLabel = "Saskatchewan";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Saskatchewan";
					}
					else if(parentFsm._MapName_List[i] == Maps.WestVirginia.ToString())
					{
						titleLabel = "West Virginia";
						descriptionLabel = "Locked";
						textureName = "WorldMap_WestVirginia";
					}
					else if(parentFsm._MapName_List[i] == Maps.Wyoming.ToString())
					{
						titleLabel = "Wyoming";
						descriptionLabel = "Locked";
						textureName = "WorldMap_Wyoming";
					}
					
					// The "00" format pads the index to two digits, for example index 3 gives
					// "Map_03".
					newScrollItem.name = "Map_" + i.ToString("00");
					LgBaseClass.GameObjectFindChild(newScrollItem, "TitleLabel").GetComponent<UILabel>().text = titleLabel;
					LgBaseClass.GameObjectFindChild(newScrollItem, "DescriptionLabel").GetComponent<UILabel>().text = descriptionLabel;
					
					// Searches the textures on the item's LgMaterialHolder for one whose name
					// equals textureName and uses the first match. If none matches, the UITexture
					// keeps its current texture.
					for(int index = 0; index < mapTextureObject.GetComponent<LgMaterialHolder>().textures.Length; index ++)
					{
						if(mapTextureObject.GetComponent<LgMaterialHolder>().textures[index].name == textureName)
						{
							mapTextureObject.GetComponent<UITexture>().mainTexture = mapTextureObject.GetComponent<LgMaterialHolder>().textures[index];
							break;
						}
					}
					
					parentFsm._MapGo_List.Add(newScrollItem);
				}
			}
        
    }
    #endregion
    
    #region AnimatingInState
    private class AnimatingInState : BaseState
    {
      protected override void EnterState()
      {
				// Starts the fade-in on both objects and does not wait for it; the swap to
				// IdleState happens in the same call.
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In, false, false);
        
        SwapState(new IdleState());
      }
    }
    #endregion

    #region IdleState
    private class IdleState : BaseState
    {
      /// <summary>
      /// Belongs to this IdleState instance; set once an external close is seen, so a button click
      /// can no longer start a second exit.
      /// </summary>
      private bool bBlockInteraction = false;
      
      protected override void EnterState()
      {
        // The close handler is registered on entry to the idle state.
        SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
      }
      #region UI_Events
      /// <summary>
      /// On a button close it plays the click sound, fades out the button's "Flash" child, and
      /// enters AnimatingOutState after a 0.01 delay.
      /// </summary>
      private void ClickedButton_Close(GameObject go)
      {
        if(!bBlockInteraction)
        {
          Bbh.SoundPlayer.ButtonClick();
          AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
          SwapState(new DelaySwapState(new AnimatingOutState(), 0.01f));
        }
      }
			#endregion UI_Events
	    protected override void FrameUpdate()
	    {
	      // The external close path skips the sound and the flash and swaps straight to
	      // AnimatingOutState.
	      if(parentFsm.bDoDestroyMe)
	      {
					bBlockInteraction = true;
	        SwapState(new AnimatingOutState());
	      }
	    }
      protected override void ExitState()
      {
      }
    }
    #endregion

    #region AnimatingOutState
    private class AnimatingOutState : BaseState
    {
      protected override void EnterState()
      {
        base.EnterState();
        
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				
				// WaitOnAnimation starts checking after a 0.01 delay, not on the same update that
				// started the fade-out.
				DelayFrameUpdate(0.01f);
			  SetFrameUpdateHandler(WaitOnAnimation);
      }

		  private void WaitOnAnimation()
		  {
				// Only _MainRoot's Animation is checked. The handler is cleared before Destroy so
				// the check does not run again after teardown.
				if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
				  SetFrameUpdateHandler(null);
				  parentFsm.Destroy();
				}
		  }
    }
    #endregion
    #endregion States
  }
}
