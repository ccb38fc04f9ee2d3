/*
 * Runs the end-of-hunt results screen as one state machine whose nested states all read and write
 * the outer class's private fields through parentFsm. InitState loads the report prefab, caches
 * its widgets by UID and builds one scroll row per trophy kill report and one per critter animal
 * type. The trophy and critter states then reveal the rows one at a time while feeding points into
 * the score helper. ShowObjectivesState adds objective points, after which non-safari hunts pass
 * through the bullet and reward states and safari hunts save their score directly. IdleState
 * offers follow-up popups in a fixed priority order, mostly gated by bCanShowPostResultPopup, and
 * otherwise lets the player hover rows, replay or press Done. AnimatingOutState ends by calling
 * Destroy, which frees the animals, pools and prefab and clears the Bbh.huntReportFsm singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using MW = LgFyber.LgFyberManagerMessages;

using LgPrime31Manager;

using LgFacebookManager;

using LgFyber;

namespace BbhGame
{
/// <summary>
/// Every nested state assumes the widget fields below were filled by InitState, so later states
/// dereference them without null checks.
/// </summary>
[CLSCompliant(false)]
public class BbhHuntReportFsm : LgFsm
{
	/// <summary>
	/// Copied from the hunt in ShowBulletsEarnedState and read by IdleState to decide on the
	/// monster buck share prompt. Safari runs jump from ShowObjectivesState to IdleState and skip
	/// that state, so it stays false there.
	/// </summary>
	private bool killedMonsterBuck;

	/// <summary>
	/// Private so instances come only from Create. The machine starts in InitState, whose
	/// EnterState does all the loading and UI setup.
	/// </summary>
	private BbhHuntReportFsm()
		: base()
	{
		killedMonsterBuck = false;
		SwapState( new InitState() ) ;
	}
	
	/// <summary>
	/// Returns the instance already stored in Bbh.huntReportFsm when there is one, so calling this
	/// again while a report is open reuses it instead of building a second screen. Destroy nulls
	/// that field, so the next hunt gets a fresh instance.
	/// </summary>
	public static BbhHuntReportFsm Create()
	{
		if ( Bbh.huntReportFsm == null )
		{
			Bbh.huntReportFsm = new BbhHuntReportFsm();
		}
		return Bbh.huntReportFsm;
	}
	

	/// <summary>
	/// Read every frame by ShowRewardState.FrameUpdate to show or hide the bullets panel, so
	/// HideBulletsEarned can be called at any time while the reward popup is open.
	/// </summary>
	private bool bHideBulletsEarned;
	public void HideBulletsEarned( bool bHide ) { bHideBulletsEarned = bHide; }
	
	/// <summary>
	/// Created in InitState.Leave. Its _TargetTotalScore is the running total that AddToScore
	/// raises and that ShowObjectivesState and ShowBulletsEarnedState read as the final hunt score.
	/// </summary>
	private HuntReportScoreHelperFsm _ScoreHelperFsm;
	private GameObject _MainPrefab;
	private GameObject _MainRoot;
	private GameObject _Fade;
	private UISprite _FadeSprite;
	private GameObject _DoneButton;
	private GameObject _ReplayButton;
	/// <summary>
	/// Set once by either skip handler. ShowObjectivesState checks it to replace the partly added
	/// total with a full recount of the kill reports.
	/// </summary>
	private bool _bDoSkip;
	/// <summary>
	/// The Done button's own colors are captured here before InitState repaints it grey as SKIP,
	/// and IdleState restores them when the button turns back into Done.
	/// </summary>
	private Color _DoneButtonColor_Bg;
	private Color _DoneButtonColor_Glow;
	/// <summary>
	/// Filled by InitState from the hunt's secondary objective. The type starts as None and only
	/// the fields that match the concept are set, for example HitColliderType only for HitThings.
	/// </summary>
	private HuntObjectiveInstance.ObjectiveConcept _BonusObjective_Type;
	private HitColliderType _BonusObjective_HitColliderType;
	private AnimalType _BonusObjective_KillAnimalType;
	private int _BonusObjective_CompletedCount;
	private int _BonusObjective_RequiredCount;
	private GameObject _Scrollview;
	/// <summary>
	/// A single pool serves both trophy rows and critter rows, so every row has the same prefab
	/// layout with a "ScoreLabel" and a "Highlight" child.
	/// </summary>
	private LgGameObjectPool _ScrollPool;
	private GameObject _ScrollAnimalsContainer;
	private GameObject _ScrollAnimalsRoot;
	private GameObject _FireEffectTemplate;
	private LgGameObjectPool _FireEffectPool;
	private GameObject _AnimalSpot;
	/// <summary>
	/// Reused for per-animal score pop-ups and then for each objective's result, moved to the
	/// matching row's height each time.
	/// </summary>
	private UILabel _FloatingScoreLabel;
	private GameObject _TrophyStatWindow_Root;
	private UILabel _TrophyStatWindow_RackSizeLabel;
	private UILabel _TrophyStatWindow_RackSizeScoreLabel;
	private UILabel _TrophyStatWindow_WeightLabel;
	private UILabel _TrophyStatWindow_WeightScoreLabel;
	private UILabel _TrophyStatWindow_DistanceLabel;
	private UILabel _TrophyStatWindow_DistanceScoreLabel;
	private UILabel _TrophyStatWindow_FinalScoreLabel;
	private UILabel _TrophyStatWindow_KillStreakLabel;
	private UILabel _TrophyStatWindow_TitleLabel;
	private GameObject _CritterStatWindow_Root;
	private UILabel _CritterStatWindow_KillRatioLabel;
	private UILabel _CritterStatWindow_ScoreLabel;
	private UILabel _CritterStatWindow_TitleLabel;
	private UILabel _AnimalTitleLabel;
	private UILabel _MissedLabel;
	private GameObject _ObjectiveTargetRoot;
	private GameObject _ObjectiveWindowRoot;
	private GameObject _PrimaryObjectiveRoot;
	private GameObject _SecondObjectiveRoot;
	private GameObject _SpecialObjectiveRoot;
	private Camera _CenterAnimalCam;
	private bool bDidCompleteObjective_Primary;
	private bool bDidCompleteObjective_Secondary;
	private bool bDidCompleteObjective_Bonus;
	private UILabel _NewBestLabel;
	private UILabel _BestScoreLabel;
	private GameObject _Bullets_Panel;
	private GameObject _BulletTemplate;
	private LgGameObjectPool _BulletPool;
	private GameObject _Star_Root;
	private GameObject _Star1Go;
	private GameObject _Star2Go;
	private GameObject _Star3Go;
	private UILabel _StarReqLabel;
	private GameObject _RenderTexture;
	/// <summary>
	/// Starts true. It is cleared when a gated popup is chosen, when an ad was already watched, or
	/// in safari mode, which stops IdleState from chaining a second gated popup when a popup state
	/// swaps back to IdleState.
	/// </summary>
	private bool bCanShowPostResultPopup = true;
	/// <summary>
	/// Grey colors shown while the Done button acts as SKIP during the reveal.
	/// </summary>
	private Color _SkipButtonColor_Bg = new Color( 0.5f, 0.5f, 0.5f );
	private Color _SkipButtonColor_Glow = new Color( 0.1f, 0.1f, 0.1f, 0.1f );
	/// <summary>
	/// One entry per critter type: x holds how many were killed and y how many reports of that type
	/// exist. For example, two rabbit reports with one kill give (1, 2).
	/// </summary>
	private Dictionary<AnimalType, Vector2> _CritterKillMissDict = new Dictionary<AnimalType, Vector2>();
	private List<ReportScrollItem> _TrophyScrollItemsList = new List<ReportScrollItem>();
	private List<ReportScrollItem> _CritterScrollItemsList = new List<ReportScrollItem>();
	/// <summary>
	/// Both anchors are re-enabled by RefreshAnchors when the reward popup closes and again when
	/// IdleState shows its final layout.
	/// </summary>
	private List<GameObject> _AnchorList = new List<GameObject>();
	/// <summary>
	/// Local position under _ObjectiveTargetRoot that MoveToSide eases toward and
	/// SetFinal_ObjectiveWindowLoc snaps to.
	/// </summary>
	private Vector3 _ObjectiveWindowTargetPos = new Vector3( -35.0f, 40.0f, 0.0f );
	/// <summary>
	/// Bullets in the order ShowBullets spawned them; the list index picks each bullet's horizontal
	/// slot in MoveBulletsDown.
	/// </summary>
	private List<GameObject> _BulletGoList = new List<GameObject>();
	
	/// <summary>
	/// One row of the report's scroll list. A trophy row maps to a single kill report. A critter
	/// row aggregates every report of one animal type, with TotalScore summing the killed ones and
	/// the two counts filled for the kill ratio.
	/// </summary>
	private class ReportScrollItem
	{
		public GameObject ScrollGo;
		/// <summary>
		/// For a critter row this is the last killed report of its type, or the last report of the
		/// type when none were killed.
		/// </summary>
		public AnimalKillReport KillReport;
		/// <summary>
		/// A separate instance spawned for the scroll row; the large animal shown at the center
		/// comes from KillReport.AnimalFsm instead.
		/// </summary>
		public GameObject AnimalGo;
		public int TotalScore;

		public int CritterKillCount;
		public int CritterSpawnCount;
	}
	
	/// <summary>
	/// Tears down everything the report created: the animal FSMs of all four kill report lists, the
	/// singleton reference, the score helper, the instantiated prefab and the three pools. It then
	/// broadcasts ScreenClosed under this type's default name, the same kind of name the popup
	/// states here compare against.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();

		for( int i=0; i<Bbh.CurrentHunt.TrophyKillReportList.Count; i++ )
		{
			Bbh.CurrentHunt.TrophyKillReportList[i].AnimalFsm.DestroySafe();
		}
		
		for( int i=0; i<Bbh.CurrentHunt.BonusKillReportList.Count; i++ )
		{
			Bbh.CurrentHunt.BonusKillReportList[i].AnimalFsm.DestroySafe();
		}
		
		for( int i=0; i<Bbh.CurrentHunt.SpecialKillReportList.Count; i++ )
		{
			Bbh.CurrentHunt.SpecialKillReportList[i].AnimalFsm.DestroySafe();
		}
		
		for( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
		{
			Bbh.CurrentHunt.CritterKillReportList[i].AnimalFsm.DestroySafe();
		}
		
		// Cleared so the next Create call builds a new instance instead of returning this
		// destroyed one.
		Bbh.huntReportFsm = null;

		_ScoreHelperFsm.DestroySafe();
		
		GameObject.Destroy( _MainPrefab );
		AssetManager.NotifyAssetsDeleted();

		if ( _ScrollPool != null ) 	{		_ScrollPool.Destroy();		}
		if ( _FireEffectPool != null )	{		_FireEffectPool.Destroy();	}
		if ( _BulletPool != null )		{		_BulletPool.Destroy();		}
		
		BroadcastMessage( BbhFsmMessages.Gui.ScreenClosed.Create( LgObject.GetDefaultName<BbhHuntReportFsm>(), false ), false );
	}

	#region Base State
	/// <summary>
	/// Helpers shared by every state. They work only on parentFsm fields and the current hunt, so
	/// they need InitState to have cached the widgets first.
	/// </summary>
	private class BaseState : LgNguiFsmState<BbhHuntReportFsm>
	{
		public BaseState()
		{
			
		}

		/// <summary>
		/// Adds and then caps the hunt's reward at 8. For example, 6 existing bullets plus 3 gives
		/// 9, which is clamped to 8.
		/// </summary>
		protected void GiveBullets( int amount )
		{
			Bbh.CurrentHunt.RewardBullets += amount;
			Bbh.CurrentHunt.RewardBullets = Mathf.Min( Bbh.CurrentHunt.RewardBullets, 8 );
		}

		/// <summary>
		/// Does nothing until the score helper exists, which is from InitState.Leave onward. With
		/// bOverRideAmount the target becomes amount, so 600 replaces a running 350; otherwise 200
		/// added to 350 gives 550.
		/// </summary>
		protected void AddToScore( int amount, bool bOverRideAmount = false )
		{
			if ( parentFsm._ScoreHelperFsm != null )
			{
				if ( bOverRideAmount )
				{
					parentFsm._ScoreHelperFsm._TargetTotalScore = amount;
				}
				else
				{
					parentFsm._ScoreHelperFsm._TargetTotalScore += amount;
				}
			}
		}

		/// <summary>
		/// Empties every stat label so no placeholder text shows before the first hover fills a
		/// window.
		/// </summary>
		protected void ClearStatWindow()
		{
			parentFsm._TrophyStatWindow_RackSizeLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_RackSizeScoreLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_WeightLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_WeightScoreLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_DistanceLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_DistanceScoreLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_FinalScoreLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_KillStreakLabel.text = string.Empty;
			parentFsm._TrophyStatWindow_TitleLabel.text = string.Empty;

			parentFsm._CritterStatWindow_KillRatioLabel.text = string.Empty;
			parentFsm._CritterStatWindow_ScoreLabel.text = string.Empty;
			parentFsm._CritterStatWindow_TitleLabel.text = string.Empty;
		}

		/// <summary>
		/// Fills the trophy window from one kill report. Distance uses the "N1" format, so 153.27
		/// becomes "153.3ft", and the streak is floored, so a 2.5 multiplier shows as "x2".
		/// </summary>
		protected void PopulateTrophyStatsLabel( AnimalKillReport report )
		{
			parentFsm._TrophyStatWindow_RackSizeLabel.text = report.RackSize + "pt Rack";
			parentFsm._TrophyStatWindow_RackSizeScoreLabel.text = LgString.NumberToStringWithCommas( report.RackScore );
			parentFsm._TrophyStatWindow_WeightLabel.text = report.Weight + "lbs";
			parentFsm._TrophyStatWindow_WeightScoreLabel.text = LgString.NumberToStringWithCommas( report.WeightScore );
			parentFsm._TrophyStatWindow_DistanceLabel.text = report.Distance.ToString("N1") + "ft";
			parentFsm._TrophyStatWindow_DistanceScoreLabel.text = LgString.NumberToStringWithCommas( report.DistanceScore );
			parentFsm._TrophyStatWindow_FinalScoreLabel.text = LgString.NumberToStringWithCommas( report.Score );
			parentFsm._TrophyStatWindow_KillStreakLabel.text = "x" + Mathf.FloorToInt( report.KillStreakMultiplier );
			parentFsm._TrophyStatWindow_TitleLabel.text = report.AnimalInfo.DisplayName;
		}
		
		/// <summary>
		/// Shows kills over reports for the row's type, for example "3/5", plus the summed score
		/// and the display name of the row's kill report.
		/// </summary>
		protected void PopulateCritterStatsLabel( ReportScrollItem rsItem )
		{
			parentFsm._CritterStatWindow_KillRatioLabel.text = rsItem.CritterKillCount + "/" + rsItem.CritterSpawnCount;
			parentFsm._CritterStatWindow_ScoreLabel.text = LgString.NumberToStringWithCommas( rsItem.TotalScore );
			parentFsm._CritterStatWindow_TitleLabel.text = rsItem.KillReport.AnimalInfo.DisplayName;
		}
		
		/// <summary>
		/// Moves the objective window under its target root with full alpha, the target position
		/// and unit scale, the end state that MoveToSide eases toward.
		/// </summary>
		protected void SetFinal_ObjectiveWindowLoc()
		{
			parentFsm._ObjectiveWindowRoot.transform.parent = parentFsm._ObjectiveTargetRoot.transform;
			parentFsm._ObjectiveWindowRoot.GetComponent<AnimatedAlpha>().alpha = 1.0f;
			parentFsm._ObjectiveWindowRoot.transform.localPosition = parentFsm._ObjectiveWindowTargetPos;
			parentFsm._ObjectiveWindowRoot.transform.localScale = Vector3.one;
		}
		
		/// <summary>
		/// Places a critter's center animal under _AnimalSpot with a per-species vertical lift on
		/// its first child. The bird types also need their "bbird_root" child turned on. Types
		/// without a case hit the assert and keep an offset of 0.
		/// </summary>
		protected void SetCritterAnimal( AnimalKillReport akReport )
		{
			GameObject go = akReport.AnimalFsm.GetAnimalGo();
			go.transform.parent = parentFsm._AnimalSpot.transform;
			
			float offset = 0.0f;
			float scale = 1.0f;
			switch( akReport.AnimalInfo.Type )
			{
				case AnimalType.BlueBird:
				{
					offset = 2.4f;
					LgBaseClass.GameObjectFindChild( go, "bbird_root" ).SetActive( true );
					break;
				}
				case AnimalType.Rare_Cardinal:
				{
					offset = 2.4f;
					LgBaseClass.GameObjectFindChild( go, "bbird_root" ).SetActive( true );
					break;
				}
				case AnimalType.Cougar:
				{
					offset = 0.00f;
					break;
				}
				case AnimalType.Rare_Black_Cougar:
				{
					offset = 0.00f;
					break;
				}
				case AnimalType.Fox:
				{
					offset = 1.33f;
					break;
				}
				case AnimalType.Rare_White_Fox:
				{
					offset = 1.33f;
					break;
				}
				case AnimalType.Pigeon:
				{
					offset = 2.4f;
					LgBaseClass.GameObjectFindChild( go, "bbird_root" ).SetActive( true );
					break;
				}
				case AnimalType.Possum:
				{
					offset = 0.00f;
					break;
				}
				case AnimalType.Rabbit:
				{
					offset = 1.56f;
					break;
				}
				case AnimalType.Raccoon:
				{
					offset = 0.00f;
					break;
				}
				case AnimalType.Skunk:
				{
					offset = 0.00f;
					break;
				}
				case AnimalType.Squirrel:
				{
					offset = 1.8f;
					break;
				}
				case AnimalType.Wolf:
				{
					offset = 1.31f;
					break;
				}
				default:
				{
					LgBaseClass.DebugAssert( false, "Add support for this animal type: " + akReport.AnimalInfo.Type, LgDebugChannel.Bbh );
					break;
				}
			}

			// go was just parented to _AnimalSpot, so this resets the spot itself to the origin.
			go.transform.parent.gameObject.transform.localPosition = new Vector3( 0, 0, 0 );
			// The lift goes on the first child rather than go, so later moves of go, such as
			// parking it at y -100 or -10000, keep the per-species offset.
			go.transform.GetChild(0).transform.localPosition = new Vector3( 0, offset, 0 );
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;

			// Scans every critter report of this type rather than just akReport, so a type with
			// any kill keeps its normal material even when the passed report was a miss.
			bool killedOne = false;
			for( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
			{
				AnimalKillReport ak = Bbh.CurrentHunt.CritterKillReportList[i];
				if ( ak.AnimalInfo.Type == akReport.AnimalInfo.Type )
				{
					if ( ak.WasKilled )
					{
						killedOne = true;
						break;
					}
				}
			}
			if ( killedOne == false )
			{
				AnimalHelper ah = go.transform.GetChild(0).GetComponent<AnimalHelper>();
				if ( ah != null )
				{
					ah.UseMissedMaterial(true);
				}
			}	
		}

		#region Misc
		/// <summary>
		/// Turns each anchor component back on so it applies its layout again after other screens
		/// have changed the view.
		/// </summary>
		protected void RefreshAnchors()
		{
			for( int i=0; i<parentFsm._AnchorList.Count; i++ )
			{
				parentFsm._AnchorList[i].GetComponent<UIAnchor>().enabled = true;
			}
		}
		
		/// <summary>
		/// Turns on dragging once the rows would not fit the screen. It never turns dragging off,
		/// so calling it again is harmless.
		/// </summary>
		protected void CheckCanScroll()
		{
			int screenWidth = parentFsm._FadeSprite.width;			
			// One row is counted per 300 units of fade sprite width, plus one. A width of 1280
			// gives floor(4.27) + 1 = 5, so 3 trophy rows and 2 critter rows (5 in all) enable
			// scrolling.
			int OriginalBgWidth = Mathf.FloorToInt((float)screenWidth / 300.0f) + 1;

			int curSize = 0;
			curSize += parentFsm._TrophyScrollItemsList.Count;
			curSize += parentFsm._CritterScrollItemsList.Count;
			
			if ( curSize >= OriginalBgWidth )
			{
				// The object found by this UID gets its drag component enabled along with every
				// row's.
				AssetManager.FindGameObjectByUID( 1438805795 ).GetComponent<UIDragScrollView>().enabled = true;
				for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
				{
					parentFsm._TrophyScrollItemsList[i].ScrollGo.GetComponent<UIDragScrollView>().enabled = true;
				}
				for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
				{
					parentFsm._CritterScrollItemsList[i].ScrollGo.GetComponent<UIDragScrollView>().enabled = true;
				}
			}
		}

		#endregion
	}
	#endregion
	
	#region Init State
	/// <summary>
	/// One-shot setup that runs in three steps over frame updates: EnterState, then SetupReports
	/// once any late-created animals exist, then Leave, which starts the reveal.
	/// </summary>
	private class InitState : BaseState
	{
		public InitState() : base()
		{
		}
		
		protected override void EnterState()
		{
			ILgFyberManager.FyberManager.VideoAdRequest( parentFsm.InstanceId, "hunt_bonus" );

			HuntObjectiveInstance hoi = Bbh.CurrentHunt.HuntInstanceFsm.GetSecondaryObjective();
			// Reset to None first, so a hunt without a secondary objective leaves the bonus type
			// as None and the other bonus fields untouched.
			parentFsm._BonusObjective_Type = HuntObjectiveInstance.ObjectiveConcept.None;
			if ( hoi != null )
			{
				int cc, rc;
				// GetProgress fills the required count first and the completed count second, which
				// is why rc comes before cc here.
				hoi.GetProgress( out rc, out cc );
				
				parentFsm._BonusObjective_RequiredCount = rc;
				parentFsm._BonusObjective_CompletedCount = cc;
				
				parentFsm._BonusObjective_Type = hoi.GetConcept();
				if ( parentFsm._BonusObjective_Type == HuntObjectiveInstance.ObjectiveConcept.HitThings )
				{
					parentFsm._BonusObjective_HitColliderType = hoi.GetTargetLocation();
					LgBaseClass.Log( "im supposed to shoot: " + parentFsm._BonusObjective_HitColliderType + ", and i got " + parentFsm._BonusObjective_CompletedCount + " / " + parentFsm._BonusObjective_RequiredCount );
				}
				else if ( parentFsm._BonusObjective_Type == HuntObjectiveInstance.ObjectiveConcept.KillAnimal )
				{
					parentFsm._BonusObjective_KillAnimalType = hoi.GetAnimalType();
					LgBaseClass.Log( "im supposed to kill: " + parentFsm._BonusObjective_KillAnimalType + ", and i got " + parentFsm._BonusObjective_CompletedCount + " / " + parentFsm._BonusObjective_RequiredCount );
				}
				else if ( parentFsm._BonusObjective_Type == HuntObjectiveInstance.ObjectiveConcept.KillCritters )
				{
					LgBaseClass.Log( "im supposed to kill critters and i got " + parentFsm._BonusObjective_CompletedCount + " / " + parentFsm._BonusObjective_RequiredCount );
				}
				else if ( parentFsm._BonusObjective_Type == HuntObjectiveInstance.ObjectiveConcept.KillTrophys )
				{
					parentFsm._BonusObjective_KillAnimalType = hoi.GetAnimalType();
					LgBaseClass.Log( "im supposed to kill trophies (" + parentFsm._BonusObjective_KillAnimalType + ") and i got " + parentFsm._BonusObjective_CompletedCount + " / " + parentFsm._BonusObjective_RequiredCount );
				}
				else if ( parentFsm._BonusObjective_Type == HuntObjectiveInstance.ObjectiveConcept.MultipleAnimalsKilled )
				{
					//do nothing;
				}
				else
				{
					LgBaseClass.DebugAssert( false, "add support for: " + hoi.GetConcept(), LgDebugChannel.Bbh );
				}
			}

			// Instantiates the report prefab under the main UI root with an identity local
			// transform; every UID lookup below depends on this instance being present.
			UnityEngine.Object po = AssetManager.LoadObjectFromAssetBundle( "GuiMainBundle", "HuntReport", typeof( GameObject ) );
			GameObject go = AssetManager.InstantiatePrefab( po );
			go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			
			parentFsm._MainPrefab = AssetManager.FindGameObjectByUID( 1427333756 );
			parentFsm._MainRoot = AssetManager.FindGameObjectByUID( 1427333757 );
			// Both roots start fully transparent and stay hidden until AnimatingInState plays
			// Fade_In on them.
			parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;

			parentFsm._Fade = AssetManager.FindGameObjectByUID( 1428986706 );
			parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
			parentFsm._FadeSprite = LgBaseClass.GameObjectFindChild( parentFsm._Fade, "FadeBg" ).GetComponent<UISprite>();
			// A nearly clear 0.05 alpha by default, raised to 0.5 below on non-web builds or in
			// the editor.
			parentFsm._FadeSprite.color = new Color( 0.0f, 0.0f, 0.0f, 0.05f );
					
			parentFsm._DoneButton = AssetManager.FindGameObjectByUID( 1425485065 );
			parentFsm._DoneButtonColor_Glow = LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Glow" ).GetComponent<UISprite>().color;
			parentFsm._DoneButtonColor_Bg = LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Color" ).GetComponent<UISprite>().color;
			// During the reveal the Done button acts as SKIP, with grey colors; IdleState later
			// restores the label and colors.
			LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Label" ).GetComponent<UILabel>().text = "SKIP";
			LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Color" ).GetComponent<UISprite>().color = parentFsm._SkipButtonColor_Bg;
			LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Glow" ).GetComponent<UISprite>().color = parentFsm._SkipButtonColor_Glow;
			// Setting runOnlyOnce to false and enabling each stretch makes it keep resizing
			// instead of sizing only once.
			UIStretch[] uiStretchBtn = parentFsm._DoneButton.GetComponentsInChildren<UIStretch>();
			for( int i=0; i<uiStretchBtn.Length; i++ )
			{
				uiStretchBtn[i].runOnlyOnce = false;
				uiStretchBtn[i].enabled = true;
			}
			LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "FlashBg" ).GetComponent<UIStretch>().runOnlyOnce = false;
			LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "FlashBg" ).GetComponent<UIStretch>().enabled = true;
			
			parentFsm._AnchorList.Add( AssetManager.FindGameObjectByUID( 1439225765 ) );
			parentFsm._AnchorList.Add( AssetManager.FindGameObjectByUID( 1439225766 ) );
			
			parentFsm._ReplayButton = AssetManager.FindGameObjectByUID( 1438877970 );
			// Activated while its stretch components are gathered, since GetComponentsInChildren
			// skips inactive objects by default, then hidden below until IdleState shows it.
			parentFsm._ReplayButton.SetActive( !Bbh.HuntModeFsm.IsSafari() );
			UIStretch[] uiStretchPlayBtn = parentFsm._ReplayButton.GetComponentsInChildren<UIStretch>();
			for( int i=0; i<uiStretchPlayBtn.Length; i++ )
			{
				uiStretchPlayBtn[i].runOnlyOnce = false;
				uiStretchPlayBtn[i].enabled = true;
			}
			LgBaseClass.GameObjectFindChild( parentFsm._ReplayButton, "FlashBg" ).GetComponent<UIStretch>().runOnlyOnce = false;
			LgBaseClass.GameObjectFindChild( parentFsm._ReplayButton, "FlashBg" ).GetComponent<UIStretch>().enabled = true;
			parentFsm._ReplayButton.SetActive( false );
			
			parentFsm._Scrollview = AssetManager.FindGameObjectByUID( 1438622350 );
			GameObject scrollPoolRoot = parentFsm._Scrollview.transform.GetChild(0).gameObject;
			parentFsm._ScrollPool = new LgGameObjectPool( "_ScrollPool", scrollPoolRoot, false, 10, 100 );
			
			parentFsm._ScrollAnimalsRoot = AssetManager.FindGameObjectByUID( 1438622874 );
			parentFsm._ScrollAnimalsRoot.transform.localPosition = new Vector3( -27855.0f, 710.0f, 0.0f );

			parentFsm._FireEffectTemplate = AssetManager.FindGameObjectByUID( 1439174723 );
			parentFsm._FireEffectPool = new LgGameObjectPool( "_FireEffectTemplate", parentFsm._FireEffectTemplate, false, 10, 100 );

			parentFsm._ScrollAnimalsContainer = AssetManager.FindGameObjectByUID( 1438634165 );
			
			parentFsm._FloatingScoreLabel = AssetManager.FindGameObjectByUID( 1428504602 ).GetComponent<UILabel>();
			parentFsm._FloatingScoreLabel.text = string.Empty;
			parentFsm._AnimalSpot = AssetManager.FindGameObjectByUID( 1428079610 );

			parentFsm._NewBestLabel = AssetManager.FindGameObjectByUID( 1439269810 ).GetComponent<UILabel>();
			parentFsm._NewBestLabel.gameObject.SetActive( false );

			parentFsm._BestScoreLabel = AssetManager.FindGameObjectByUID( 1439269811 ).GetComponent<UILabel>();
			parentFsm._BestScoreLabel.gameObject.SetActive( false );
						
			parentFsm._TrophyStatWindow_Root = AssetManager.FindGameObjectByUID( 1428130685 );
			parentFsm._TrophyStatWindow_Root.SetActive( false );
			parentFsm._TrophyStatWindow_RackSizeLabel = AssetManager.FindGameObjectByUID( 1433103712 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_RackSizeScoreLabel = AssetManager.FindGameObjectByUID( 1428079612 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_WeightLabel = AssetManager.FindGameObjectByUID( 1433103713 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_WeightScoreLabel = AssetManager.FindGameObjectByUID( 1428079613 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_DistanceLabel = AssetManager.FindGameObjectByUID( 1433103715 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_DistanceScoreLabel = AssetManager.FindGameObjectByUID( 1428079614 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_FinalScoreLabel = AssetManager.FindGameObjectByUID( 1428079615 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_KillStreakLabel = AssetManager.FindGameObjectByUID( 1438021650 ).GetComponent<UILabel>();
			parentFsm._TrophyStatWindow_TitleLabel = AssetManager.FindGameObjectByUID( 1433103717 ).GetComponent<UILabel>();

			parentFsm._CritterStatWindow_Root = AssetManager.FindGameObjectByUID( 1438723859 );
			parentFsm._CritterStatWindow_Root.SetActive( false );	
			parentFsm._CritterStatWindow_KillRatioLabel = AssetManager.FindGameObjectByUID( 1438726211 ).GetComponent<UILabel>();
			parentFsm._CritterStatWindow_ScoreLabel = AssetManager.FindGameObjectByUID( 1438723862 ).GetComponent<UILabel>();
			parentFsm._CritterStatWindow_TitleLabel = AssetManager.FindGameObjectByUID( 1438723860 ).GetComponent<UILabel>();
			
			parentFsm._AnimalTitleLabel = AssetManager.FindGameObjectByUID( 1438707126 ).GetComponent<UILabel>();
			parentFsm._AnimalTitleLabel.GetComponent<AnimatedAlpha>().alpha = 0;
			parentFsm._MissedLabel = AssetManager.FindGameObjectByUID( 1428354153 ).GetComponent<UILabel>();
			parentFsm._MissedLabel.GetComponent<AnimatedAlpha>().alpha = 0;

			// Runs after every stat label has been looked up, since it writes to all of them.
			ClearStatWindow();

			parentFsm._ObjectiveTargetRoot = AssetManager.FindGameObjectByUID( 1429025109 );
			parentFsm._ObjectiveWindowRoot = AssetManager.FindGameObjectByUID( 1438719765 );
			parentFsm._PrimaryObjectiveRoot = AssetManager.FindGameObjectByUID( 1438719766 );
			parentFsm._SecondObjectiveRoot = AssetManager.FindGameObjectByUID( 1438719767 );
			parentFsm._SpecialObjectiveRoot = AssetManager.FindGameObjectByUID( 1438719768 );

			// Both description labels come from the hunt definition. All six check and cross marks
			// start hidden so ShowObjectivesState reveals only the earned one per row.
			LgBaseClass.GameObjectFindChild( parentFsm._PrimaryObjectiveRoot, "DescriptionLabel" ).GetComponent<UILabel>().text = Bbh.CurrentHunt.HuntInfo.GetPrimaryObjective().Description;
			LgBaseClass.GameObjectFindChild( parentFsm._SecondObjectiveRoot, "DescriptionLabel" ).GetComponent<UILabel>().text = Bbh.CurrentHunt.HuntInfo.GetSecondaryObjective().Description;
			LgBaseClass.GameObjectFindChild( parentFsm._PrimaryObjectiveRoot, "CheckMark" ).SetActive( false );
			LgBaseClass.GameObjectFindChild( parentFsm._PrimaryObjectiveRoot, "XMark" ).SetActive( false );
			LgBaseClass.GameObjectFindChild( parentFsm._SecondObjectiveRoot, "CheckMark" ).SetActive( false );
			LgBaseClass.GameObjectFindChild( parentFsm._SecondObjectiveRoot, "XMark" ).SetActive( false );
			LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "CheckMark" ).SetActive( false );
			LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "XMark" ).SetActive( false );

			// Objective results are cached at load time; ShowObjectivesState asks the hunt
			// instance again when it shows them.
			parentFsm.bDidCompleteObjective_Primary = Bbh.CurrentHunt.HuntInstanceFsm.IsPrimaryObjectiveComplete();
			parentFsm.bDidCompleteObjective_Secondary = Bbh.CurrentHunt.HuntInstanceFsm.IsSecondaryObjectiveComplete();
			parentFsm.bDidCompleteObjective_Bonus = parentFsm._BonusObjective_CompletedCount > parentFsm._BonusObjective_RequiredCount;

			parentFsm._CenterAnimalCam = AssetManager.FindGameObjectByUID( 1438799709 ).GetComponent<Camera>();

			parentFsm._Bullets_Panel = AssetManager.FindGameObjectByUID( 1438886379 );
			parentFsm._BulletTemplate = AssetManager.FindGameObjectByUID( 1438886378 );
			parentFsm._BulletPool = new LgGameObjectPool( "BulletPool", parentFsm._BulletTemplate, false, 10, 100 );
			
			parentFsm._Star_Root = AssetManager.FindGameObjectByUID( 1438018131 );
			// Stars are hidden for safari hunts, matching the replay button.
			parentFsm._Star_Root.SetActive( !Bbh.HuntModeFsm.IsSafari() );
			parentFsm._Star1Go = LgBaseClass.GameObjectFindChild( parentFsm._Star_Root, "1Star" );
			parentFsm._Star2Go = LgBaseClass.GameObjectFindChild( parentFsm._Star_Root, "2Star" );
			parentFsm._Star3Go = LgBaseClass.GameObjectFindChild( parentFsm._Star_Root, "3Star" );
			parentFsm._StarReqLabel = AssetManager.FindGameObjectByUID( 1438019137 ).GetComponent<UILabel>();
			
			parentFsm._RenderTexture = AssetManager.FindGameObjectByUID( 1442250939 );
			parentFsm._RenderTexture.gameObject.SetActive( false );

			// On non-web builds, and in the editor, the hunt camera is redirected into the render
			// texture behind the report and the fade is darkened to 0.5 alpha.
			if ( LgBaseClass.IsWeb() == false  ||  LgBaseClass.IsEditor() )
			{
				parentFsm._FadeSprite.color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );

				parentFsm._RenderTexture.gameObject.SetActive( true );
				// The quad's width scale follows the screen aspect. At 1920x1080 it is 105 ×
				// 1.7778 ≈ 186.67.
				float rtWidthScale = 105.0f * ( (float)Screen.width / (float)Screen.height );
				parentFsm._RenderTexture.transform.localScale = new Vector3( rtWidthScale, 1.0f, 105.0f );
				
				Camera huntCam = Bbh.HuntModeFsm.GetHuntCamera();
				if ( huntCam != null )
				{
					huntCam.targetTexture = (RenderTexture)parentFsm._RenderTexture.GetComponent<Renderer>().material.mainTexture;
					// Height over width, 0.5625 at 1920x1080, used as the camera's viewport height
					// below.
					float heightPercent = (float)Screen.height / (float)Screen.width;
					if ( LgBaseClass.IsAndroid() )
					{
						float offset = 0.0f;
						// On Android the quad is scaled to rtWidthScale on both axes and raised by
						// half the extra width times 10. At 1920x1080 that is (186.67 − 105) × 10
						// / 2 ≈ 408.3.
						offset = ( rtWidthScale - 105.0f ) * 10.0f / 2.0f;
						parentFsm._RenderTexture.transform.localPosition = new Vector3( 0.0f, offset, 10.0f );
						parentFsm._RenderTexture.transform.localScale = new Vector3( rtWidthScale, 1.0f, rtWidthScale );
					}
					huntCam.rect = new Rect( 0.0f, 0.0f, 1.0f, heightPercent );
					huntCam.fieldOfView += 1.0f;
				}
			}
			
			//okay, they are done with the hunt, so we have to put the detector back
			Bbh.BoardTransition.SetForHunt( false );
			
			// These counters are updated once per report, before IdleState compares the matching
			// GetCountFor_* values.
			Bbh.PlayerProgression.UpdateCount_DiscountOffer();
			Bbh.PlayerProgression.UpdateCount_AskForEmail();
			Bbh.PlayerProgression.UpdateCount_ItemOffer();
			Bbh.PlayerProgression.UpdateCount_AskForLocalNotifications();
			
			//ok, now we will want to collect the missing critters if they were not spawned
			CheckReportCounts();
		}

		/// <summary>
		/// For each spawn slot the hunt never spawned, creates an animal FSM marked for the kill
		/// report, counting every such slot as missed. It then hands off to SetupReports, one
		/// second later when anything was missed.
		/// </summary>
		void CheckReportCounts()
		{
			int missedCount = 0;
			for( int i=0; i<Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnCount(); i++ )
			{
				if ( Bbh.CurrentHunt.HuntInstanceFsm.GetWasSpawned( i ) == false )
				{
					missedCount++;

					HuntInstance.SpawnData spawnData = Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnData( i );
					if ( spawnData.IsSpecialAnimal  &&  Bbh.SafariModeFsm != null )
					{
						//we don't add these to the stats
						continue;
					}

					AnimalType type = Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimal( i );
					// Each slot index is passed in with its spawn data, animal type and special
					// flag.
					BbhAnimalFsm fsm = BbhAnimalFsm.Create( Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnData( i ), false, i, type, Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimalIsSpecial( i ) );
					fsm.SetForKillReport();
				}
			}

			//if missed inst is less, it will mean there were animals that never spawned
			if ( missedCount > 0 )
			{
				// The one-second delay applies only when at least one slot was unspawned;
				// otherwise SetupReports runs on the next frame update.
				DelayFrameUpdate( 1.0f );
			}

			SetFrameUpdateHandler( SetupReports );
		}

		/// <summary>
		/// Builds all scroll rows and the special objective row, lays out the scroll grid, then
		/// hides every row so the reveal states can show them one by one.
		/// </summary>
		void SetupReports()
		{
			//show any monster bucks
			if ( Bbh.SafariModeFsm == null  &&  Bbh.CurrentHunt.SpecialKillReportList.Count > 0 )
			{
				// The special row appears only outside safari mode and only with at least one
				// special report, which is what lets ShowSpecial read index 0 safely. The panel
				// sprite is resized to 215 to fit the extra row.
				UISprite spr = AssetManager.FindGameObjectByUID( 1438719769 ).GetComponent<UISprite>();
				spr.height = 215;
				parentFsm._SpecialObjectiveRoot.SetActive( true );
				
				BbhAreaUpdaterFsm.SpecialAnimalSpawnData sasp = Bbh.AreaFsm.GetSpecialAnimalForHunt( Bbh.CurrentHunt.HuntInfo );
				if ( sasp != null )
				{
					LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "DescriptionLabel" ).GetComponent<UILabel>().text = sasp.ObjectiveText;
				}
				else
				{
					// Fallback text built from the first special report, in the form "Kill the
					// <name>."
					LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "DescriptionLabel" ).GetComponent<UILabel>().text = "Kill the " + Bbh.CurrentHunt.SpecialKillReportList[0].AnimalInfo.DisplayName + ".";
				}
			}
			else
			{
				parentFsm._SpecialObjectiveRoot.SetActive( false );
			}

			for( int i=0; i<Bbh.CurrentHunt.TrophyKillReportList.Count; i++ )
			{
				ReportScrollItem rsItem = new ReportScrollItem();

				rsItem.ScrollGo = parentFsm._ScrollPool.UseElement();
				// The name format keeps trophies before critters in name order, with a two-digit
				// index, so "1_Trophy_09" sorts before "1_Trophy_10", which sorts before
				// "2_Critter_00".
				rsItem.ScrollGo.name = "1_Trophy_" + parentFsm._TrophyScrollItemsList.Count.ToString("00");
				rsItem.KillReport = Bbh.CurrentHunt.TrophyKillReportList[i];
				
				UnityEngine.Object po = AssetManager.LoadObjectFromAssetBundle( "AnimalsBundle", rsItem.KillReport.AnimalInfo.PrefabName, typeof( GameObject ) );
				rsItem.AnimalGo = AssetManager.InstantiatePrefab( po );
				rsItem.AnimalGo.transform.parent = parentFsm._ScrollAnimalsRoot.transform;
				// Rows are spaced 440 units apart by list position, so the third trophy (index 2)
				// sits at x 880.
				rsItem.AnimalGo.transform.localPosition = new Vector3( parentFsm._TrophyScrollItemsList.Count * 440.0f, 0.0f, 0.0f );
				rsItem.AnimalGo.transform.localEulerAngles = new Vector3( 0.0f, 110.0f, 0.0f );

				float animalScale = 70.0f;
				rsItem.AnimalGo.transform.localScale = new Vector3( animalScale, animalScale, animalScale );
				int showOnLayer = LayerMask.NameToLayer("Lodge");
				// NGUITools.SetLayer moves the animal and all its children to the "Lodge" layer,
				// so only cameras that render that layer show it.
				NGUITools.SetLayer( rsItem.AnimalGo, showOnLayer );

				UILabel animalKillScoreLabel = LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "ScoreLabel" ).GetComponent<UILabel>();
				AnimalHelper ah = rsItem.AnimalGo.GetComponent<AnimalHelper>();

				// A missed trophy shows "MISSED" and keeps TotalScore at 0, which the reveal later
				// reads as a miss.
				if ( rsItem.KillReport.WasKilled )
				{
					animalKillScoreLabel.text = LgString.NumberToStringWithCommas( rsItem.KillReport.Score );
					rsItem.TotalScore = rsItem.KillReport.Score;
				}
				else
				{
					animalKillScoreLabel.text = "MISSED";
					ah.UseMissedMaterial( true );
				}

				AnimalHelper sourceAh = rsItem.KillReport.AnimalFsm.GetAnimalHelper();
				// Copies the source animal's antler visibility by index, so the scroll copy shows
				// the same rack as the animal that was shot. This relies on the copy having at
				// least as many antler objects as the source.
				GameObject[] tempAntlers = sourceAh.MyAntlers;
				for( int j=0; j<tempAntlers.Length; j++ )
				{
					ah.MyAntlers[j].SetActive( false );
					if ( tempAntlers[j].activeSelf )
					{
						ah.MyAntlers[j].SetActive( true );
					}
				}

				// Only kills with a streak multiplier above 1 get a fire effect, attached to the
				// scroll animal at a fixed local offset.
				if ( rsItem.KillReport.KillStreakMultiplier > 1.0f )
				{
					GameObject obj = parentFsm._FireEffectPool.UseElement();
					obj.transform.parent = rsItem.AnimalGo.transform;
					obj.transform.localPosition = new Vector3( -1.6f, -0.5f, -0.6f );
				}
				
				parentFsm._TrophyScrollItemsList.Add( rsItem );
			}
			
			//lets do the critters
			//first, we have to make a list of all animals involved, then find out tally score, and deltakills
			Dictionary<AnimalType, int> ScoreDict = new Dictionary<AnimalType, int>();

			// Counts kills per critter type. Reports [Rabbit killed, Rabbit missed, Squirrel
			// missed] give Rabbit 1 and Squirrel 0; a type with no kills still gets a 0 entry, so
			// it still gets a row.
			for ( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
			{			
				if ( ScoreDict.ContainsKey( Bbh.CurrentHunt.CritterKillReportList[i].AnimalInfo.Type ) )
				{
					if ( Bbh.CurrentHunt.CritterKillReportList[i].WasKilled )
					{
						ScoreDict[ Bbh.CurrentHunt.CritterKillReportList[i].AnimalInfo.Type ]++;
					}
				}
				else
				{
					int amount = 0;
					if ( Bbh.CurrentHunt.CritterKillReportList[i].WasKilled )
					{
						amount = 1;
					}
					ScoreDict.Add( Bbh.CurrentHunt.CritterKillReportList[i].AnimalInfo.Type, amount );
				}
			}
			
			//now  lets find out ratios
			foreach( KeyValuePair<AnimalType, int> kvp in ScoreDict )
			{
				int spawnCount = 0;
				for ( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
				{
					if ( Bbh.CurrentHunt.CritterKillReportList[i].AnimalInfo.Type == kvp.Key )
					{
						spawnCount++;
					}
				}
				parentFsm._CritterKillMissDict.Add( kvp.Key, new Vector2( (float)kvp.Value, (float)spawnCount ) );
			}
						
			//now doo the scroll objects
			foreach( KeyValuePair<AnimalType, Vector2> kvp in parentFsm._CritterKillMissDict )
			{
				ReportScrollItem rsItem = new ReportScrollItem();

				AnimalData.AnimalInfo ai = AnimalData.GetAnimalByType( kvp.Key );

				rsItem.CritterKillCount = (int)kvp.Value.x;
				rsItem.CritterSpawnCount = (int)kvp.Value.y;

				rsItem.ScrollGo = parentFsm._ScrollPool.UseElement();
				rsItem.ScrollGo.name = "2_Critter_" + parentFsm._CritterScrollItemsList.Count.ToString("00");

				float animalYOffset = 0.0f;
				float animalSize = 70.0f;
				
				// Per-species size and vertical offset for the scroll copy. Types without a case
				// keep size 70 and offset 0, and the default case asserts.
				switch( kvp.Key )
				{
				case AnimalType.BlueBird:
				{
					animalYOffset = 90.0f;
					animalSize = 150.0f;
					break;
				}
				case AnimalType.Rare_Cardinal:
				{
					animalYOffset = 90.0f;
					animalSize = 150.0f;
					break;
				}
				case AnimalType.Cougar:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Rare_Black_Cougar:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Fox:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Rare_White_Fox:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Pigeon:
				{
					animalYOffset = 90.0f;
					animalSize = 150.0f;
					break;
				}
				case AnimalType.Possum:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Rabbit:
				{
					animalYOffset = 30.0f;
					animalSize = 110.0f;
					break;
				}
				case AnimalType.Raccoon:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Skunk:
				{
					animalYOffset = 0.0f;
					break;
				}
				case AnimalType.Squirrel:
				{
					animalYOffset = 25.0f;
					animalSize = 120.0f;
					break;
				}
				case AnimalType.Wolf:
				{
					animalYOffset = 6.0f;
					break;
				}
				default:
				{
					LgBaseClass.DebugAssert( false, "Add support for this animal type: " + kvp.Key, LgDebugChannel.Bbh );
					break;
				}
				}
				
				UnityEngine.Object po = AssetManager.LoadObjectFromAssetBundle( "AnimalsBundle", ai.PrefabName, typeof( GameObject ) );
				rsItem.AnimalGo = AssetManager.InstantiatePrefab( po );
				rsItem.AnimalGo.transform.parent = parentFsm._ScrollAnimalsRoot.transform;
				//critter needs to go to the right of all the trophys right now
				rsItem.AnimalGo.transform.localPosition = new Vector3( (parentFsm._CritterScrollItemsList.Count + parentFsm._TrophyScrollItemsList.Count) * 440.0f, animalYOffset, 0.0f );
				rsItem.AnimalGo.transform.localEulerAngles = new Vector3( 0.0f, 110.0f, 0.0f );

				rsItem.AnimalGo.transform.localScale = new Vector3( animalSize, animalSize, animalSize );
				int showOnLayer = LayerMask.NameToLayer("Lodge");
				NGUITools.SetLayer( rsItem.AnimalGo, showOnLayer );

				UILabel animalKillScoreLabel = LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "ScoreLabel" ).GetComponent<UILabel>();

				// Sums the scores of killed reports of this type, keeping the last killed one as
				// the row's report and the last report of any kind as a fallback.
				int totalScore = 0;
				bool killedOone = false;
				AnimalKillReport animRep = null;
				for ( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
				{
					AnimalKillReport akReport = Bbh.CurrentHunt.CritterKillReportList[i];
					if ( akReport.AnimalInfo.Type == kvp.Key )
					{
						animRep = akReport;
						if ( akReport.WasKilled )
						{
							killedOone = true;
							rsItem.KillReport = akReport;
							totalScore += akReport.Score;
						}
					}
				}
				if ( rsItem.KillReport == null )
				{
					rsItem.KillReport = animRep;
				}
				rsItem.TotalScore = totalScore;
				// The label follows the summed score rather than killedOone, so the reveal and
				// this label agree: a TotalScore of 0 counts as missed in both.
				if ( totalScore > 0 )
				{
					animalKillScoreLabel.text = LgString.NumberToStringWithCommas( totalScore );
				}
				else
				{
					animalKillScoreLabel.text = "MISSED";
					AnimalHelper ah = rsItem.AnimalGo.GetComponent<AnimalHelper>();
					if ( ah != null )
					{
						ah.UseMissedMaterial( true );
					}
				}
											
				parentFsm._CritterScrollItemsList.Add( rsItem );
			}

			// Scroll size and grid layout are settled while the rows are still active, before they
			// are hidden for the reveal.
			CheckCanScroll();
			parentFsm._Scrollview.GetComponent<UIScrollView>().ResetPosition();
			parentFsm._Scrollview.GetComponent<UIGrid>().Reposition();
			
			for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
			{
				parentFsm._TrophyScrollItemsList[i].ScrollGo.SetActive( false );
				parentFsm._TrophyScrollItemsList[i].AnimalGo.SetActive( false );
			}
			for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
			{
				parentFsm._CritterScrollItemsList[i].ScrollGo.SetActive( false );
				parentFsm._CritterScrollItemsList[i].AnimalGo.SetActive( false );
			}
			
			// Leave runs on the next frame update, after the layout changes above have taken
			// effect.
			SetFrameUpdateHandler( Leave );
		}
		
		/// <summary>
		/// Creates the score helper and gives it the first trophy row, so at least one trophy
		/// report must exist by now. The short DelaySwapState then starts the reveal.
		/// </summary>
		void Leave()
		{
			parentFsm._ScoreHelperFsm = new HuntReportScoreHelperFsm( parentFsm );
			parentFsm._ScoreHelperFsm.SetFirstScrollObject( parentFsm._TrophyScrollItemsList[0].ScrollGo );
			SwapState( new DelaySwapState( new AnimatingInState(), 0.001f ) );
		}
	}
	#endregion
	
	#region Animating In State
	private class AnimatingInState : BaseState
	{
		
		public AnimatingInState() : base()
		{
		}
		
		/// <summary>
		/// On non-web builds the live hunt camera and environment object are switched off, then
		/// both report roots fade in and the trophy reveal begins.
		/// </summary>
		protected override void EnterState()
		{
			if ( LgBaseClass.IsWeb() == false )
			{
				Bbh.HuntModeFsm.GetHuntCamera().enabled = false;
				Bbh.HuntModeFsm.GetHuntEnvironmentGo().SetActive(false);
			}

			AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In );
			AnimationManager.PlayAnimation( parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In );
			SwapState( new ShowTrophyKillsState() );				
		}
	}
	#endregion
	
	#region Show Trophy Kills State
	private class ShowTrophyKillsState : BaseState
	{
		/// <summary>
		/// Starts at -1 so the first ShowAnimal call moves to index 0.
		/// </summary>
		int currentIndex = -1;
		GameObject lastAnimalGo;
		int currentScoreToAdd;
		bool bAnimalKilled;
		public ShowTrophyKillsState() : base()
		{
		}
		
		/// <summary>
		/// Wires the SKIP button and waits 0.5s before showing the first trophy.
		/// </summary>
		protected override void EnterState()
		{
			SetClickHandler( parentFsm._DoneButton, ClickedButton_SkipButton );
			DelayFrameUpdate( 0.5f );

			SetFrameUpdateHandler( ShowAnimal );
		}

		/// <summary>
		/// One step of the loop ShowAnimal → ShowScore → WaitToHideAnimal → ShowAnimal. A killed
		/// trophy takes 0.8 + 0.2 + 1.0 = 2.0s and a missed one 0.5 + 0.2 + 0.8 = 1.5s. Running
		/// past the last row moves on to the critters.
		/// </summary>
		void ShowAnimal()
		{
			currentScoreToAdd = 0;
			currentIndex++;
			if ( currentIndex < parentFsm._TrophyScrollItemsList.Count )
			{
				parentFsm._FloatingScoreLabel.gameObject.SetActive( false );				
				
				ReportScrollItem rsItem = parentFsm._TrophyScrollItemsList[currentIndex];
				rsItem.ScrollGo.SetActive( true );
				rsItem.AnimalGo.SetActive( true );

				float delayToActNextAnimal = 0.5f;
				bAnimalKilled = rsItem.KillReport.WasKilled;
				if ( rsItem.KillReport.WasKilled )
				{
					delayToActNextAnimal = 0.8f;
					currentScoreToAdd = rsItem.KillReport.Score;
					// The title shows the rack size, for example "8pt Rack", and appears only for
					// kills.
					parentFsm._AnimalTitleLabel.text = rsItem.KillReport.RackSize + "pt Rack";
					AnimationManager.PlayAnimation( parentFsm._AnimalTitleLabel.gameObject, BbhGuiAnimBank.Animations.Fade_In_Fast );
				}
				
				// The large center animal is the kill report's own animal object, not the scroll
				// copy made in SetupReports.
				lastAnimalGo = rsItem.KillReport.AnimalFsm.GetAnimalGo();
				AnimalIn( lastAnimalGo );

				DelayFrameUpdate( delayToActNextAnimal );
				SetFrameUpdateHandler( ShowScore );
			}
			else
			{
				SwapState( new ShowCritterKillsState() );
			}
		}

		void ShowScore()
		{
			if ( currentScoreToAdd > 0 )
			{
				// Points are added only for kills; a miss plays the missed label animation
				// instead.
				AddToScore( currentScoreToAdd );
				parentFsm._FloatingScoreLabel.text = LgString.NumberToStringWithCommas( currentScoreToAdd );
				parentFsm._FloatingScoreLabel.gameObject.SetActive( true );
				AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel );	
				Bbh.SoundPlayer.HuntRewardShot();
			}
			else
			{
				AnimationManager.PlayAnimation( parentFsm._MissedLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel );	
			}

			float time = 0.0f;
			if ( lastAnimalGo != null )
			{
				time = 0.2f;
			}
			DelayFrameUpdate( time );
			SetFrameUpdateHandler( WaitToHideAnimal );
		}

		/// <summary>
		/// Only killed animals animate out. Afterward lastAnimalGo is cleared so the SKIP handler
		/// does not touch an animal that has already left.
		/// </summary>
		void WaitToHideAnimal()
		{
			AnimalOut( lastAnimalGo );

			lastAnimalGo = null;
			float time = 0.8f;
			if ( bAnimalKilled )
			{
				time = 1.0f;
			}
			DelayFrameUpdate( time );
			SetFrameUpdateHandler( ShowAnimal );
		}

		void AnimalIn( GameObject go )
		{
			go.SetActive(true);
			go.transform.parent = parentFsm._AnimalSpot.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			if ( bAnimalKilled )
			{
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_In );
			}
			else
			{
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_Missed );
			}
		}

		/// <summary>
		/// A missed animal gets no out animation here, and the title label is faded only when it
		/// was faded in.
		/// </summary>
		void AnimalOut( GameObject go )
		{			
			if ( bAnimalKilled )
			{
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_Out );
				AnimationManager.PlayAnimation( parentFsm._AnimalTitleLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out_Fast );	
			}
		}
		
		#region Button Callbacks
		
		/// <summary>
		/// The _bDoSkip guard ignores repeat clicks. The animal on screen is stopped and parked
		/// 10000 units below the spot, and the state jumps straight to objectives, skipping the
		/// remaining trophies and every critter.
		/// </summary>
		void ClickedButton_SkipButton( GameObject go )
		{
			if ( parentFsm._bDoSkip == false )
			{
				Bbh.SoundPlayer.ButtonClick();
				parentFsm._bDoSkip = true;
				parentFsm._DoneButton.SetActive( false );
				if ( lastAnimalGo != null )
				{
					Animation an = lastAnimalGo.GetComponent<Animation>();
					if ( an != null )
					{
						an.Stop();
					}
					lastAnimalGo.transform.localPosition = new Vector3( 0, -10000.0f, 0.0f );
				}

				SwapState( new ShowObjectivesState() );
			}
		}

		#endregion
	}
	#endregion

	#region Show Critter Kills State
	/// <summary>
	/// Same reveal loop as the trophy state, but over the critter rows. It reads scores from
	/// TotalScore and starts the out animation inside ShowScore.
	/// </summary>
	private class ShowCritterKillsState : BaseState
	{
		int currentIndex = -1;
		GameObject lastAnimalGo;
		int currentScoreToAdd;
		AnimalType currentType;
		bool bAnimalKilled;
		
		public ShowCritterKillsState() : base()
		{
		}
		
		protected override void EnterState()
		{
			SetClickHandler( parentFsm._DoneButton, ClickedButton_SkipButton );
			DelayFrameUpdate( 0.5f );
			
			SetFrameUpdateHandler( ShowAnimal );
		}
		
		void ShowAnimal()
		{
			currentIndex++;
			if ( currentIndex < parentFsm._CritterScrollItemsList.Count )
			{
				parentFsm._FloatingScoreLabel.gameObject.SetActive( false );				
				
				ReportScrollItem rsItem = parentFsm._CritterScrollItemsList[currentIndex];
				rsItem.ScrollGo.SetActive( true );
				rsItem.AnimalGo.SetActive( true );
				
				float delayToActNextAnimal = 0.6f;
				currentScoreToAdd = rsItem.TotalScore;
				
				// A critter row counts as killed when its summed score is above zero, matching the
				// label chosen in SetupReports.
				bAnimalKilled = currentScoreToAdd > 0;
				if ( bAnimalKilled )
				{
					// Plurals are made by appending "s", so 2 squirrels show as "2 Squirrels".
					parentFsm._AnimalTitleLabel.text = rsItem.CritterKillCount + " " + rsItem.KillReport.AnimalInfo.DisplayName + "s";
					AnimationManager.PlayAnimation( parentFsm._AnimalTitleLabel.gameObject, BbhGuiAnimBank.Animations.Fade_In_Fast );
				}
				
				lastAnimalGo = rsItem.KillReport.AnimalFsm.GetAnimalGo();
				// currentType is set here but not read anywhere in this state.
				currentType = rsItem.KillReport.AnimalFsm.GetAnimalInfo().Type;
				// AnimalIn calls SetCritterAnimal, which re-parents and offsets the animal for its
				// species and applies the missed material when no report of the type was killed.
				AnimalIn( lastAnimalGo, rsItem.KillReport );
				
				DelayFrameUpdate( delayToActNextAnimal );
				SetFrameUpdateHandler( ShowScore );
			}
			else
			{
				SwapState( new ShowObjectivesState() );
			}
		}
		
		void ShowScore()
		{
			if ( currentScoreToAdd > 0 )
			{
				AddToScore( currentScoreToAdd );
				parentFsm._FloatingScoreLabel.text = LgString.NumberToStringWithCommas( currentScoreToAdd );
				parentFsm._FloatingScoreLabel.gameObject.SetActive( true );
				AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel );	
				Bbh.SoundPlayer.HuntRewardShot();
			}
			else
			{
				AnimationManager.PlayAnimation( parentFsm._MissedLabel.gameObject, BbhGuiAnimBank.Animations.HuntHudModifyTimeLabel );	
			}
			
			float time = 0.0f;
			if ( lastAnimalGo != null )
			{
				// The out animation starts together with the score, so the next animal follows
				// after 0.2s plus the wait in WaitToHideAnimal.
				AnimalOut( lastAnimalGo );
				lastAnimalGo = null;
				time = 0.2f;
			}
			DelayFrameUpdate( time );
			SetFrameUpdateHandler( WaitToHideAnimal );
		}
		
		void WaitToHideAnimal()
		{
			float time = 0.8f;
			if ( bAnimalKilled )
			{
				time = 1.0f;
			}
			DelayFrameUpdate( time );
			SetFrameUpdateHandler( ShowAnimal );
		}

		void AnimalIn( GameObject go, AnimalKillReport akReport )
		{
			go.SetActive(true);
			go.transform.parent = parentFsm._AnimalSpot.transform;
			SetCritterAnimal( akReport );
			if ( bAnimalKilled )
			{
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_In );
			}
			else
			{
				AnimalHelper ah = go.transform.GetChild(0).GetComponent<AnimalHelper>();
				if ( ah != null )
				{
					ah.UseMissedMaterial( true );
				}
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_Missed );
			}
		}
		
		void AnimalOut( GameObject go )
		{
			if ( bAnimalKilled )
			{
				AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_Animal_Out );
				AnimationManager.PlayAnimation( parentFsm._AnimalTitleLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out_Fast );	
			}
		}
		
		#region Button Callbacks
		
		void ClickedButton_SkipButton( GameObject go )
		{
			if ( parentFsm._bDoSkip == false )
			{
				Bbh.SoundPlayer.ButtonClick();
				parentFsm._bDoSkip = true;
				parentFsm._DoneButton.SetActive( false );
				if ( lastAnimalGo != null )
				{
					Animation an = lastAnimalGo.GetComponent<Animation>();
					if ( an != null )
					{
						an.Stop();
					}
					lastAnimalGo.transform.localPosition = new Vector3( 0, -10000.0f, 0.0f );
				}
				
				SwapState( new ShowObjectivesState() );
			}
		}
		
		#endregion
	}
	#endregion
	
	#region Show Objectives State
	/// <summary>
	/// Shows the three objective rows in sequence. The primary appears 0.8s after entry, the
	/// secondary 1s later and the optional special 1s after that, before the window slides aside.
	/// </summary>
	private class ShowObjectivesState : BaseState
	{
		
		public ShowObjectivesState() : base()
		{
		}
		
		protected override void EnterState()
		{
			parentFsm._CenterAnimalCam.gameObject.SetActive( false );
			parentFsm._DoneButton.SetActive( false );

			//if we are skipping , tally it up
			//addthe score real quick
			if ( parentFsm._bDoSkip == true )
			{
				parentFsm._AnimalTitleLabel.gameObject.SetActive( false );
				parentFsm._FloatingScoreLabel.gameObject.SetActive( false );
				int score = 0;
				for( int i=0; i<Bbh.CurrentHunt.TrophyKillReportList.Count; i++ )
				{
					AnimalKillReport akReport = Bbh.CurrentHunt.TrophyKillReportList[i];
					if ( akReport.WasKilled )
					{
						score += akReport.Score;
					}
				}
				for( int i=0; i<Bbh.CurrentHunt.CritterKillReportList.Count; i++ )
				{
					AnimalKillReport akReport = Bbh.CurrentHunt.CritterKillReportList[i];
					if ( akReport.WasKilled )
					{
						score += akReport.Score;
					}
				}

				AddToScore( score, true );
				for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
				{
					ReportScrollItem rsItem = parentFsm._TrophyScrollItemsList[i];
					rsItem.ScrollGo.SetActive( true );
					rsItem.AnimalGo.SetActive( true );
					// Every row is shown at once, and each center animal is parked 100 units below
					// the spot so none stays in view.
					rsItem.KillReport.AnimalFsm.GetAnimalGo().transform.localPosition = new Vector3( 0, -100.0f, 0.0f );
				}
				for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
				{
					ReportScrollItem rsItem = parentFsm._CritterScrollItemsList[i];
					rsItem.ScrollGo.SetActive( true );
					rsItem.AnimalGo.SetActive( true );
					// Critters are re-parented through SetCritterAnimal first, since a skip may
					// come before they were ever placed.
					SetCritterAnimal( rsItem.KillReport );
					rsItem.KillReport.AnimalFsm.GetAnimalGo().transform.localPosition = new Vector3( 0, -100.0f, 0.0f );
				}
			}

			// The score label is faded only when it is fully opaque, so a label already fading is
			// left alone.
			if ( parentFsm._FloatingScoreLabel.gameObject.activeSelf  &&
				 parentFsm._FloatingScoreLabel.GetComponent<AnimatedAlpha>().alpha == 1.0f )
			{
				AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out_Fast );	
			}
			AnimationManager.PlayAnimation( parentFsm._ObjectiveWindowRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In );
			parentFsm._ObjectiveWindowRoot.GetComponent<AnimatedAlpha>().alpha = 1.0f;

			DelayFrameUpdate( 0.8f );
			SetFrameUpdateHandler( ShowPrimary );
		}
		
		/// <summary>
		/// Adds the tunable "Points_PrimaryObjective" on success, otherwise shows "FAILED" with the
		/// X mark. Either way the floating label pops at the row's height.
		/// </summary>
		void ShowPrimary()
		{
			GameObject markToShow = null;
			if ( Bbh.CurrentHunt.HuntInstanceFsm.IsPrimaryObjectiveComplete() )
			{
				markToShow = LgBaseClass.GameObjectFindChild( parentFsm._PrimaryObjectiveRoot, "CheckMark" );
				int gain = Bbh.GameTunables.GetValue<int>( "Points_PrimaryObjective" );
				AddToScore( gain , false );
				parentFsm._FloatingScoreLabel.text = LgString.NumberToStringWithCommas( gain );
				Bbh.SoundPlayer.HuntRewardShot();
			}
			else
			{
				parentFsm._FloatingScoreLabel.text = "FAILED";
				markToShow = LgBaseClass.GameObjectFindChild( parentFsm._PrimaryObjectiveRoot, "XMark" );
				Bbh.SoundPlayer.Ricochet();
			}
			markToShow.SetActive( true );
			
			parentFsm._FloatingScoreLabel.gameObject.SetActive( true );
			parentFsm._FloatingScoreLabel.transform.position = new Vector3( 0.0f, parentFsm._PrimaryObjectiveRoot.transform.position.y, 0.0f );
			AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel );	

			DelayFrameUpdate( 1.0f );
			SetFrameUpdateHandler( ShowSecondary );
		}

		void ShowSecondary()
		{
			GameObject markToShow = null;
			if ( Bbh.CurrentHunt.HuntInstanceFsm.IsSecondaryObjectiveComplete() )
			{
				markToShow = LgBaseClass.GameObjectFindChild( parentFsm._SecondObjectiveRoot, "CheckMark" );
				int gain = Bbh.GameTunables.GetValue<int>( "Points_SecondaryObjective" );
				AddToScore( gain , false );
				parentFsm._FloatingScoreLabel.text = LgString.NumberToStringWithCommas( gain );
				Bbh.SoundPlayer.HuntRewardShot();
			}
			else
			{
				parentFsm._FloatingScoreLabel.text = "FAILED";
				markToShow = LgBaseClass.GameObjectFindChild( parentFsm._SecondObjectiveRoot, "XMark" );
				Bbh.SoundPlayer.Ricochet();
			}
			markToShow.SetActive( true );
			
			// The label was already activated by ShowPrimary, so only its position and animation
			// change here.
			parentFsm._FloatingScoreLabel.transform.position = new Vector3( 0.0f, parentFsm._SecondObjectiveRoot.transform.position.y, 0.0f );
			AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel );	

			DelayFrameUpdate( 1.0f );
			SetFrameUpdateHandler( ShowSpecial );
		}

		/// <summary>
		/// Runs the special row only when SetupReports activated it. It broadcasts the special
		/// animal result with the first special report's type and health values, then scores the
		/// row like the others.
		/// </summary>
		void ShowSpecial()
		{
			AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out_Fast );				
			
			if ( parentFsm._SpecialObjectiveRoot.activeSelf )
			{
				//show special report
				bool bKilledSpecial = false;
				// bSpawnedOne is only set together with bKilledSpecial, so the broadcast's spawned
				// flag equals the killed flag.
				bool bSpawnedOne = false;
				for( int i=0; i<Bbh.CurrentHunt.SpecialKillReportList.Count; i++ )
				{
					//only one of these
					if ( Bbh.CurrentHunt.SpecialKillReportList[i].WasKilled )
					{
						bKilledSpecial = true;
						bSpawnedOne = true;
						break;
					}
				}
				BroadcastMessage( BbhFsmMessages.HuntResults.SpecialAnimalResult.Create( Bbh.CurrentHunt.HuntInfo, // UInt32 huntUid,
                                                                                         Bbh.CurrentHunt.SpecialKillReportList[0].AnimalInfo.Type,//specialAnimalType,
                                                                                         bSpawnedOne,//bSpawned, 
                                                                                         Bbh.CurrentHunt.SpecialKillReportList[0].HealthRemaining,//healthLost, 
                                                                                         Bbh.CurrentHunt.SpecialKillReportList[0].HealthTotal ) );//healthTotal )                

				GameObject markToShow = null;
				if ( bKilledSpecial )
				{
					markToShow = LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "CheckMark" );
					int gain = Bbh.GameTunables.GetValue<int>( "Points_SpecialObjective" );
					AddToScore( gain , false );
					parentFsm._FloatingScoreLabel.text = LgString.NumberToStringWithCommas( gain );
					Bbh.SoundPlayer.HuntRewardShot();
				}
				else
				{
					parentFsm._FloatingScoreLabel.text = "FAILED";
					markToShow = LgBaseClass.GameObjectFindChild( parentFsm._SpecialObjectiveRoot, "XMark" );
					Bbh.SoundPlayer.Ricochet();
				}
				markToShow.SetActive( true );
				
				parentFsm._FloatingScoreLabel.transform.position = new Vector3( 0.0f, parentFsm._SpecialObjectiveRoot.transform.position.y, 0.0f );
				AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.HuntReport_CenterScoreLabel );	
				
				DelayFrameUpdate( 1.0f );
				SetFrameUpdateHandler( MoveToSide );
			}
			else
			{			
				DelayFrameUpdate( 0.0f );
				SetFrameUpdateHandler( MoveToSide );
			}
		}
		
		/// <summary>
		/// Runs every frame, easing the window's position toward _ObjectiveWindowTargetPos and its
		/// scale toward 1 by deltaTime × 10 of the remaining gap. At 60 fps that closes a sixth per
		/// frame, so a 0.5 scale gap drops below 0.01 after about 22 frames.
		/// </summary>
		void MoveToSide()
		{
			DelayFrameUpdate( 0.0f );
			// The window is re-parented only on the first pass, so later frames ease in the target
			// root's local space.
			if ( parentFsm._ObjectiveWindowRoot.transform.parent != parentFsm._ObjectiveTargetRoot.transform )
			{
				parentFsm._ObjectiveWindowRoot.transform.parent = parentFsm._ObjectiveTargetRoot.transform;
			}

			Vector3 posDif = parentFsm._ObjectiveWindowRoot.transform.localPosition;
			parentFsm._ObjectiveWindowRoot.transform.localPosition = posDif + ( parentFsm._ObjectiveWindowTargetPos - posDif ) * Time.deltaTime * 10.0f;

			float scale = parentFsm._ObjectiveWindowRoot.transform.localScale.x;
			scale += ( 1.0f - scale ) * ( Time.deltaTime * 10.0f );
			parentFsm._ObjectiveWindowRoot.transform.localScale = new Vector3( scale, scale, scale );

			// Only the scale is tested for convergence; the position is snapped by
			// SetFinal_ObjectiveWindowLoc when the scale gets within 0.01 of 1.
			if ( ( scale - 1.0f ) < 0.01f && ( scale - 1.0f ) > -0.01f )
			{
				SetFinal_ObjectiveWindowLoc();
				SetFrameUpdateHandler( Leave );
			}
		}
		
		void Leave()
		{
			if ( parentFsm._FloatingScoreLabel.GetComponent<AnimatedAlpha>().alpha == 1.0f )
			{
				AnimationManager.PlayAnimation( parentFsm._FloatingScoreLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out_Fast );	
			}	
			// Safari hunts store the score under the current safari hunt index, advance that
			// index, save and go straight to idle, skipping bullets and rewards.
			if ( Bbh.HuntModeFsm.IsSafari() )
			{
				Bbh.CurrentPlayer.SafariProgress.SetGameScore( parentFsm._ScoreHelperFsm._TargetTotalScore, Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex );
				Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex++;
				Bbh.Server.SaveGame();
				SwapState( new IdleState() );
			}
			else
			{
				SwapState( new ShowBulletsEarnedState() );
			}
		}
	}
	#endregion
	
	#region Show Bullets Earned State
	/// <summary>
	/// Turns the final score into reward bullets, records star completions and, when bullets were
	/// earned, animates the stars to the center and swaps each star for a bullet.
	/// </summary>
	private class ShowBulletsEarnedState : BaseState
	{
		Vector3 _OriginalStarRootPos;
		int bulletsShown;

		public ShowBulletsEarnedState() : base()
		{
		}
		
		protected override void EnterState()
		{
			// World position saved so the stars can be put back after they were pulled to the
			// center.
			_OriginalStarRootPos = parentFsm._Star_Root.transform.position;
			
			// The score helper's target becomes the hunt's official total here, and the reward and
			// idle states read it from then on.
			Bbh.CurrentHunt.TotalScore = parentFsm._ScoreHelperFsm._TargetTotalScore;

			GiveBullets( Bbh.CurrentHunt.HuntInfo.GetStarCountForScore( Bbh.CurrentHunt.TotalScore ) );

			// The thresholds are checked independently, so a score that meets the three-star mark
			// records the one-star and two-star completions as well.
			if ( Bbh.CurrentHunt.TotalScore >= Bbh.CurrentHunt.HuntInfo.OneStarScore )
			{
				Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_1Star( Bbh.CurrentHunt.HuntInfo.UniqueId );
			}
			if ( Bbh.CurrentHunt.TotalScore >= Bbh.CurrentHunt.HuntInfo.TwoStarScore )
			{
				Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_2Star( Bbh.CurrentHunt.HuntInfo.UniqueId );
			}
			if ( Bbh.CurrentHunt.TotalScore >= Bbh.CurrentHunt.HuntInfo.ThreeStarScore )
			{
				Bbh.CurrentPlayer.HuntProgress.RecordCompletedHunt_3Star( Bbh.CurrentHunt.HuntInfo.UniqueId );
			}
			
			parentFsm.killedMonsterBuck = Bbh.CurrentHunt.bKilledMonster;
			if ( Bbh.CurrentHunt.bKilledMonster == true )
			{
				// Killing the monster guarantees at least one bullet even when the score earned no
				// stars.
				Bbh.CurrentHunt.RewardBullets = Mathf.Max( Bbh.CurrentHunt.RewardBullets, 1 );
			}

			if ( Bbh.CurrentHunt.RewardBullets > 0 )
			{
				//hide non-requireds for now
				parentFsm._StarReqLabel.gameObject.SetActive( false );

				SetFrameUpdateHandler( MoveStarsCenter );
			}
			else
			{
				SwapState( new ShowRewardState() );
			}
		}
		
		/// <summary>
		/// Runs every frame, easing the star root's world position toward the main root and its
		/// scale toward 2 by deltaTime × 10. It stops once the two positions are within 0.001; the
		/// scale is not snapped.
		/// </summary>
		void MoveStarsCenter()
		{
			Vector3 posDif = parentFsm._Star_Root.transform.position;
			parentFsm._Star_Root.transform.position = ( parentFsm._MainRoot.transform.position - posDif ) * ( Time.deltaTime * 10.0f ) + posDif;
			
			float scale = parentFsm._Star_Root.transform.localScale.x;
			float scaleDif = scale + ( 2.0f - scale ) * ( Time.deltaTime * 10.0f );
			parentFsm._Star_Root.transform.localScale = new Vector3( scaleDif, scaleDif, scaleDif );

			if ( Vector3.Distance( parentFsm._MainRoot.transform.position, parentFsm._Star_Root.transform.position ) < 0.001f )
			{
				DelayFrameUpdate( 0.25f );
				SetFrameUpdateHandler( ShowBullets );
			}
		}
		
		/// <summary>
		/// Shows one bullet per call, every 0.5s, placing bullet n on star n and hiding that star
		/// so the bullet appears to replace it. Bullets past the third reach the default branch's
		/// assert. Once all are shown, the stars are restored to their saved place.
		/// </summary>
		void ShowBullets()
		{
			DelayFrameUpdate( 0.5f );
			if ( bulletsShown < Bbh.CurrentHunt.RewardBullets )
			{
				bulletsShown++;
				GameObject obj = parentFsm._BulletPool.UseElement();
				obj.name = "Bullet_" + bulletsShown;

				//set it at the correct spot
				GameObject star = null;
				switch( bulletsShown )
				{
				case 1:
				{
					star = parentFsm._Star1Go;
					break;
				}
				case 2:
				{
					star = parentFsm._Star2Go;
					break;
				}
				case 3:
				{
					star = parentFsm._Star3Go;
					break;
				}
				default:
				{
					LgBaseClass.DebugAssert( false, "Add support for this bullet shown: " + bulletsShown, LgDebugChannel.Bbh );
					break;
				}
				}
				
				obj.transform.position = star.transform.position;
				
				parentFsm._BulletGoList.Add( obj );
				star.SetActive( false );

				Bbh.SoundPlayer.ChamberRound();
			}
			else
			{
				//lets put them back to orignal poses
				parentFsm._Star_Root.SetActive( false );
				parentFsm._Star_Root.transform.position = _OriginalStarRootPos;
				parentFsm._Star_Root.transform.localScale = Vector3.one;
				
				//show non-requireds
				parentFsm._StarReqLabel.gameObject.SetActive( true );
				parentFsm._Star1Go.SetActive( true );
				parentFsm._Star2Go.SetActive( true );
				parentFsm._Star3Go.SetActive( true );

				DelayFrameUpdate( 0.2f );

				SetFrameUpdateHandler( Done );
			}
		}
		
		void Done()
		{
			SwapState( new ShowRewardState() );
		}		
	}
	#endregion
	
	#region Show Reward State
	/// <summary>
	/// Records best score and experience, updates leaderboards and messages, then fades the report
	/// out and opens the reward screen after a delay. When that screen closes, it fades the report
	/// back in and goes idle.
	/// </summary>
	private class ShowRewardState : BaseState
	{
		float newBestDelay;
		bool bOpenRewardPopup;
		bool bIsNewBest;

		float delayToOpenReward = 0.5f;

		float firstBulletLocation = -150;

		public ShowRewardState() : base()
		{
		}
		
		protected override void EnterState()
		{
			// The first bullet's x offset centers the row, since each bullet sits 150 further
			// right: 1 bullet lands at 0, 2 at -75 and 75, 3 at -150, 0 and 150. Other counts keep
			// the default of -150.
			switch( Bbh.CurrentHunt.RewardBullets )
			{
			case 1:
			{
				firstBulletLocation = 0;
				break;
			}
			case 2:
			{
				firstBulletLocation = -75;
				break;
			}
			case 3:
			{
				firstBulletLocation = -150;
				break;
			}
			}

			// UpdateScoreForHunt reports whether this total beat the stored best, and that result
			// drives the toast, the leaderboards and the label chosen in Leave.
			bIsNewBest = Bbh.CurrentPlayer.HuntProgress.BestScores.UpdateScoreForHunt( Bbh.CurrentHunt.HuntInfo.UniqueId, Bbh.CurrentHunt.TotalScore );
			if ( bIsNewBest )
			{
				newBestDelay = 1.0f;

				// Leaderboards are updated only for hunts that must be beaten, with the hunt's
				// score and the area's cumulative best scores.
				if ( Bbh.CurrentHunt.HuntInfo.MustBeatPrimary )
				{
					int cumulativeScore = Bbh.CurrentPlayer.HuntProgress.BestScores.GetCumulativeScoreForArea( Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId );
					Bbh.Leaderboards.UpdateScoreForLeaderboard( Bbh.CurrentHunt.HuntInfo.UniqueId, Bbh.CurrentHunt.TotalScore );
					Bbh.Leaderboards.UpdateScoreForLeaderboard( Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId, cumulativeScore );
				}

				//you beat a high score
				BroadcastMessage( BbhFsmMessages.Toast.ShowToast.Create( Bbh.Strings.Lookup( "TOAST_HIGHSCORE" ) + " " + LgString.NumberToStringWithCommas( Bbh.CurrentHunt.TotalScore ) ) );
			}

			Bbh.CurrentPlayer.Metrics.UpdateHuntRecords();
			Bbh.CurrentPlayer.Metrics.UpdateStars();

			// One-star completion was already recorded in ShowBulletsEarnedState when the score
			// met the threshold, so this message appears only for a must-beat hunt still below one
			// star.
			if ( Bbh.CurrentHunt.HuntInfo.MustBeatPrimary == true  &&  Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt( Bbh.CurrentHunt.HuntInfo.UniqueId ) == false )
			{
				Bbh.CharacterMessages.AddMessage( Bbh.Strings.Lookup( "TITLE_RANGERSARAH" ),//title,
				                                  Bbh.Strings.Lookup( "ST_RANGERSARAH_BEATP1" ) + "[FFFF66]" + Bbh.CurrentHunt.HuntInfo.DisplayName + "[-]" + Bbh.Strings.Lookup( "ST_RANGERSARAH_BEATP2" ),//msg,
				                                  CharacterType.Ranger01,//charType,					                                  
				                                  -1.0f );//delayToShow = -1.0f)
			}

		    // The map position moves to this hunt unless it is a must-beat hunt that has not
		    // reached one star.
		    if (Bbh.CurrentHunt.HuntInfo.MustBeatPrimary == true && Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(Bbh.CurrentHunt.HuntInfo.UniqueId) == true)
		    {
		         Bbh.CurrentPlayer.Previous_MapPositionHuntUid = Bbh.CurrentHunt.HuntInfo.UniqueId;
		    }
		    else if (Bbh.CurrentHunt.HuntInfo.MustBeatPrimary == false)
		    {
		         Bbh.CurrentPlayer.Previous_MapPositionHuntUid = Bbh.CurrentHunt.HuntInfo.UniqueId;
		    }
			
			// Experience is granted only when the player stayed to the end of the hunt.
			if ( Bbh.CurrentHunt.bDidLeaveHuntEarly == false )
			{
				ExperienceData.Source xpSource = ExperienceData.GetXpForHunt( Bbh.CurrentHunt.HuntInfo.Location );
				Bbh.CurrentPlayer.LevelInfo.GiveExperience( xpSource );
			}
			
			if ( Bbh.CurrentHunt.RewardBullets > 0 )
			{
				// The popup waits 0.5s, or 1.5s when the 1.0s new-best delay applies.
				delayToOpenReward += newBestDelay;

				bOpenRewardPopup = true;
				AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true );
				AnimationManager.PlayAnimation( parentFsm._ScrollAnimalsContainer, BbhGuiAnimBank.Animations.Slide_Bottom_Out );
			}
			else
			{
				//don't think we can get here, but w/e
				SwapState( new DelaySwapState( new IdleState(), 0.01f ) );
			}
		}
		
		/// <summary>
		/// Runs every frame while the reward popup is pending or open, applying the hide flag,
		/// easing the bullets and counting down to the popup.
		/// </summary>
		protected override void FrameUpdate()
		{
			parentFsm._Bullets_Panel.SetActive( !parentFsm.bHideBulletsEarned );
			MoveBulletsDown();

			OpenRewardPopup();
		}
		
		void MoveBulletsDown()
		{
			for( int i=0; i<parentFsm._BulletGoList.Count; i++ )
			{
				Vector3 curPos = parentFsm._BulletGoList[i].transform.localPosition;
				// Bullet i eases toward (first + i × 150, -350) by deltaTime × 10 of the gap each
				// frame.
				Vector3 targetPos = new Vector3( firstBulletLocation + ( i * 150 ), -350.0f, 0 );
				parentFsm._BulletGoList[i].transform.localPosition = ( targetPos - curPos ) * Time.deltaTime * 10.0f + curPos;
			}
		}
		
		/// <summary>
		/// Only the reward screen's close leads on; other screens closing are ignored.
		/// </summary>
		void DoneHandler( BbhFsmMessages.Gui.ScreenClosed m )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhHuntRewardScreenFsm>() )
			{
				Leave();
			}
		}
		void Leave()
		{
            // A watched ad suppresses IdleState's gated popups for the rest of this report.
            if (Bbh.CurrentHunt.bHaveWatchedAd)
            {
              parentFsm.bCanShowPostResultPopup = false;  
            }                

			AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, true );
			AnimationManager.PlayAnimation( parentFsm._ScrollAnimalsContainer, BbhGuiAnimBank.Animations.Slide_Bottom_In );
			
			SwapState( new DelaySwapState( new IdleState(), 0.01f ) );

			RefreshAnchors();

			if ( bIsNewBest )
			{
				parentFsm._NewBestLabel.gameObject.SetActive( true );
			}
			else
			{
				parentFsm._BestScoreLabel.gameObject.SetActive( true );
				int bestScore = Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt( Bbh.CurrentHunt.HuntInfo.UniqueId );
				parentFsm._BestScoreLabel.text = "Best Score: " + LgString.NumberToStringWithCommas( bestScore );
			}
		}

		/// <summary>
		/// Counts delayToOpenReward down by frame time. When it drops below zero, creates the
		/// reward screen once and only then listens for its close.
		/// </summary>
		void OpenRewardPopup()
		{
			if ( bOpenRewardPopup )
			{
				delayToOpenReward -= Time.deltaTime;
				if ( delayToOpenReward < 0.0f )
				{
					bOpenRewardPopup = false;
					
					BbhHuntRewardScreenFsm.Create(null);
					AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( DoneHandler );
				}
			}
		}
	}
	#endregion
	
	#region Idle State
	/// <summary>
	/// Final resting state, re-entered after every follow-up popup. Each entry walks the popup
	/// checks in priority order, and only when none fires does it show the interactive layout.
	/// </summary>
	private class IdleState : BaseState
	{
		GameObject _CurrentHoverAnimalGo;

		float _HoverDelay;
		GameObject _CurrentHoverReport;
		GameObject _TargetHoverReport;

		bool bBlockInteraction;
		
		public IdleState() : base()
		{
		}
		
		/// <summary>
		/// The first matching check wins. Most checks are gated on bCanShowPostResultPopup, which
		/// each branch clears, so at most one of those gated popups runs per report.
		/// </summary>
		protected override void EnterState()
		{
			if ( Bbh.HuntModeFsm.IsSafari() )
			{
				parentFsm.bCanShowPostResultPopup = false;
			}

			// The share prompt requires social sharing enabled, a monster kill in this report, no
			// earlier posted story and "monster" not in the disabled share stories.
			if ( parentFsm.bCanShowPostResultPopup  &&
			     Bbh.bFacebookEnabled == true  &&
				 parentFsm.killedMonsterBuck == true  &&
				 Bbh.CurrentPlayer.PostedMonsterBuckStory == false &&
				 Bbh.DisabledShareStories.Contains("monster") == false )
			{
				parentFsm.bCanShowPostResultPopup = false;
				SwapState( new ShowFacebookStoryState() );
			}
			else if ( parentFsm.bCanShowPostResultPopup  &&  ReadyFor_DiscountOffer() )
			{
				parentFsm.bCanShowPostResultPopup = false;
				SwapState( new ShowDiscountOfferState() );
			}
			else if ( parentFsm.bCanShowPostResultPopup  &&  ReadyFor_LocalNotifications() )
			{
				parentFsm.bCanShowPostResultPopup = false;
				SwapState( new ShowAskLocalNotificationsState() );
			}
			else if ( parentFsm.bCanShowPostResultPopup  &&  ReadyFor_AskForEmail() )
			{
				parentFsm.bCanShowPostResultPopup = false;
				SwapState( new ShowAskForEmailState() );
			}
			else if ( parentFsm.bCanShowPostResultPopup  &&  ReadyFor_ManditoryAd() )
			{
				// Here the flag is cleared only when the interstitial request answers, after which
				// ShowManditoryAdState runs whether or not an ad was found.
				AddMessageHandler<MW.InterstitialRequestResponse>( CheckInterstitialHandler );
				ILgFyberManager.FyberManager.InterstitialAdRequest( parentFsm.InstanceId );
			}
			else if ( parentFsm.bCanShowPostResultPopup  &&  ReadyFor_ItemOffer() )
			{
				parentFsm.bCanShowPostResultPopup = false;
				SwapState( new ShowItemOfferState() );
			}
			else if ( ReadyFor_AppReview() )
			{
				SwapState( new ShowRateApplicationState() );
			}
			else
			{
				// Counts each arrival at the final layout, including returns from popups. After 7
				// such arrivals, on iOS or Android with at least 3 logins or more than 15 hunts,
				// the review prompt comes up.
				Bbh.CurrentPlayer.Metrics.NumberOfHuntsPlayedUntilNextRateAppNotification++;
				parentFsm._Scrollview.transform.parent.gameObject.SetActive( true );
				CheckCanScroll();
				
				parentFsm._AnimalSpot.transform.localPosition = new Vector3( 0, 1, 0 );
				
				RefreshAnchors();
				
				parentFsm._Star_Root.SetActive( !Bbh.HuntModeFsm.IsSafari() );
				parentFsm._CenterAnimalCam.gameObject.SetActive( true );
				
				parentFsm._ReplayButton.SetActive( !Bbh.HuntModeFsm.IsSafari() );
				// Scale is set to zero before ScaleUp_Fast so the button grows in from nothing.
				parentFsm._ReplayButton.transform.localScale = Vector3.zero;
				AnimationManager.PlayAnimation( parentFsm._ReplayButton, BbhGuiAnimBank.Animations.ScaleUp_Fast );
				SetClickHandler( parentFsm._ReplayButton, ClickedButton_Replay );
			
				LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Color" ).GetComponent<UISprite>().color = parentFsm._DoneButtonColor_Bg;
				LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Glow" ).GetComponent<UISprite>().color = parentFsm._DoneButtonColor_Glow;
				LgBaseClass.GameObjectFindChild( parentFsm._DoneButton, "Label" ).GetComponent<UILabel>().text = Bbh.Strings.Lookup( "POPUPS_DONE" );
				parentFsm._DoneButton.SetActive( true );
				parentFsm._DoneButton.transform.localScale = Vector3.zero;
				AnimationManager.PlayAnimation( parentFsm._DoneButton, BbhGuiAnimBank.Animations.ScaleUp_Fast );
				SetClickHandler( parentFsm._DoneButton, ClickedButton_DoneButton );
				
				// Hover and press go to the same handler, so touch presses pick a row just as
				// mouse hover does.
				for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
				{
					SetHoverHandler( parentFsm._TrophyScrollItemsList[i].ScrollGo, HoverButton_TrophyAnimal );
					SetPressHandler( parentFsm._TrophyScrollItemsList[i].ScrollGo, HoverButton_TrophyAnimal );
				}
				
				for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
				{
					SetHoverHandler( parentFsm._CritterScrollItemsList[i].ScrollGo, HoverButton_CritterAnimal );
					SetPressHandler( parentFsm._CritterScrollItemsList[i].ScrollGo, HoverButton_CritterAnimal );
				}
			
			}
		}

		/// <summary>
		/// A failed request is counted in the player's metrics before moving on to the ad state
		/// anyway.
		/// </summary>
		private void CheckInterstitialHandler( MW.InterstitialRequestResponse obj )
		{
			if ( obj.Success == false )
			{
				Bbh.CurrentPlayer.Metrics.TotalFyberInterstitialsNA++;
				MetricsManager.UserMetrics_Set( "TotalFyberInterstitialsNA", Bbh.CurrentPlayer.Metrics.TotalFyberInterstitialsNA );
			}

			parentFsm.bCanShowPostResultPopup = false;
			SwapState( new ShowManditoryAdState() );
		}
		
		#region Button Callbacks
		void ClickedButton_Replay( GameObject go )
		{
			go.SetActive( false );
			Bbh.SoundPlayer.ButtonClick();
			SwapState( new SetupReplayState() );
		}

		protected override void FrameUpdate()
		{
			HoverUpdate();
		}

		/// <summary>
		/// From the fifth hunt on, offered only while its shown counter is still below 1.
		/// </summary>
		bool ReadyFor_DiscountOffer()
		{
			bool bReady = false;

			if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 4 )
			{
				//haven't been shown
				if ( Bbh.PlayerProgression.GetCountFor_DiscountOffer() < 1 )
				{
					bReady = true;
				}
			}

			return bReady;
		}

		/// <summary>
		/// iOS only: after more than 7 hunts or any monster buck kill, for players without
		/// notifications who have not yet been asked.
		/// </summary>
		bool ReadyFor_LocalNotifications()
		{
			bool bReady = false;

			if ( LgBaseClass.IsIos() )
			{
				if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 7  ||  Bbh.CurrentPlayer.Metrics.TotalNumberMonsterBucksKilled > 0)
				{
					//haven't been shown
					if ( Bbh.CurrentPlayer.LocalNotificationsEnabled  == false )
					{
						if ( Bbh.PlayerProgression.GetCountFor_AskForLocalNotifications() < 1 )
						{
							bReady = true;
						}
					}
				}
			}

			return bReady;
		}

		/// <summary>
		/// After more than 10 hunts, only for players who have not entered an email, are still
		/// allowed to be asked and have a shown count below 1.
		/// </summary>
		bool ReadyFor_AskForEmail()
		{
			bool bReady = false;

			//has played more than 10 hunts
			if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 10 )
			{
				//has not entered an email yet
				if ( Bbh.CurrentPlayer.playerEnteredEmail == false )
				{
					//has not been asked yet
					if ( Bbh.CurrentPlayer.bCanAskForEmail == true )
					{
						if ( Bbh.PlayerProgression.GetCountFor_AskForEmail() < 1 )
						{
							bReady = true;
						}
					}
				}
			}

			return bReady;
		}

		/// <summary>
		/// Mobile builds need the "EnableManditoryAds" tunable, more than 5 hunts and no purchases,
		/// then a RandomInt(0, 10) roll below "PercentChance_MaditoryAd", which defaults to 2.
		/// Other builds also require the test ad segment or "Default5", a non-editor run and an ad
		/// ready to show, with a default threshold of 8.
		/// </summary>
		bool ReadyFor_ManditoryAd()
		{
			bool bReady = false;

			if ( LgBaseClass.IsMobile() )
			{
				if ( Bbh.GameTunables.GetValue<bool>( "EnableManditoryAds", false ) == true )
				{
					if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 5 )
					{
						if ( Bbh.CurrentPlayer.Metrics.HasPurchasedAnything == false )
						{
							bool bPlayingTestSegment = false;

							if ( bPlayingTestSegment == false )
							{
								bPlayingTestSegment = true;
							}

							if ( bPlayingTestSegment )
							{
								if ( LgRandom.RandomInt( 0, 10 ) < Bbh.GameTunables.TryGetValue<int>( "PercentChance_MaditoryAd", 2 ) )
								{
									bReady = true;
								}
							}
						}
					}
				}
			}
			else
			{
				if ( Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_TestAds  ||  Bbh.CurrentPlayer.Segment == "Default5")
				{
					if ( Bbh.GameTunables.GetValue<bool>( "EnableManditoryAds", false ) == true )
					{
						//we need mediabrix for this obviously
						if ( LgBaseClass.IsEditor() == false )
						{
							if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 5 )
							{
								if ( Bbh.CurrentPlayer.Metrics.HasPurchasedAnything == false )
								{
									if ( Bbh.Mediabrix != null  &&  Bbh.Mediabrix.HasAdToShow == true )
									{
										if ( LgRandom.RandomInt( 0, 10 ) < Bbh.GameTunables.TryGetValue<int>( "PercentChance_MaditoryAd", 8 ) )
										{
											bReady = true;
										}
									}
									else
									{
										if ( Bbh.bHaveReported_CantWatchAds == false )
										{
											Bbh.bHaveReported_CantWatchAds = true;
										}
									}
								}
							}
						}
					}
				}
			}

			return bReady;
		}

		/// <summary>
		/// Only before the player has ever rated, on iOS or Android. It needs at least 3 logins or
		/// more than 15 hunts, and at least 7 hunts since the last prompt.
		/// </summary>
		bool ReadyFor_AppReview()
		{
			bool bReady = false;

			//if not timer, lets do this
			if( Bbh.PlayerProgression.HasEverHappened( BbhPlayerProgressionFsm.OneTimeEvent.HasPlayerEverRatedApplication ) == false )
			{
				if ( LgBaseClass.IsIos()  ||  LgBaseClass.IsAndroid() )
				{
					bool bPastTimeOut = false;

					if ( Bbh.CurrentPlayer.Metrics.NumberOfLoginsIntoGame >= 3  ||
						 Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 15 )
					{
						bPastTimeOut = true;
					}

					if ( Bbh.CurrentPlayer.Metrics.NumberOfHuntsPlayedUntilNextRateAppNotification >= 7 &&
				         bPastTimeOut )
					{
						bReady = true;
					}
				}
			}

			return bReady;
		}

		/// <summary>
		/// From the fourth hunt on, offered only while its shown counter is still below 1.
		/// </summary>
		bool ReadyFor_ItemOffer()
		{
			bool bReady = false;
			if ( Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 3 )
			{
				//haven't been shown
				if ( Bbh.PlayerProgression.GetCountFor_ItemOffer() < 1 )
				{
					bReady = true;
				}
			}
			return bReady;
		}

		
		/// <summary>
		/// Checks the hover target every 0.1s rather than every frame. On a change, the previous
		/// row's highlight, stat window and center animal go back down, and then the new row's are
		/// brought up.
		/// </summary>
		void HoverUpdate()
		{
			_HoverDelay += Time.deltaTime;
			if ( _HoverDelay > 0.1f )
			{
				_HoverDelay = 0.0f;

				if ( _CurrentHoverReport != _TargetHoverReport )
				{
					//if the cur hover animal isnt null, scale it back down
					if ( _CurrentHoverReport != null )
					{
						for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
						{
							ReportScrollItem rsItem = parentFsm._TrophyScrollItemsList[i];
							if ( _CurrentHoverReport == rsItem.ScrollGo )
							{
								LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "Highlight" ).GetComponent<AnimatedAlpha>().alpha = 0.0f;
								AnimationManager.PlayAnimation( parentFsm._TrophyStatWindow_Root, BbhGuiAnimBank.Animations.ScaleDown_Fast );
								AnimationManager.PlayAnimation( parentFsm._TrophyScrollItemsList[i].KillReport.AnimalFsm.GetAnimalGo(), BbhAnimalAnimBank.Animations.HuntReport_MoveDown_Fast );
								break;
							}
						}
						for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
						{
							ReportScrollItem rsItem = parentFsm._CritterScrollItemsList[i];
							if ( _CurrentHoverReport == rsItem.ScrollGo )
							{
								LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "Highlight" ).GetComponent<AnimatedAlpha>().alpha = 0.0f;
								AnimationManager.PlayAnimation( parentFsm._CritterStatWindow_Root, BbhGuiAnimBank.Animations.ScaleDown_Fast );
								AnimationManager.PlayAnimation( parentFsm._CritterScrollItemsList[i].KillReport.AnimalFsm.GetAnimalGo(), BbhAnimalAnimBank.Animations.HuntReport_MoveDown_Fast );
								break;
							}
						}
					}
					else
					{
						//new one, rectify, move everyone back
						for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
						{
							GameObject go = parentFsm._TrophyScrollItemsList[i].KillReport.AnimalFsm.GetAnimalGo();
							if ( go.GetComponent<Animation>() != null )
							{
								go.GetComponent<Animation>().Stop();
							}
							go.transform.localPosition = new Vector3( 0.0f, -10000.0f, 0.0f );
						}
						for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
						{
							GameObject go = parentFsm._CritterScrollItemsList[i].KillReport.AnimalFsm.GetAnimalGo();
							if ( go.GetComponent<Animation>() != null )
							{
								go.GetComponent<Animation>().Stop();
							}
							go.transform.localPosition = new Vector3( 0.0f, -10000.0f, 0.0f );
						}	
					}
							
					//make the new one , if not null, scale it up
					_CurrentHoverReport = _TargetHoverReport;
					if ( _CurrentHoverReport != null )
					{
							
							for( int i=0; i<parentFsm._TrophyScrollItemsList.Count; i++ )
							{
								ReportScrollItem rsItem = parentFsm._TrophyScrollItemsList[i];
								if ( _CurrentHoverReport == rsItem.ScrollGo )
								{
									LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "Highlight" ).GetComponent<AnimatedAlpha>().alpha = 1.0f;
									PopulateTrophyStatsLabel( rsItem.KillReport );
									
									parentFsm._TrophyStatWindow_Root.SetActive( true );
									AnimationManager.PlayAnimation( parentFsm._TrophyStatWindow_Root, BbhGuiAnimBank.Animations.ScaleUp_Fast );
									GameObject go = rsItem.KillReport.AnimalFsm.GetAnimalGo();
									go.SetActive( true );
									go.transform.parent = parentFsm._AnimalSpot.transform;
									// The animal starts 2000 units below the spot and MoveUp_Fast
									// brings it into view.
									go.transform.localPosition = new Vector3( 0, -2000.0f, 0.0f );
									go.transform.localRotation = Quaternion.identity;
									go.transform.localScale = Vector3.one;
									AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_MoveUp_Fast );
									break;
								}
							}
						for( int i=0; i<parentFsm._CritterScrollItemsList.Count; i++ )
						{
							ReportScrollItem rsItem = parentFsm._CritterScrollItemsList[i];
							if ( _CurrentHoverReport == rsItem.ScrollGo )
							{
								LgBaseClass.GameObjectFindChild( rsItem.ScrollGo, "Highlight" ).GetComponent<AnimatedAlpha>().alpha = 1.0f;
								
								PopulateCritterStatsLabel(rsItem);								
								parentFsm._CritterStatWindow_Root.SetActive( true );
								AnimationManager.PlayAnimation( parentFsm._CritterStatWindow_Root, BbhGuiAnimBank.Animations.ScaleUp_Fast );
								GameObject go = rsItem.KillReport.AnimalFsm.GetAnimalGo();
								go.SetActive( true );
								go.transform.parent = parentFsm._AnimalSpot.transform;
								go.transform.localPosition = new Vector3( 0, -2000.0f, 0.0f );
								go.transform.localRotation = Quaternion.identity;
								go.transform.localScale = Vector3.one;
								AnimationManager.PlayAnimation( go, BbhAnimalAnimBank.Animations.HuntReport_MoveUp_Fast );
								break;
							}
						}
						

					}
				}
			}
		}

		/// <summary>
		/// bBlockInteraction ignores extra clicks. One click broadcasts the hunt result, starts the
		/// board transition and leaves through AnimatingOutState after 0.5s.
		/// </summary>
		void ClickedButton_DoneButton( GameObject go )
		{
			if ( bBlockInteraction == false  )
			{
				BroadcastMessage( BbhFsmMessages.HuntResults.HuntResultCompleted.Create( 
					Bbh.CurrentHunt.HuntInfo,         // Bbh.HuntDefinitions.HuntInformation hunt,
                    Bbh.CurrentHunt.TotalScore,       // Int32 score,
					Bbh.CurrentHunt.bPrimaryObjectiveComplete, // bool primaryWasCompleted,
                    Bbh.CurrentHunt.CashRewarded,     // Int32 goldAmt,
                    Bbh.CurrentHunt.JugsRewarded ) ); // Int32 huntPointsAmt
				
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation( LgBaseClass.GameObjectFindChild( go, "Flash" ), BbhGuiAnimBank.Animations.Fade_Out );
				bBlockInteraction = true;
				Bbh.BoardTransition.ShowBoardTransition( true, string.Empty);
				SwapState( new DelaySwapState( new AnimatingOutState(), 0.5f ) );
			}
		}
		
		/// <summary>
		/// Leaving any row clears the target, so the final target depends on the order in which
		/// enter and exit events arrive.
		/// </summary>
		void HoverButton_TrophyAnimal( GameObject go, bool hover )
		{
			if ( hover )
			{
				_TargetHoverReport = go;
			}
			else
			{
				_TargetHoverReport = null;
			}
		}

		void HoverButton_CritterAnimal( GameObject go, bool hover )
		{
			if ( hover )
			{
				_TargetHoverReport = go;
			}
			else
			{
				_TargetHoverReport = null;
			}
		}
		#endregion
		#region Misc
		protected override void ExitState()
		{
		}
		#endregion
	}
	#endregion
	
	#region Show FB Story State
	/// <summary>
	/// Opens the share prompt for the hunt's area and returns to idle when it answers. The story
	/// counts as posted only when the response came back, so otherwise the prompt can be offered
	/// again after a later kill.
	/// </summary>
	private class ShowFacebookStoryState : BaseState
	{
		public ShowFacebookStoryState() : base()
		{
		}
		
		protected override void EnterState()
		{
			AddMessageHandler<LgFacebookManagerMessages.ShareLinkResult>( PostedStory );
			Bbh.OpenGraph.PromptMonsterBuckStory( Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId );
		}
		
		void PostedStory( LgFacebookManagerMessages.ShareLinkResult obj )
		{
			LgBaseClass.LogWarning( "In PostedStory w/ " + obj.Serialize() );
			//if the request was completed, we'll stop prompting you
			if ( obj.FacebookResponded  )
			{
				Bbh.CurrentPlayer.PostedMonsterBuckStory = true;
			}
			SwapState( new IdleState() );
		}
	}
	#endregion

	#region Rate App State
	private class ShowRateApplicationState : BaseState
	{
		public ShowRateApplicationState() : base()
		{
		}
		
		/// <summary>
		/// The counter resets as soon as the prompt opens, whichever answer the player gives.
		/// </summary>
		protected override void EnterState()
		{
			Bbh.CurrentPlayer.Metrics.NumberOfHuntsPlayedUntilNextRateAppNotification = 0;
            BbhCharacterPopupFsm.Create(CharacterType.Ranger01, //type, doesn't really matter
				                        Bbh.Strings.Lookup("TITLE_RANGERSARAH"),
				                        "Would you like to rate our game right now?",//msg, 
				                        "YES", 
				                        "LATER", 
				                        0.25f);
			AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( ScreenClosedHandler );
		}
		
		void ScreenClosedHandler( BbhFsmMessages.Gui.ScreenClosed m )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>() )
			{
				// Cancelled is the LATER answer. Anything else opens the store review page and
				// records the one-time event, so ReadyFor_AppReview never fires again.
				if ( m.Cancelled )
				{
					SwapState( new IdleState() );
				}
				else
				{
					Bbh.Metrics.TrackEvent( "OptedInToRateApplication" );
					LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenReviewPage( string.Empty, string.Empty, string.Empty, LgBaseClass.IsAmazon() );
					Bbh.PlayerProgression.SetHasHappened( BbhPlayerProgressionFsm.OneTimeEvent.HasPlayerEverRatedApplication );
					SwapState( new IdleState() );
				}
			}
		}
	}
	#endregion
	
	#region Discount Offer
	private class ShowDiscountOfferState : BaseState
	{
		public ShowDiscountOfferState() : base()
		{
		}
		
		protected override void EnterState()
		{
			// The game is saved right after the offer screen is created, and idle resumes only
			// when that same screen reports closed.
			BbhDiscountOfferFsm.Create();
			Bbh.Server.SaveGame();
			AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( ScreenClosed );
		}
		
		void ScreenClosed( BbhFsmMessages.Gui.ScreenClosed m  )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhDiscountOfferFsm>() )
			{
				SwapState( new IdleState() );
			}
		}
	}
	#endregion

	#region Ask For Email State
	private class ShowAskForEmailState : BaseState
	{
		public ShowAskForEmailState() : base()
		{
		}
		
		protected override void EnterState()
		{
			BbhEmailPopupFsm.Create(CharacterType.Ranger01,
			                        Bbh.Strings.Lookup( "TITLE_RANGERSARAH" ),
			                        "If you want to see more offers or hear about special events, enter your email below.");
			Bbh.Server.SaveGame();
			AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( ScreenClosed );
		}
		
		void ScreenClosed( BbhFsmMessages.Gui.ScreenClosed m  )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhEmailPopupFsm>() )
			{
				SwapState( new IdleState() );
			}
		}
	}
	#endregion

	#region Ask For Local Notifications State
	private class ShowAskLocalNotificationsState : BaseState
	{
		public ShowAskLocalNotificationsState() : base()
		{
		}
		
		protected override void EnterState()
		{			
			// The count resets when the prompt opens; a YES answer enables notifications and
			// saves.
			Bbh.PlayerProgression.ResetCount_LocalNotifications();

			string msg = "Would you like to be notified when a new monster buck appears?";
			BbhCharacterPopupFsm.Create( CharacterType.Ranger01,                                            
			                             Bbh.Strings.Lookup( "TITLE_RANGERSARAH" ), 
			                             msg,                                            
			                             "YES", 
			                             "LATER", 
			                             0.25f);

			AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( ScreenClosed );
		}
		
		void ScreenClosed( BbhFsmMessages.Gui.ScreenClosed m  )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>() )
			{
				if ( m.Cancelled == false )
				{
					Bbh.Metrics.TrackEvent( "LocalNotificationsEnabled" );
					Bbh.CurrentPlayer.LocalNotificationsEnabled = true;
					Bbh.Server.SaveGame();
				}
				SwapState( new IdleState() );
			}
		}
	}
	#endregion
	
	#region Show Mandatory Ad State
	/// <summary>
	/// Covers the screen with a blocker while an ad shows. Every exit path, including the 30-second
	/// fallback timer, goes back to IdleState, and ExitState removes the blocker.
	/// </summary>
	private class ShowManditoryAdState : BaseState
	{
		float failSafeTimer;

		public ShowManditoryAdState() : base()
		{
		}
		
		protected override void EnterState()
		{
			string msg = "Loading Ad...";
			msg += "\n\n[666666][i](Any purchase disables ads)";
			Bbh.ScreenBlockerFsm.EnableBlocker(true, true, msg);

            if (LgBaseClass.IsMobile())
            {
                // On mobile, no loaded interstitial means straight back to idle; otherwise it
                // waits for the show response.
                if (ILgFyberManager.FyberManager.HasInterstitial)
                {
                    AddMessageHandler<MW.InterstitialShowResponse>(InterstitialResponse);
                    ILgFyberManager.FyberManager.InterstitialAdShow(parentFsm.InstanceId);                    
                }
                else
                {
                    SwapState(new IdleState());
                }
            }
            else
            {
                Bbh.Mediabrix.ShowRallyAd();
                AddMessageHandler<BbhFsmMessages.Mediabrix.ClosedAd>( AdReciever );
            }
		}

		private void InterstitialResponse( MW.InterstitialShowResponse obj )
		{
			Bbh.CurrentPlayer.Metrics.TotalFyberInterstitials++;
			MetricsManager.UserMetrics_Set( "TotalFyberInterstitialsSeen", Bbh.CurrentPlayer.Metrics.TotalFyberInterstitials );
			MetricsManager.UserMetrics_Set( "BlockingAds", false );
			
            Bbh.Metrics.TrackEvent("FyberInterstitialShown");
            SwapState(new IdleState());
		}
		
		void AdReciever( BbhFsmMessages.Mediabrix.ClosedAd m )
		{
			// A blocked ad is logged and recorded as blocking; a shown one raises the player's ad
			// count.
			if ( m.Blocked )
			{
				LgBaseClass.LogError( "Ad was Blocked!" );
				MetricsManager.UserMetrics_Set( "BlockingAds", true );
			}
			else
			{
				Bbh.CurrentPlayer.Metrics.TotalRallyAds++;
				MetricsManager.UserMetrics_Set( "TotalRallyAds", Bbh.CurrentPlayer.Metrics.TotalRallyAds );
				MetricsManager.UserMetrics_Set( "BlockingAds", false );
			}
			SwapState( new IdleState() );
		}

		protected override void FrameUpdate()
		{
			failSafeTimer += Time.deltaTime;
			if ( failSafeTimer > 30.0f )
			{
				LgBaseClass.LogError( "failSafeTimer triggerd!" );
				SwapState( new IdleState() );
			}
		}
		
		protected override void ExitState()
		{
			Bbh.ScreenBlockerFsm.EnableBlocker( false, false, string.Empty );
		}
	}
	#endregion
	
	#region Show Item Offer
	/// <summary>
	/// Builds the candidate guns, skins, icons and part upgrades, then draws one kind from a
	/// weighted list and opens the offer popup for it. Idle resumes when that popup closes.
	/// </summary>
	private class ShowItemOfferState : BaseState
	{
		public ShowItemOfferState() : base()
		{
		}
		
		protected override void EnterState()
		{
			parentFsm._Scrollview.transform.parent.gameObject.SetActive( false );

			List<GunData.GunInfo> gunsList = new List<GunData.GunInfo>();
			List<GunSkinData.GunSkinInfo> skinsList = new List<GunSkinData.GunSkinInfo>();
			List<string> iconsList = new List<string>();

			List<GunData.GunInfo> allGuns = GunData.GetAllGunInfo();
			for( int i=0; i<allGuns.Count; i++ )
			{
				// Only enabled guns the player does not own, excluding the economy shotgun.
				if ( allGuns[i].IsEnabled()  &&
					 Bbh.CurrentPlayer.DoOwnGun( allGuns[i] ) == false  &&
                     allGuns[i].GunModel != GunModel.Shotgun_Economy)
				{
					gunsList.Add( allGuns[i] );
				}
			}

			List<IconData.IconInfo> allIcons = IconData.GetAllIcons();
			List<IconData.IconInfo> possibleIcons = new List<IconData.IconInfo>();
			string[] offerIconOverrides = null;
			// A non-empty "IconsOfferedOverride" tunable limits icons to that id list. When none
			// of those ids qualify, the general available list below is used.
			if ( string.IsNullOrEmpty( Bbh.GameTunables.GetValue<string>( "IconsOfferedOverride" ) ) == false )
			{
				offerIconOverrides = Bbh.GameTunables.GetAsStringArray( "IconsOfferedOverride" );
			}

			if ( offerIconOverrides != null )
			{
				for( int i=0; i<offerIconOverrides.Length; i++ )
				{
					IconData.IconInfo ii = IconData.GetIconById( offerIconOverrides[i] );
					if ( ii != null  &&
						 Bbh.CurrentPlayer.DoOwnIcon( ii ) == false  &&
						 ii.IconType != IconType.Default )
					{
						possibleIcons.Add( ii );
					}
				}
			}

			//if we did not populate it, use the general list
			if ( possibleIcons.Count == 0 )
			{
				for( int i=0; i<allIcons.Count; i++ )
				{
					IconData.IconInfo ii = allIcons[i];
					if ( ii.Available == true  &&
					     Bbh.CurrentPlayer.DoOwnIcon( ii ) == false  &&
					     ii.IconType != IconType.Default )
					{
						possibleIcons.Add( ii );
					}
				}
			}

			
			//first we gotta see if they can still purchase a skin
			for( int i=0; i<Bbh.CurrentPlayer.Guns.Count; i++ )
			{
				GunSkinData.GunSkinInfo[] availSkins = GunSkinData.GetAllSkinsForGun( Bbh.CurrentPlayer.Guns[i].Model );
				for( int j=0; j<availSkins.Length; j++ )
				{
					if ( availSkins[j].UniqueId.EndsWith( "_Default" ) == false  && //skip if it is a default skin
					     Bbh.CurrentPlayer.DoOwnSkin( availSkins[j] ) == false  && //skip if you own it
					     availSkins[j].Available == true ) // skip if it's not available
					{
						skinsList.Add( availSkins[j] );
					}					
				}
			}

			bool bHaveEquippedPossibleGunCustomization = false;

			string primaryGunId = string.Empty;
			GunPartType primaryUpgradeType = GunPartType.None;

			bool bHaveEquippedPrimaryPossibleCustomization = false;
			string primaryCustomGun = string.Empty;
			GunPartType primaryCustomType = GunPartType.None;

			bool bHaveEquippedSecondaryPossibleCustomization = false;
			string secondaryCustomGun = string.Empty;
			GunPartType secondaryCustomType = GunPartType.None;

			BbhGun.Gun primaryGun = null;
			if ( string.IsNullOrEmpty( Bbh.CurrentPlayer.PrimaryWeaponId ) == false )
			{
				primaryGun = Bbh.CurrentPlayer.GetGunById( Bbh.CurrentPlayer.PrimaryWeaponId );
			}
			BbhGun.Gun secondaryGun = null;
			if ( string.IsNullOrEmpty( Bbh.CurrentPlayer.SecondaryWeaponId ) == false )
			{
				secondaryGun = Bbh.CurrentPlayer.GetGunById( Bbh.CurrentPlayer.SecondaryWeaponId );
			}
			if ( primaryGun != null )
			{
				// The else-if chain takes only the first part below max level, in the order
				// Barrel, Magazine, Action, so possibleParts holds at most one entry and the
				// random pick always returns it.
				List<GunPartType> possibleParts = new List<GunPartType>();
				if ( primaryGun.IsPartAtMaxLevel( GunPartType.Barrel ) == false )
				{
					possibleParts.Add( GunPartType.Barrel );
				}
				else if ( primaryGun.IsPartAtMaxLevel( GunPartType.Magazine ) == false )
				{
					possibleParts.Add( GunPartType.Magazine );
				}
				else if ( primaryGun.IsPartAtMaxLevel( GunPartType.Action ) == false )
				{
					possibleParts.Add( GunPartType.Action );
				}
				
				if ( possibleParts.Count > 0 )
				{
					bHaveEquippedPrimaryPossibleCustomization = true;
					primaryCustomGun = primaryGun.UniqueId;
					primaryCustomType = possibleParts[ LgRandom.RandomInt( 0, possibleParts.Count-1 ) ];
				}
			}

			if ( secondaryGun != null )
			{
				List<GunPartType> possibleParts = new List<GunPartType>();
				if ( secondaryGun.IsPartAtMaxLevel( GunPartType.Barrel ) == false )
				{
					possibleParts.Add( GunPartType.Barrel );
				}
				else if ( secondaryGun.IsPartAtMaxLevel( GunPartType.Magazine ) == false )
				{
					possibleParts.Add( GunPartType.Magazine );
				}
				else if ( secondaryGun.IsPartAtMaxLevel( GunPartType.Action ) == false )
				{
					possibleParts.Add( GunPartType.Action );
				}
				
				if ( possibleParts.Count > 0 )
				{
					bHaveEquippedSecondaryPossibleCustomization = true;
					secondaryCustomGun = secondaryGun.UniqueId;
					secondaryCustomType = possibleParts[ LgRandom.RandomInt( 0, possibleParts.Count-1 ) ];
				}
			}
			
			// When both equipped guns can be upgraded, a RandomInt(0, 10) roll below 6 picks the
			// primary gun, otherwise the secondary.
			if ( bHaveEquippedPrimaryPossibleCustomization == true  &&  bHaveEquippedSecondaryPossibleCustomization == true )
			{
				if ( LgRandom.RandomInt( 0, 10 ) < 6 )
				{
					bHaveEquippedPossibleGunCustomization = true;
					primaryGunId = primaryCustomGun;
					primaryUpgradeType = primaryCustomType;
				}
				else
				{
					bHaveEquippedPossibleGunCustomization = true;
					primaryGunId = secondaryCustomGun;
					primaryUpgradeType = secondaryCustomType;					
				}
			}
			else if ( bHaveEquippedPrimaryPossibleCustomization == true )
			{
				bHaveEquippedPossibleGunCustomization = true;
				primaryGunId = primaryCustomGun;
				primaryUpgradeType = primaryCustomType;
			}
			else if ( bHaveEquippedSecondaryPossibleCustomization == true )
			{
				bHaveEquippedPossibleGunCustomization = true;
				primaryGunId = secondaryCustomGun;
				primaryUpgradeType = secondaryCustomType;
			}


			//now pick what to show
			List<string> availOptions = new List<string>();
			int gunPick = 0;
			if ( gunsList.Count > 0 )
			{
				gunPick = LgRandom.RandomInt( 0, gunsList.Count-1 );
				int extra = Bbh.GameTunables.TryGetValue<int>( "ItemOfferEntries_Gun", 1 );
				for( int i=0; i<extra; i++ )
				{
					availOptions.Add( "Gun" );
				}
			}

			int skinPick = 0;
			if ( skinsList.Count > 0 )
			{
				skinPick = LgRandom.RandomInt( 0, skinsList.Count-1 );
				int extra = Bbh.GameTunables.TryGetValue<int>( "ItemOfferEntries_Skin", 1 );
				for( int i=0; i<extra; i++ )
				{
					availOptions.Add( "Skin" );
				}
			}

			int iconPick = 0;
			IconData.IconInfo iconInfo = null;
			if ( possibleIcons.Count > 0 )
			{
				iconPick = LgRandom.RandomInt( 0, possibleIcons.Count-1 );
				iconInfo = possibleIcons[ iconPick ];

				int extra = Bbh.GameTunables.TryGetValue<int>( "ItemOfferEntries_Icon", 1 );
				for( int i=0; i<extra; i++ )
				{
					availOptions.Add( "Icon" );
				}
			}

			if ( bHaveEquippedPossibleGunCustomization == true )
			{
				int extra = Bbh.GameTunables.TryGetValue<int>( "ItemOfferEntries_GunUpgrade", 2 );
				for( int i=0; i<extra; i++ )
				{
					availOptions.Add( "GunUpgrade" );
				}
			}

            if (availOptions.Count > 0)
            {
				string pick = availOptions[ LgRandom.RandomInt( 0, availOptions.Count-1 ) ];
				switch( pick )
				{
				case "Gun":
				{
					BbhItemOfferPopupFsm.Create( gunsList[ gunPick ] );
					break;
				}
				case "GunUpgrade":
				{
					BbhItemOfferPopupFsm.Create( primaryGunId, primaryUpgradeType );
					break;
				}
				case "Skin":
				{
					BbhItemOfferPopupFsm.Create( skinsList[ skinPick ] );
					break;
				}
				case "Icon":
				{
					BbhItemOfferPopupFsm.Create( iconInfo );
					break;
				}
                    default:
                    {
                        LgBaseClass.DebugAssert( false, "Add support for this item offer pick: " + pick, LgDebugChannel.Bbh );
                        break;
                    }
				}
			}
			else
			{
				//hum... what now!?
				SwapState( new IdleState() );
			}			

            // Registered after the popup is created, so the popup's own close message returns the
            // machine to idle.
            AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
		}
		
		void ScreenClosed( BbhFsmMessages.Gui.ScreenClosed m  )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhItemOfferPopupFsm>() )
			{
				SwapState( new IdleState() );
			}
		}
		protected override void ExitState()
		{
		}
	}
	#endregion

	#region Setup Replay
	/// <summary>
	/// Hides the report and opens the hunt preview. Cancel restores the report and goes idle;
	/// confirming marks a replay, broadcasts the result and animates out.
	/// </summary>
	private class SetupReplayState : BaseState
	{
		Vector3 ScrollStuffStartPos;
		
		public SetupReplayState() : base()
		{
		}
		
		protected override void EnterState()
		{
			AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out );
			parentFsm._AnimalSpot.transform.localPosition = new Vector3( 0, -100, 0.0f );
			parentFsm._CenterAnimalCam.gameObject.SetActive( false );
			// The original position is saved so a cancel can put the scroll animals back after
			// they are moved 20000 units down.
			ScrollStuffStartPos = parentFsm._ScrollAnimalsContainer.transform.localPosition;
			parentFsm._ScrollAnimalsContainer.transform.localPosition = new Vector3( ScrollStuffStartPos.x, -20000, ScrollStuffStartPos.z );
			
			BbhHuntPreviewScreenFsm.Create( Bbh.CurrentHunt.HuntInfo );
			AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( ScreenClosedHandler );
		}
		
		void ScreenClosedHandler( BbhFsmMessages.Gui.ScreenClosed m )
		{
			if ( m.ScreenName == LgObject.GetDefaultName<BbhHuntPreviewScreenFsm>() )
			{
				if ( m.Cancelled )
				{
					SwapState( new IdleState() );
					AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In );
					parentFsm._CenterAnimalCam.gameObject.SetActive( true );
					parentFsm._AnimalSpot.transform.localPosition = new Vector3( 0, 1, 0 );
					parentFsm._ScrollAnimalsContainer.transform.localPosition = ScrollStuffStartPos;
				}
				else
				{
					// The replay flag and SetForHunt(true) set up the next hunt before the report
					// fades out and destroys itself.
					Bbh.CurrentHunt.bGoingToReplay = true;
					
					BroadcastMessage( BbhFsmMessages.HuntResults.HuntResultCompleted.Create( 
						Bbh.CurrentHunt.HuntInfo,         
						Bbh.CurrentHunt.TotalScore,       
						Bbh.CurrentHunt.bPrimaryObjectiveComplete, 
						Bbh.CurrentHunt.CashRewarded,     
						Bbh.CurrentHunt.JugsRewarded ) );
					
					Bbh.BoardTransition.SetForHunt( true );
					Bbh.BoardTransition.ShowBoardTransition( true, string.Empty );
					parentFsm._Scrollview.transform.parent.gameObject.SetActive( false );
					SwapState( new DelaySwapState( new AnimatingOutState(), 0.5f ) );
				}
			}
		}
	}
	#endregion

	#region Animating Out State
	private class AnimatingOutState : BaseState
	{
		public AnimatingOutState() : base()
		{
		}
		
		/// <summary>
		/// Waits at least 1s for the fade, then polls once per frame update until the main root's
		/// animation stops.
		/// </summary>
		protected override void EnterState()
		{
			base.EnterState();
			AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true );
			DelayFrameUpdate( 1.0f );
			SetFrameUpdateHandler( WaitOnAnimation );
		}
		
		void WaitOnAnimation()
		{
			if ( parentFsm._MainRoot.GetComponent<Animation>().isPlaying == false )
			{
				// The frame handler is cleared before Destroy so this poll cannot run again on a
				// torn-down report.
				SetFrameUpdateHandler( null );
				parentFsm.Destroy();
			}
		}
	}
	#endregion

}
}
