/*
 * Runs a modal keyboard-entry overlay that types into a given NGUI label while it is open. Create
 * keeps a single instance in Bbh.InputBlockerFsm, and the constructor records the label's starting
 * text and enters InitState. InitState loads and places the overlay prefab, finds its root and
 * collider, builds the key tables for the input type, then moves to IdleState. IdleState polls the
 * keyboard each frame into _EnteredText and redraws the label with a blinking caret. Enter, or a
 * click or press on the collider, writes the final text back and, after a 0.2 delay,
 * AnimatingOutState calls Destroy, which frees the prefab, clears the singleton slot and
 * broadcasts ScreenClosed.
 */
using UnityEngine;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using BelviMex.CoreClasses;
using System.Collections.Generic;
using System;

namespace BbhGame
{
	public class BbhInputBlockerFsm : LgFsm
	{
		private BbhInputBlockerFsm (InputFieldType type, UILabel targetLabel)
		{
			_InputType = type;
			_TargetLabel = targetLabel;

			// Captured before any state touches the label, so Done can put the original text back
			// when the input is empty or rejected.
			_StartText = targetLabel.text;

			SwapState (new InitState ());
		}
		/// <summary>
		/// If a blocker is already open, it is returned and the new type and label are ignored; for
		/// example, a Name call while an Email blocker is open returns the Email one.
		/// </summary>
		public static BbhInputBlockerFsm Create(InputFieldType type, UILabel targetLabel)
		{
			if(Bbh.InputBlockerFsm == null)
			{
				Bbh.InputBlockerFsm = new BbhInputBlockerFsm(type, targetLabel);
			}
			return Bbh.InputBlockerFsm;
		}
		/// <summary>
		/// Returns the raw typed text, not the lowercased or capitalised version shown in the
		/// label.
		/// </summary>
		public string GetEnteredText()
		{
			return _EnteredText;
		}
		
		public override void Destroy ()
		{
			// Teardown order: base cleanup, remove the overlay, notify the asset manager, clear
			// the singleton so the next Create builds a fresh instance, then announce the close.
			base.Destroy ();
			
			GameObject.Destroy(_MainPrefab);

			AssetManager.NotifyAssetsDeleted ();
			
			Bbh.InputBlockerFsm = null;

			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhInputBlockerFsm>(), false), false);
		}

		#region member variables
		GameObject 									_MainPrefab 					= null;
		GameObject 									_Collider 						= null;

		#endregion

		#region variables used
		UILabel										_TargetLabel					= null;
		
		string										_StartText						= null;
		
		InputFieldType 								_InputType						= InputFieldType.None;
		
		string										_EnteredText					= string.Empty;
		
		/// <summary>
		/// Keys that append a character, filled according to _InputType; only these keys (plus
		/// backspace, enter and optionally space) change the text.
		/// </summary>
		Dictionary<KeyCode, string>					_SupportedKeys					= new Dictionary<KeyCode, string>();
		Dictionary<KeyCode, string>					_NumberKeys						= new Dictionary<KeyCode, string>();
		/// <summary>
		/// Shift substitutions for the digit row, consulted only when bUseSpecialNumbers is set.
		/// </summary>
		Dictionary<KeyCode, string>					_NumberSpecialKeys				= new Dictionary<KeyCode, string>();
		bool 										bUseSpecialNumbers				= false;
		/// <summary>
		/// Space is accepted only when this is true, which BuildKeyLists sets for Name.
		/// </summary>
		bool 										bUse_Space						= false;

		#endregion
		
		class BaseState : LgNguiFsmState<BbhInputBlockerFsm>
		{
			public BaseState() {}
		}

		class InitState : BaseState
		{
			public InitState () {}
			protected override void EnterState ()
			{
				UnityEngine.Object mainPrefabAsset = AssetManager.LoadObjectFromAssetBundle ("GuiMainBundle", "InputBlocker", typeof(GameObject));
				GameObject mainGameObject = AssetManager.InstantiatePrefab (mainPrefabAsset);
				
				// Parenting under the UI root and resetting the local transform puts the overlay
				// at the root's origin at unit scale.
				mainGameObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				mainGameObject.transform.localPosition = Vector3.zero;
				mainGameObject.transform.localRotation = Quaternion.identity;
				mainGameObject.transform.localScale = Vector3.one;
				
				int layerId = LayerMask.NameToLayer("GUI_Engine");
				// NGUITools.SetLayer applies the layer to the object and all its children.
				NGUITools.SetLayer(mainGameObject, layerId);

				// Looked up by id after instantiation, so the prefab must be instantiated first;
				// the collider later receives the click and press that close the blocker.
				parentFsm._MainPrefab 							= AssetManager.FindGameObjectByUID(1437082030);
				parentFsm._Collider 							= AssetManager.FindGameObjectByUID(1437082029);

				// Must run before IdleState, whose KeyCheck reads these tables every frame.
				BuildKeyLists ();

				parentFsm._TargetLabel.color = Color.white;

				SwapState(new IdleState());
			}
			void BuildKeyLists()
			{
				//KeyCode enum for key names taken from here: http://docs.unity3d.com/Documentation/ScriptReference/KeyCode.html

				bool bAddAlphabet_Normal	= false;
				bool bAddNumbers_ShiftModded	= false;
				bool bAddCharacters2	= false;
				// Email enables letters, row and keypad digits, the @ . - characters and shift
				// substitution; Name enables letters and space only; any other type asserts and
				// adds no character keys.
				switch (parentFsm._InputType)
				{
				case InputFieldType.Email:
					//add alpha lower (alpha lower and upper are same values though so no need to add upper)
					bAddAlphabet_Normal							= true;
					
					//add number
					bAddNumbers_ShiftModded						= true;
					
					//add other characters ( . @ - )
					bAddCharacters2 							= true;

					parentFsm.bUseSpecialNumbers				= true;
					break;

				case InputFieldType.Name:
					bAddAlphabet_Normal							= true;

					parentFsm.bUse_Space = true;
					break;


				default:
					LgBaseClass.DebugAssert(false, "Add this InputFieldType: " + parentFsm._InputType, 2);
					break;
				}

				// Letters are stored lowercase; capitals for a Name are produced only in
				// UpdateLabelText.
				if(bAddAlphabet_Normal)
				{
					//The game uses normal lowercase alphabet and flips the capital version as required
					parentFsm._SupportedKeys.Add(KeyCode.A, "a");
					parentFsm._SupportedKeys.Add(KeyCode.B, "b");
					parentFsm._SupportedKeys.Add(KeyCode.C, "c");
					parentFsm._SupportedKeys.Add(KeyCode.D, "d");
					parentFsm._SupportedKeys.Add(KeyCode.E, "e");
					parentFsm._SupportedKeys.Add(KeyCode.F, "f");
					parentFsm._SupportedKeys.Add(KeyCode.G, "g");
					parentFsm._SupportedKeys.Add(KeyCode.H, "h");
					parentFsm._SupportedKeys.Add(KeyCode.I, "i");
					parentFsm._SupportedKeys.Add(KeyCode.J, "j");
					parentFsm._SupportedKeys.Add(KeyCode.K, "k");
					parentFsm._SupportedKeys.Add(KeyCode.L, "l");
					parentFsm._SupportedKeys.Add(KeyCode.M, "m");
					parentFsm._SupportedKeys.Add(KeyCode.N, "n");
					parentFsm._SupportedKeys.Add(KeyCode.O, "o");
					parentFsm._SupportedKeys.Add(KeyCode.P, "p");
					parentFsm._SupportedKeys.Add(KeyCode.Q, "q");
					parentFsm._SupportedKeys.Add(KeyCode.R, "r");
					parentFsm._SupportedKeys.Add(KeyCode.S, "s");
					parentFsm._SupportedKeys.Add(KeyCode.T, "t");
					parentFsm._SupportedKeys.Add(KeyCode.U, "u");
					parentFsm._SupportedKeys.Add(KeyCode.V, "v");
					parentFsm._SupportedKeys.Add(KeyCode.W, "w");
					parentFsm._SupportedKeys.Add(KeyCode.X, "x");
					parentFsm._SupportedKeys.Add(KeyCode.Y, "y");
					parentFsm._SupportedKeys.Add(KeyCode.Z, "z");
				}
				if(bAddNumbers_ShiftModded)
				{
					parentFsm._SupportedKeys.Add(KeyCode.Alpha0, "0");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha1, "1");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha2, "2");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha3, "3");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha4, "4");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha5, "5");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha6, "6");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha7, "7");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha8, "8");
					parentFsm._SupportedKeys.Add(KeyCode.Alpha9, "9");

					// Keypad digits produce the same characters as the row digits.
					parentFsm._SupportedKeys.Add(KeyCode.Keypad0, "0");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad1, "1");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad2, "2");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad3, "3");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad4, "4");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad5, "5");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad6, "6");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad7, "7");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad8, "8");
					parentFsm._SupportedKeys.Add(KeyCode.Keypad9, "9");
				}
				if(bAddCharacters2)
				{
					parentFsm._SupportedKeys.Add(KeyCode.At, "@");
					parentFsm._SupportedKeys.Add(KeyCode.Period, ".");
					parentFsm._SupportedKeys.Add(KeyCode.KeypadPeriod, ".");
					parentFsm._SupportedKeys.Add(KeyCode.Minus, "-");
					parentFsm._SupportedKeys.Add(KeyCode.KeypadMinus, "-");
				}

				//for numbers with shift where the key is for something different i.e. instead of 1, "!"
				parentFsm._NumberKeys.Add(KeyCode.Alpha0, "0");
				parentFsm._NumberKeys.Add(KeyCode.Alpha1, "1");
				parentFsm._NumberKeys.Add(KeyCode.Alpha2, "2");
				parentFsm._NumberKeys.Add(KeyCode.Alpha3, "3");
				parentFsm._NumberKeys.Add(KeyCode.Alpha4, "4");
				parentFsm._NumberKeys.Add(KeyCode.Alpha5, "5");
				parentFsm._NumberKeys.Add(KeyCode.Alpha6, "6");
				parentFsm._NumberKeys.Add(KeyCode.Alpha7, "7");
				parentFsm._NumberKeys.Add(KeyCode.Alpha8, "8");
				parentFsm._NumberKeys.Add(KeyCode.Alpha9, "9");
				
				// With shift held in an Email field, Alpha2 types "@" instead of "2".
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha0, ")");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha1, "!");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha2, "@");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha3, "#");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha4, "$");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha5, "%");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha6, "^");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha7, "&");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha8, "*");
				parentFsm._NumberSpecialKeys.Add(KeyCode.Alpha9, "(");
			}
		}

		class IdleState : BaseState
		{
			/// <summary>
			/// Seconds since the caret last toggled.
			/// </summary>
			float						_ShowCarrotDelta			= 0.0f;
			bool 						bShowingCarrot				= false;

			public IdleState() {}
			
			protected override void EnterState ()
			{
				// Both a click and a press on the collider end input through Done.
				SetClickHandler (parentFsm._Collider, ClickedButton_Collider);
				SetPressHandler (parentFsm._Collider, PressedButton_Collider);
			}

			void PressedButton_Collider(GameObject go, bool pressed)
			{
				Done ();
			}
			
			void ClickedButton_Collider(GameObject go)
			{
				Done ();
			}
			
			protected override void FrameUpdate ()
			{
				//Keys
				KeyCheck ();

				ShowCarrot ();
			}
			void KeyCheck()
			{
				// Only one branch runs per frame, in this order: backspace, enter, space, then the
				// key table; a frame with backspace and a letter only deletes.
				if(Input.anyKeyDown)
				{
					if(Input.GetKeyDown(KeyCode.Backspace))
					{
						if(parentFsm._EnteredText.Length > 0)
						{
							// Drops the last character; an empty text is left alone.
							parentFsm._EnteredText = parentFsm._EnteredText.Substring(0, (parentFsm._EnteredText.Length)-1);
							UpdateLabelText ();
						}
					}
					else if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
					{
						Done ();
					}
					else if(Input.GetKeyDown(KeyCode.Space) && parentFsm.bUse_Space)
					{
						// Space is added only after a non-space character, so leading and doubled
						// spaces are ignored; "ann " plus space stays "ann ".
						if(parentFsm._EnteredText.Length > 0)
						{
							if(parentFsm._EnteredText[parentFsm._EnteredText.Length-1].ToString() != " ")
							{
								parentFsm._EnteredText += " ";
								UpdateLabelText();
							}
						}
					}
					else
					{
						// Every supported key pressed in the same frame is appended, in the
						// dictionary's enumeration order.
						foreach(KeyValuePair<KeyCode, string> kvp in parentFsm._SupportedKeys)
						{
							if(Input.GetKeyDown(kvp.Key))
							{
								string strToAdd = kvp.Value;
								//If this inputBlocker allows SpecialNumbers (Email does, others dont), then we use SpecialNumbers when shift is held
								if(parentFsm.bUseSpecialNumbers)
								{
									// Letters are not in the special table, so shift never changes
									// them; they stay lowercase.
									if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
									{
										if(parentFsm._NumberSpecialKeys.ContainsKey(kvp.Key))
										{
											foreach(KeyValuePair<KeyCode, string> kvp2 in parentFsm._NumberSpecialKeys)
											{
												if(kvp.Key == kvp2.Key)
												{
													strToAdd = kvp2.Value;
													break;
												}
											}
										}
									}
								}
								
								parentFsm._EnteredText += strToAdd;

								UpdateLabelText ();
							}
						}
					}
				}
			}
			void ShowCarrot()
			{
				//Blinking Carrot
				_ShowCarrotDelta += Time.deltaTime;
				// The caret toggles when more than 0.25 seconds have gathered, and the timer
				// restarts from zero.
				if(_ShowCarrotDelta > 0.25f)
				{
					_ShowCarrotDelta = 0.0f;
					bShowingCarrot = !bShowingCarrot;
					UpdateLabelText();
				}
			}
			void UpdateLabelText()
			{
				//Edit what the label is showing here
				if(parentFsm._EnteredText.Length > 0)
				{
					// The label is rebuilt from _EnteredText on each call, so only one caret is
					// ever appended.
					string enteredTextForActualSubmission = parentFsm._EnteredText.ToLower();

					//Apply uppercase to the display label
					if(parentFsm._InputType == InputFieldType.Name)
					{
						bool bIsSpace = false;
						string checkedName = string.Empty;
						for(int i=0; i<enteredTextForActualSubmission.Length; i++)
						{
							string letter = enteredTextForActualSubmission[i].ToString();
							
							if(letter == " ")
							{
								bIsSpace = true;
							}
							else
							{
								// The first character and each letter after a space are uppercased
								// for display; "ann lee" shows as "Ann Lee".
								if ( (bIsSpace) || i == 0)
								{
									bIsSpace = false;
									letter = letter.ToUpper();
								}
							}
							
							checkedName = checkedName + letter;
							
						}
						
						enteredTextForActualSubmission = checkedName;
					}

					// The NGUI colour tag prefixes the text; empty text shows a placeholder
					// instead.
					parentFsm._TargetLabel.text = "[000000]" + enteredTextForActualSubmission;
				}
				else
				{
					parentFsm._TargetLabel.text = "[666666]type here";
				}
				
				// The caret is always appended; blinking comes from switching its colour tag.
				if(bShowingCarrot)
				{ 
					if(parentFsm._TargetLabel.text.EndsWith ("|"))
						parentFsm._TargetLabel.text.Remove(parentFsm._TargetLabel.text.Length-1);
					
					parentFsm._TargetLabel.text += "[000000]|";
				}
				else
				{
					if(parentFsm._TargetLabel.text.EndsWith ("|"))
						parentFsm._TargetLabel.text.Remove(parentFsm._TargetLabel.text.Length-1);
					
					parentFsm._TargetLabel.text += "[FFFFFF]|";
				}
			}
			bool Validate(char ch)
			{
				bool bValidated = false;
				
				if(ch == '.')
				{
					bValidated = true;
				}
				else if(ch == '@')
				{
					bValidated = true;
				}
				else if(ch >= 'A' && ch <= 'Z')
				{
					bValidated = true;
				}
				else if(ch >= 'a' && ch <= 'z')
				{
					bValidated = true;
				}
				else if(ch >= '0' && ch <= '9')
				{
					bValidated = true;
				}
				
				return bValidated;
			}
			void Done()
			{
				// Email is accepted only when non-empty and containing "@"; "bob" restores the
				// start text in grey. An accepted value is written lowercased and uncapitalised in
				// black. Other types leave the label unchanged.
				switch (parentFsm._InputType)
				{
				case InputFieldType.Email:
					if(parentFsm._EnteredText.Length > 0 && parentFsm._EnteredText.Contains("@"))
					{
						parentFsm._TargetLabel.text = parentFsm._EnteredText.ToLower();
						parentFsm._TargetLabel.color = Color.black;
					}
					else
					{
						parentFsm._TargetLabel.text = parentFsm._StartText;
						parentFsm._TargetLabel.color = Color.grey;
					}
					break;
					
				case InputFieldType.Name:
					if(parentFsm._EnteredText.Length > 0)
					{
						parentFsm._TargetLabel.text = parentFsm._EnteredText.ToLower();
						parentFsm._TargetLabel.color = Color.black;
					}
					else
					{
						parentFsm._TargetLabel.text = parentFsm._StartText;
						parentFsm._TargetLabel.color = Color.grey;
					}
					break;
				default:
					break;
				}
				
				// The 0.2 delay passes before AnimatingOutState, which destroys the whole FSM.
				SwapState (new DelaySwapState (new AnimatingOutState (), 0.2f));
				
			}
		}
		class AnimatingOutState : BaseState
		{
			public AnimatingOutState() {}
			
			protected override void EnterState ()
			{
				// Destroys the FSM immediately on entry, so no outro runs in this state.
				parentFsm.Destroy();
			}
		}
	}
}
