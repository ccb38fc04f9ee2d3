/*
 * Runs the redeem-code screen as a state machine that is created once and kept in
 * Bbh.RedeemCodeFsm. InitState loads the prefab, finds its widgets and lays out a keypad of 36
 * letter and digit keys plus a delete key. AnimatingInState plays the screen in. IdleState builds
 * _InputText from key presses and waits for Redeem or Close. RedeemState looks up "CODE_" plus the
 * input in the game tunables, grants the cash, jug, gun, skin or icon reward, records the code as
 * used and saves, then AnimatingOutState plays the screen out and destroys it.
 */
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;

using BbhMsg = BbhGame.BbhFsmMessages;
using SeldeTia = BelviMex;

namespace BbhGame
{
	public class BbhRedeemCodeFsm : SeldeTia.LgFsm
	{
		/// <summary>
		/// Holds the keypad in layout order: the 36 pooled letter and digit keys first, then the
		/// delete key last. SetupButtons and ClickedButton_Key both depend on that order.
		/// </summary>
		private List<RedeemBtn> _ButtonList = new List<RedeemBtn>();
		private UnityEngine.GameObject _MainPrefab;
		private UnityEngine.GameObject _MainRoot;
		private UnityEngine.GameObject _Fade;
		
		private UnityEngine.GameObject _CloseButton;
		private UnityEngine.GameObject _RedeemButton;
		private UILabel _ResultLabel;
		private UILabel _InputLabel;
		/// <summary>
		/// Stays null until the first key press. A null string appended to gives just the new key,
		/// and IsNullOrEmpty treats null and empty alike.
		/// </summary>
		private string _InputText;
		
		// Buttons
		private UnityEngine.GameObject _TemplateButton;
		private SeldeTia.LgGameObjectPool _ButtonPool;
		private UnityEngine.GameObject _DeleteButton;
		
		/// <summary>
		/// Private, so instances only come from Create. Construction starts InitState at once.
		/// </summary>
		private BbhRedeemCodeFsm() //private constructor
		{
			// Start State
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Returns the existing screen if one is open, so repeated calls never stack a second copy.
		/// Destroy clears the static slot so the next call builds a fresh one.
		/// </summary>
		public static BbhRedeemCodeFsm Create()
		{
			if(Bbh.RedeemCodeFsm == null)
			{
				Bbh.RedeemCodeFsm = new BbhRedeemCodeFsm();
			}
			
			return(Bbh.RedeemCodeFsm);
		}
		
		/// <summary>
		/// Tears down in this order: state machine, prefab instance, the asset notice, the static
		/// slot, the key list, the pooled keys, then the ScreenClosed broadcast. After this, Create
		/// makes a new screen.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			
			UnityEngine.GameObject.Destroy(_MainPrefab);
			
			AssetManager.NotifyAssetsDeleted();
			Bbh.RedeemCodeFsm = null;
			
			if(_ButtonList != null)
			{
				_ButtonList.Clear();
			}
			
			if(_ButtonPool != null)
			{
				_ButtonPool.Destroy();
			}
			
			BroadcastMessage(BbhMsg.Gui.ScreenClosed.Create(SeldeTia.LgObject.GetDefaultName<BbhRedeemCodeFsm>(), false), false);
		}
		
		#region RedeemBtn Class
		/// <summary>
		/// Pairs a key's GameObject with the text it adds to the input. The delete key uses
		/// "DELETE" instead.
		/// </summary>
		private class RedeemBtn
		{
			public UnityEngine.GameObject BtnGo;
			public string BtnKey;
		}
		#endregion
		
		#region BaseState Class
		private class BaseState : SeldeTia.LgNguiFsmState<BbhRedeemCodeFsm>
		{
			public BaseState() {}
		}
		#endregion
		
		#region InitState Class
		private class InitState : BaseState
		{
			public InitState() {}
			protected override void EnterState()
			{
				base.EnterState();
				
				// Loads the "RedeemCode" prefab and parents it under the UI screen root with an
				// identity local transform, so it takes the root's placement and scale.
				UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "RedeemCode", typeof(UnityEngine.GameObject));
				UnityEngine.GameObject newObj = AssetManager.InstantiatePrefab(prefab);
				newObj.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				newObj.transform.localPosition = UnityEngine.Vector3.zero;
				newObj.transform.localRotation = UnityEngine.Quaternion.identity;
				newObj.transform.localScale = UnityEngine.Vector3.one;
				
				// Required for NGUI
				int guiLayer = UnityEngine.LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer(newObj, guiLayer);
				
				// Every widget is found by a fixed UID within the loaded assets, so these lookups
				// need the instantiation above to have run first.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(0x563B8DEA);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(0x563B8DEB);
				// Moves the panel 5000 units down and sets the fade to fully clear, so nothing
				// shows before AnimatingInState slides and fades it in.
				parentFsm._MainRoot.transform.localPosition = new UnityEngine.Vector3(0, -5000.0f, 0);
				parentFsm._Fade = AssetManager.FindGameObjectByUID(0x563B8DEC);
				parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				parentFsm._CloseButton = AssetManager.FindGameObjectByUID(0x563B8DF7);
				parentFsm._RedeemButton = AssetManager.FindGameObjectByUID(0x563B8DF6);
				// Redeem stays hidden until at least one character has been entered.
				// ClickedButton_Key toggles it after that.
				parentFsm._RedeemButton.SetActive(false);
				parentFsm._ResultLabel = AssetManager.FindGameObjectByUID(0x563B8DF5).GetComponent<UILabel>();
				parentFsm._ResultLabel.text = string.Empty;
				parentFsm._InputLabel = AssetManager.FindGameObjectByUID(0x563B8DFA).GetComponent<UILabel>();
				parentFsm._TemplateButton = AssetManager.FindGameObjectByUID(0x563BA55B);
				// The template is the source for the pooled letter and digit keys. The delete key
				// is a separate scene object and is not pooled.
				parentFsm._ButtonPool = new SeldeTia.LgGameObjectPool("BtnPool", parentFsm._TemplateButton, false, 10, 100);
				parentFsm._DeleteButton = AssetManager.FindGameObjectByUID(0x563BA55C);
				SetupButtons();
				
				// Waits 0.01 before AnimatingInState so the new objects exist for one update
				// before the animations start.
				SwapState(new SeldeTia.LgFsmHelperStates.DelaySwapState(new AnimatingInState(), 0.01f));
			}
			
			/// <summary>
			/// Builds the 36 keys from the pool, adds the delete key, then places all 37 in a grid
			/// ten columns wide and 125 units per cell.
			/// </summary>
			void SetupButtons()
			{
				int buttonSize = 125;
				int buttonSpacing = 10;
				
				List<string> buttonText = new List<string>();
				buttonText.Add("0");
				buttonText.Add("1");
				buttonText.Add("2");
				buttonText.Add("3");
				buttonText.Add("4");
				buttonText.Add("5");
				buttonText.Add("6");
				buttonText.Add("7");
				buttonText.Add("8");
				buttonText.Add("9");
				buttonText.Add("A");
				buttonText.Add("B");
				buttonText.Add("C");
				buttonText.Add("D");
				buttonText.Add("E");
				buttonText.Add("F");
				buttonText.Add("G");
				buttonText.Add("H");
				buttonText.Add("I");
				buttonText.Add("J");
				buttonText.Add("K");
				buttonText.Add("L");
				buttonText.Add("M");
				buttonText.Add("N");
				buttonText.Add("O");
				buttonText.Add("P");
				buttonText.Add("Q");
				buttonText.Add("R");
				buttonText.Add("S");
				buttonText.Add("T");
				buttonText.Add("U");
				buttonText.Add("V");
				buttonText.Add("W");
				buttonText.Add("X");
				buttonText.Add("Y");
				buttonText.Add("Z");
				
				
				// Make alpha buttons
				for(int buttonCounter = 0; buttonCounter < buttonText.Count; ++buttonCounter)
				{
					RedeemBtn newBtn = new RedeemBtn();
					newBtn.BtnGo = parentFsm._ButtonPool.UseElement();
					newBtn.BtnKey = buttonText[buttonCounter];
					
					UILabel label = LgBaseClass.GameObjectFindChild(newBtn.BtnGo, "Label").GetComponent<UILabel>();
					// Sets the visible caption on the key's "Label" child. The text already
					// matches BtnKey, which is what gets appended on a press.
					label.text = newBtn.BtnKey.ToString().ToUpper();
					
					parentFsm._ButtonList.Add(newBtn);
				}
				
				// Make the delete button
				RedeemBtn deleteBtn = new RedeemBtn();
				deleteBtn.BtnGo = parentFsm._DeleteButton;
				deleteBtn.BtnKey = "DELETE";
				parentFsm._ButtonList.Add(deleteBtn);
				
				// Position them all
				int row = 0;
				// Starts at -1 so the first increment gives column 0. The column wraps back to 0
				// and starts a new row after column 9.
				int column = -1;
				for(int counter = 0; counter < parentFsm._ButtonList.Count; ++counter)
				{
					column++;
					if(column > 9)
					{
						column = 0;
						row++;
					}
					
					UnityEngine.GameObject btn = parentFsm._ButtonList[counter].BtnGo;
					// Centres ten columns on x = 0. Column 0 gives (-5)*125 + 62.5 = -562.5, and
					// column 9 gives 4*125 + 62.5 = 562.5.
					float posX = (-5f + column) * buttonSize + (buttonSize / 2f);
					// Row r sits at y = -(r*125 + 2). Row 0 is at -2 and row 1 is at -127, because
					// posY is negated below.
					float posY = row * buttonSize + 2f;
					
					// The delete key is item 36, which falls in row 3, column 6. Its base x is
					// 187.5, and the shift of 62.5 - 10 moves it to 240.
					if(counter == parentFsm._ButtonList.Count - 1) // The Delete button extends a little bit.
					{
						posX += (buttonSize / 2f) - 10f;
					}
					
					btn.transform.localPosition = new UnityEngine.Vector3(posX, -posY, 0);
				}
			}
		}
		#endregion
		
		#region AnimatingInState Class
		private class AnimatingInState : BaseState
		{
			public AnimatingInState(){}
			protected override void EnterState()
			{
				base.EnterState();
				
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);
				
				// Holds off frame updates for 0.1 while the fade and slide begin. Control passes
				// to IdleState 0.2 later.
				DelayFrameUpdate(0.1f);
				
				SwapState(new SeldeTia.LgFsmHelperStates.DelaySwapState(new IdleState(), 0.2f));
			}
		}
		#endregion
		
		#region IdleState Class
		private class IdleState : BaseState
		{
			public IdleState(){}
			protected override void EnterState()
			{
				// These handlers are set again every time IdleState is entered, including each
				// return from RedeemState.
				SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
				for(int counter = 0; counter < parentFsm._ButtonList.Count; ++counter)
				{
					SetClickHandler(parentFsm._ButtonList[counter].BtnGo, ClickedButton_Key);
				}
				SetClickHandler(parentFsm._RedeemButton, ClickedButton_Redeem);
			}
			
			void ClickedButton_Close(UnityEngine.GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				// Leaves 0.1 for the button flash before the exit animation. The false default
				// means the settings screen is not told to close.
				SwapState(new SeldeTia.LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), 0.1f));
			}
			
			void ClickedButton_Redeem(UnityEngine.GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				// Goes straight to RedeemState, which reads the current _InputText.
				SwapState(new RedeemState());
			}
			
			void ClickedButton_Key(UnityEngine.GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
				
				// Finds which key was pressed by matching its GameObject against the list. It
				// stops at the first match, so only one key acts per click.
				for(int counter = 0; counter < parentFsm._ButtonList.Count; ++counter)
				{
					if(parentFsm._ButtonList[counter].BtnGo == go)
					{
						if(parentFsm._ButtonList[counter].BtnKey == "DELETE")
						{
							// DELETE on empty input does nothing. Otherwise it removes the last
							// character, so "AB" becomes "A".
							if(!String.IsNullOrEmpty(parentFsm._InputText))
							{
								LgBaseClass.LogError("_InputText count: " + parentFsm._InputText.Length + ", removing at index: " + (parentFsm._InputText.Length - 1));
								parentFsm._InputText = parentFsm._InputText.Remove(parentFsm._InputText.Length - 1);
							}
							
						}
						else
						{
							parentFsm._InputText += parentFsm._ButtonList[counter].BtnKey;
						}
						
						// Refreshes the label from the new input. Empty input shows the grey
						// "enter code" prompt and hides Redeem, while any text shows it in black
						// and shows Redeem. Any earlier result message is cleared.
						if(String.IsNullOrEmpty(parentFsm._InputText))
						{
							parentFsm._InputLabel.text = "[555555]enter code";
							parentFsm._RedeemButton.SetActive(false);
						}
						else
						{
							parentFsm._InputLabel.text = "[000000]" + parentFsm._InputText;
							parentFsm._RedeemButton.SetActive(true);
						}
						parentFsm._ResultLabel.text = string.Empty;
						
						break; // found our button, leave.
					}
				}
			}
			
			protected override void ExitState()
			{
			}
		}
		#endregion
		
		#region RedeemState Class
		private class RedeemState : BaseState
		{
			/// <summary>
			/// The fields hold the values parsed for one redeem attempt. Each attempt gets a new
			/// RedeemState, so they start at their defaults every time.
			/// </summary>
			string codeTxt = String.Empty;
			int cashReward;
			int jugReward;
			string parsedRewardTxt = string.Empty;
			string gunId = string.Empty;
			string skinId = string.Empty;
			string iconId = string.Empty;
			
			public RedeemState(){}
			
			protected override void EnterState()
			{
				// Both the tunable lookup and the used-code check use the key "CODE_" plus the
				// input. This is the same key that SaveCodeUse records.
				codeTxt = Bbh.GameTunables.GetValue<string>("CODE_" + parentFsm._InputText);
				// The already-used check comes before the validity check, so a used code reports
				// ALREADY REDEEMED even if its tunable has since been removed.
				if(Bbh.CurrentPlayer.HaveUsedCode("CODE_" + parentFsm._InputText))
				{
					parentFsm._ResultLabel.text = "[FF5555]ALREADY REDEEMED";
					SwapState(new IdleState());
				}
				else if(String.IsNullOrEmpty(codeTxt))
				{
					parentFsm._ResultLabel.text = "[FF5555]INVALID CODE";
					SwapState(new IdleState());
				}
				else
				{
					// Parse the string and determine what type it is.
					/* Cash_15000       -- Gives X amount of Cash
					 * Jug_15000        -- Gives X amount of Jugoolas
					 * Skin_Tookus      -- Gives Skin of tookus
					 * Gun_Golden_Tooka -- Gives that weapon
					 * Icon_Monster_Head -- Gives that icon */
					
					ParseReward();
				}
			}
			
			/// <summary>
			/// Chooses the reward by the prefix of the tunable value and strips the prefix by its
			/// length: 4 for "Jug_" and "Gun_", 5 for the rest. For example, "Cash_15000" leaves
			/// "15000". Any failed check shows a message and goes back to IdleState.
			/// </summary>
			void ParseReward()
			{
				if(!String.IsNullOrEmpty(codeTxt))
				{
					if(codeTxt.StartsWith("Jug_")) // JUG
					{
						parsedRewardTxt = codeTxt.Substring(4);
						// A non-numeric remainder such as "Jug_abc" fails TryParse and falls to
						// NOTHING TO REDEEM.
						if(Int32.TryParse(parsedRewardTxt, out jugReward)) // So, it was an int!
						{
							Bbh.Server.AddJugs(parentFsm.InstanceId, jugReward, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, codeTxt, true);
							// Currency grants finish asynchronously. The state stays here with the
							// spinner and screen blocker on until CurrencyModify receives the
							// server's response.
							AddMessageHandler<BbhMsg.Server.CurrencyModifyResponse>(CurrencyModify, true);
							Bbh.ShowTransactionSpinner(true);
							Bbh.ScreenBlockerFsm.EnableBlocker(true, false, string.Empty);
							Bbh.Metrics.AddProperty("Code", codeTxt);
							Bbh.Metrics.TrackEvent("RedeemCodeUsed");
						}
						else // Failed to parse the code.
						{
							parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
							SwapState(new IdleState());
						}
					}
					else if(codeTxt.StartsWith("Cash_")) // CASH
					{
						parsedRewardTxt = codeTxt.Substring(5);
						LgBaseClass.LogError("parsedRewardTxt: " + parsedRewardTxt);
						if(Int32.TryParse(parsedRewardTxt, out cashReward)) // So, it was an int!
						{
							Bbh.Server.AddCash(parentFsm.InstanceId, cashReward, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, codeTxt, true);
							AddMessageHandler<BbhMsg.Server.CurrencyModifyResponse>(CurrencyModify, true);
							Bbh.ShowTransactionSpinner(true);
							Bbh.ScreenBlockerFsm.EnableBlocker(true, false, string.Empty);
							Bbh.Metrics.AddProperty("Code", codeTxt);
							Bbh.Metrics.TrackEvent("RedeemCodeUsed");
						}
						else // Failed to parse the code.
						{
							parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
							SwapState(new IdleState());
						}
					}
					else if(codeTxt.StartsWith("Skin_")) // SKIN
					{
						parsedRewardTxt = codeTxt.Substring(5);
						// skinId is set only if the remainder names a known skin. If not, it stays
						// empty and the else branch reports NOTHING TO REDEEM.
						if(!String.IsNullOrEmpty(parsedRewardTxt) && GunSkinData.GetSkinById(parsedRewardTxt) != null)
						{
							skinId = parsedRewardTxt;
						}
						
						if(!String.IsNullOrEmpty(skinId))
						{
							// A skin the player already owns is refused before anything is granted
							// or recorded, so the code stays unused.
							if(Bbh.CurrentPlayer.DoOwnSkin(GunSkinData.GetSkinById(skinId)))
							{
								parentFsm._ResultLabel.text = "[FF5555]ALREADY OWN SKIN";
								SwapState(new IdleState());
							}
							else
							{
								Success_Skin();
								Bbh.Metrics.AddProperty("Code", codeTxt);
								Bbh.Metrics.TrackEvent("RedeemCodeUsed");
							}
						}
						else
						{
							parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
							SwapState(new IdleState());
						}
					}
					else if(codeTxt.StartsWith("Gun_")) // GUN
					{
						parsedRewardTxt = codeTxt.Substring(4);
						// gunId is set only when the remainder names a known gun, the same pattern
						// the skin branch uses.
						if(!String.IsNullOrEmpty(parsedRewardTxt) && GunData.GetGunById(parsedRewardTxt) != null)
						{
							gunId = parsedRewardTxt;
						}
						
						if(!String.IsNullOrEmpty(gunId))
						{
							if(Bbh.CurrentPlayer.DoOwnGun(GunData.GetGunById(gunId)))
							{
								parentFsm._ResultLabel.text = "[FF5555]ALREADY OWN GUN";
								SwapState(new IdleState());
							}
							else
							{
								Success_Gun();
								Bbh.Metrics.AddProperty("Code", codeTxt);
								Bbh.Metrics.TrackEvent("RedeemCodeUsed");
							}
						}
						else
						{
							parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
							SwapState(new IdleState());
						}
					}
					else if(codeTxt.StartsWith("Icon_")) // ICON
					{
						parsedRewardTxt = codeTxt.Substring(5);
						
						// iconId is set only if the remainder names a known icon. If not, it stays
						// empty and the else branch below reports NOTHING TO REDEEM.
						if(!String.IsNullOrEmpty(parsedRewardTxt) && IconData.GetIconById(parsedRewardTxt) != null)
						{
							iconId = parsedRewardTxt;
						}
						
						if(!String.IsNullOrEmpty(iconId))
						{
							if(Bbh.CurrentPlayer.DoOwnIcon(IconData.GetIconById(iconId)))
							{
								parentFsm._ResultLabel.text = "[FF5555]ALREADY OWN ICON";
								SwapState(new IdleState());
							}
							else
							{
								Success_Icon();
								Bbh.Metrics.AddProperty("Code", codeTxt);
								Bbh.Metrics.TrackEvent("RedeemCodeUsed");
							}
						}
						else
						{
							parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
							SwapState(new IdleState());
						}
					}
					else // NOTHING
					{
						// Any prefix not handled above raises a debug assert and is reported to
						// the player as NOTHING TO REDEEM.
						LgBaseClass.DebugAssert(false, "Code Not supported: " + codeTxt, 2);
						parentFsm._ResultLabel.text = "[FF5555]NOTHING TO REDEEM";
						SwapState(new IdleState());
					}
				}
			}
			
			/// <summary>
			/// Turns off the spinner and blocker whatever the result. On success, whichever amount
			/// was parsed in this state is positive and the other stays 0, which selects cash or
			/// jugs. If the parsed amount was zero or negative, neither branch runs and no state
			/// swap happens here.
			/// </summary>
			void CurrencyModify(BbhMsg.Server.CurrencyModifyResponse m)
			{
				Bbh.ShowTransactionSpinner(false);
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				
				if(m.Error) // Transaction Failed
				{
					parentFsm._ResultLabel.text = "[FF5555]FAILED TO REDEEM";
					SwapState(new IdleState());
				}
				else // Transaction Succeeded.
				{
					if(cashReward > 0)
					{
						Success_Cash();
					}
					else if(jugReward > 0)
					{
						Success_Jugs();
					}
				}
			}
			
			void Success_Cash()
			{
				string reward = "CODE REDEEMED!";
				// NumberToStringWithCommas formats the amount, so 15000 would show as 15,000. The
				// NGUI colour tags highlight the number.
				string msg = "You have received [FFFF66]" + LgString.NumberToStringWithCommas(cashReward) + " [-]cash!";
				string confirm = "OK";
				
				// Show a dialog for the player!
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, reward, msg, confirm, string.Empty, 0.25f);
				
				// The code is recorded only after the server has confirmed the currency change, so
				// a failed transaction leaves it usable.
				SaveCodeUse();
				SwapState(new AnimatingOutState(true));
			}
			
			void Success_Jugs()
			{
				string reward = "CODE REDEEMED!";
				string msg = "You have received [FFFF66]" + LgString.NumberToStringWithCommas(jugReward) + " [-]jugs!";
				string confirm = "OK";
				
				// Show a dialog for the player!
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, reward, msg, confirm, string.Empty, 0.25f);
				
				SaveCodeUse();
				SwapState(new AnimatingOutState(true));
			}
			
			void Success_Gun()
			{
				// Store the information for the gun.
				GunData.GunInfo gunInfo = GunData.GetGunById(gunId);
				// Gives the player the gun model. Rifles are then set as the primary weapon and
				// shotguns as the secondary. Other gun types are granted without being equipped.
				BbhGun.Gun newGun = LgJsonNode.Create<BbhGun.Gun>(LgJsonNode.Permissions.ReadWrite);
				newGun.init(gunInfo.GunModel);
				Bbh.CurrentPlayer.GiveWeapon(gunInfo.GunModel);
				
				if(gunInfo.GunType == GunType.Rifle)
				{
					Bbh.CurrentPlayer.PrimaryWeaponId = gunInfo.UniqueId;
				}
				else if(gunInfo.GunType == GunType.Shotgun)
				{
					Bbh.CurrentPlayer.SecondaryWeaponId = gunInfo.UniqueId;
				}
				
				SaveCodeUse();
				BbhReceiveWeaponScreenFsm.Create(gunInfo.GunModel, null);
				SwapState(new AnimatingOutState(true));
			}
			
			void Success_Skin()
			{
				GunSkinData.GunSkinInfo skinInfo = GunSkinData.GetSkinById(skinId);
				// Marks the skin as owned and puts it on the player's copy of the matching gun, if
				// the player has that gun.
				Bbh.CurrentPlayer.GunSkinsOwned.Add(skinId, -1);
				
				BbhGun.Gun foundGun = Bbh.CurrentPlayer.GetGunById(GunData.GetGunByModel(skinInfo.GunModel).UniqueId);
				if(foundGun != null)
				{
					foundGun.CurrentSkin = skinId;
				}
				
				SaveCodeUse();
				// The weapon screen is passed the skin info, while Success_Gun passes null for
				// this argument.
				BbhReceiveWeaponScreenFsm.Create(skinInfo.GunModel, skinInfo);
				SwapState(new AnimatingOutState(true));
			}
			
			void Success_Icon()
			{
				// Makes the new icon current and refreshes any HUD, hunt map or own-friend entry
				// that is open, so they show it straight away.
				Bbh.CurrentPlayer.IconsOwned.Add(iconId, -1);
				Bbh.CurrentPlayer.CurrentIconId = iconId;
				
				if(Bbh.MenuHudFsm != null)
				{
					Bbh.MenuHudFsm.SetPlayerIcon();
				}
				
				if(Bbh.HuntMapScreenFsm != null)
				{
					Bbh.HuntMapScreenFsm.SetPlayerIcon();
				}
				
				if(Bbh.FriendFsm != null && Bbh.bFacebookEnabled && LgFacebookManager.ILgFacebookManager.FacebookManager.Me != null)
				{
					BbhFriendsFsm.BbhFriend meFriend = Bbh.FriendFsm.GetFriend(LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id);
					if(meFriend != null)
					{
						meFriend.IconDecoId = Bbh.CurrentPlayer.CurrentIconId;
					}
				}
				
				string reward = "CODE REDEEMED!";
				string msg = "You have received the [FFFF66]" + IconData.GetIconById(iconId).DisplayName + " [-]player icon!";
				string confirm = "OK";
				
				// Show a dialog for the player!
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, reward, msg, confirm, string.Empty, 0.25f);
				
				SaveCodeUse();
				SwapState(new AnimatingOutState(true));
			}
			
			/// <summary>
			/// Adds the code key to CodesUsed and saves the game, so HaveUsedCode blocks any later
			/// attempt with the same input.
			/// </summary>
			void SaveCodeUse()
			{
				Bbh.CurrentPlayer.CodesUsed.Add("CODE_" + parentFsm._InputText, -1);
				Bbh.Server.SaveGame();
			}
		}
		#endregion
		
		#region AnimOutState Class
		private class AnimatingOutState : BaseState
		{
			/// <summary>
			/// When set, entering this state tells an open settings screen to close itself as well.
			/// Successful redeems pass true, and Close passes false.
			/// </summary>
			bool bTellSettingsToDie;
			
			public AnimatingOutState(bool bTellToDie = false)
			{
				bTellSettingsToDie = bTellToDie;
			}
			protected override void EnterState()
			{
				base.EnterState();
				
				if(bTellSettingsToDie && Bbh.SettingScreenFsm != null)
				{
					Bbh.SettingScreenFsm.SetToKillSelf();
				}
				
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out);
				
				// The delay and the per-frame handler let the out animations start before
				// WaitOnAnimation first checks whether they are still playing.
				DelayFrameUpdate(0.001f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			/// <summary>
			/// Runs every frame until both the panel and the fade Animation components have
			/// stopped. It then removes itself and destroys the whole screen.
			/// </summary>
			void WaitOnAnimation()
			{
				if(!parentFsm._MainRoot.GetComponent<UnityEngine.Animation>().isPlaying &&
					!parentFsm._Fade.GetComponent<UnityEngine.Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}
		#endregion
	}
}
