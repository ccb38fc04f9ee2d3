/*
 * Drives the hunt map view. A helper state machine holds scene references and movement state, and
 * its idle state does the work each frame: it pans the map camera toward a target or lets the
 * player drag it, clamps it to the map bounds, eases its orthographic size toward a zoom target
 * and moves the user marker along with it. UpdateCamTarget records a start point, a target and the
 * total distances for both the camera root and the marker, and MapMove and UserPosition spend
 * those distances frame by frame. The owning screen can set bBlockZoom to freeze zooming and bBlur
 * to fade a blur in or out on non-mobile platforms. UpdateCamTarget does nothing until EnterState
 * has found the map camera.
 */
namespace BbhGame
{
	using UnityEngine;
	using BelviMex;
	using BelviMex.CoreClasses;

	/// <summary>
	/// Its fields are shared with IdleState, which reads and writes them through parentFsm.
	/// </summary>
	internal class HuntMapHelperFsm : BelviMex.LgFsm
	{
		private BbhHuntMapScreenFsm _ControllingFsm;

		/// <summary>
		/// While true, MapZoom skips scroll, pinch and size easing, but the zoom button still
		/// changes the target size, which applies once zoom is unblocked.
		/// </summary>
		public bool bBlockZoom;
		/// <summary>
		/// Read each frame by Blur on non-mobile platforms: true ramps blur iterations up, false
		/// ramps them down and then disables the effect.
		/// </summary>
		public bool bBlur;

		/// <summary>
		/// SetZoomLevel cycles 75 → 100 → 150 → 75, mapping them to orthographic sizes 1, 1.35 and
		/// 1.7 and labelling the button with the level just chosen.
		/// </summary>
		private enum ZoomLevel
		{
			Level_75,
			Level_100,
			Level_150,
		}

		/// <summary>
		/// Set by MovingToNewMapNode and cleared by MapMove on arrival; while set, UserPosition
		/// moves the marker and presses on the map are ignored.
		/// </summary>
		private bool bMovingToNewMapNode; //for move attentuation
		/// <summary>
		/// Cleared by UpdateCamTarget; while false MapMove pans automatically and ignores dragging,
		/// once true dragging is processed.
		/// </summary>
		private bool bCamAtTargetPos; //for move attentuation

		//Map items
		private GameObject _MapCollider;
		/// <summary>
		/// The camera root is what gets panned and clamped; the camera itself only has its viewport
		/// and orthographic size changed.
		/// </summary>
		private GameObject _MapCameraRoot;
		private Camera _MapCamera;
		/// <summary>
		/// Their local positions give the outer edges that CamBounds insets by half the map
		/// widget's size.
		/// </summary>
		private GameObject _MapBounds_Left;
		private GameObject _MapBounds_Right;
		private GameObject _MapBounds_Top;
		private GameObject _MapBounds_Bottom;

		//Pan
		private Vector3 _TargetCamPosition;

		//movement interp
		private Vector3 _CamStartPos;
		/// <summary>
		/// Full displacement vector; each frame moves a fraction of it scaled by deltaTime, a speed
		/// of 2 and the attenuation.
		/// </summary>
		private Vector3 _DistanceToMove;
		/// <summary>
		/// Length of the displacement; travel ends once the summed per-frame step lengths reach it.
		/// </summary>
		private float _TotalDistanceTarget;
		private float _CurrentDistanceTravelled;
		/// <summary>
		/// Falls linearly from 1 at the start to about 0.333 at the end, so the pan slows as it
		/// arrives.
		/// </summary>
		private float _CurrentSpeedAttenuation;

		//User pos
		private GameObject _UserPositionRoot;
		private Vector3 _UserTargetPos;
		private Vector3 _UserCurrentPos;

		//movement interp
		private Vector3 _UserStartPos;
		/// <summary>
		/// Mirrors the camera interpolation for the marker, but the marker reuses the camera's
		/// attenuation rather than having its own.
		/// </summary>
		private Vector3 _UserDistanceToMove;
		private float _UserTotalDistanceTarget;
		private float _UserCurrentDistanceTravelled;

		//Zooming
		private GameObject _Zoom_Root;
		private GameObject _Zoom_Button;
		private UILabel _Zoom_ButtonLabel;
		/// <summary>
		/// Starts at 150 so the first SetZoomLevel call in EnterState wraps to 75 with a target
		/// size of 1.
		/// </summary>
		private ZoomLevel _Zoom_CurrentLevel = ZoomLevel.Level_150;

		//Constructor
		public HuntMapHelperFsm(BbhHuntMapScreenFsm controllingFsm)
		{
			_ControllingFsm = controllingFsm;
			//Change state
			SwapState(new IdleState());
		}

		/// <summary>
		/// Without an argument the target is the map node of the hunt the current player is
		/// positioned at, found by parsing that hunt's MapNodeId as an integer UID, so a
		/// non-numeric id makes int.Parse throw.
		/// </summary>
		public void UpdateCamTarget(UnityEngine.GameObject targetGo = null)
		{
			// Cleared even when the camera isn't found yet, so IsCamAtTargetPos reports false
			// until MapMove next finishes a pan.
			bCamAtTargetPos = false;
			if (_MapCamera != null)
			{
				_CamStartPos = _MapCameraRoot.transform.position;
				if (targetGo != null)
				{
					_TargetCamPosition = targetGo.transform.position;
				}
				else
				{
					_TargetCamPosition = AssetManager.FindGameObjectByUID(int.Parse(HuntData.GetHuntById(Bbh.CurrentPlayer.MapPositionHuntUid).MapNodeId)).transform.position;
				}
				_DistanceToMove = _TargetCamPosition - _CamStartPos;
				// A zero distance is fine: MapMove's check of 0 < 0 fails, so it goes straight to
				// its arrival branch without dividing by zero.
				_TotalDistanceTarget = Vector3.Distance(_TargetCamPosition, _CamStartPos);
				_CurrentDistanceTravelled = 0f;
				_CurrentSpeedAttenuation = 1f;

				// The marker travels to the same point as the camera, starting from wherever it
				// currently is.
				_UserTargetPos = _TargetCamPosition;
				_UserStartPos = _UserPositionRoot.transform.position;
				_UserTotalDistanceTarget = Vector3.Distance(_UserTargetPos, _UserStartPos);
				_UserCurrentDistanceTravelled = 0f;
				_UserDistanceToMove = _UserTargetPos - _UserStartPos;
			}
		}
		/// <summary>
		/// True only between MapMove's arrival branch and the next UpdateCamTarget call.
		/// </summary>
		public bool IsCamAtTargetPos() { return bCamAtTargetPos; }

		public void MovingToNewMapNode()
		{
			UpdateCamTarget();
			// Set after retargeting, so the marker's start and distances are already fresh when
			// UserPosition starts moving it.
			bMovingToNewMapNode = true;
		}

		/// <summary>
		/// The only state of this machine; the drag, bounds, zoom, blur and pinch fields live on
		/// the state instance.
		/// </summary>
		class IdleState : LgNguiFsmState<HuntMapHelperFsm >
		{

			/// <summary>
			/// Drag positions are computed from these press-time values rather than from per-frame
			/// deltas.
			/// </summary>
			Vector3 _DragCam_MouseStartPosition;
			Vector3 _DragCam_CamStartPosition;
			bool _bDraggingCam;

			//Camera bounds
			private float _XPos;
			/// <summary>
			/// Scratch values written by both MapMove and CamBounds.
			/// </summary>
			private float _YPos;
			private float _ZPos;
			private float _TopBounds;
			private float _BottomBounds;
			private float _LeftBounds;
			private float _RightBounds;

			//Zooming
			private bool _bCanZoomCam;
			/// <summary>
			/// Refreshed from the camera's orthographic size at the start of every MapZoom.
			/// </summary>
			private float _Zoom_CurrentScale;
			private float _Zoom_TargetScale;
			private float _Zoom_NewSize;
			private float _StartingMapScale = 1f;
			/// <summary>
			/// The same range as the button levels, 1 to 1.7.
			/// </summary>
			private float _Zoom_MaxSize = 1.7f;
			private float _Zoom_MinSize = 1f;
			private float _ZoomAtinuation = 3f;
			private float _PreviousZoomWheelAxis;

			//user pos 
			private float _MoveAttenuation;

			//user pos		
			private bool _bRecievedMyImage;
			private Texture _MyImage;
			private float _GetMyImageDelay;

			//blur
			private UnityStandardAssets.ImageEffects.Blur _BlurEffect;
			/// <summary>
			/// A float counter truncated to whole blur iterations.
			/// </summary>
			private float _BlurDelta;

			private Vector3 _PlayerAvatarPos;

			private bool bPinchZooming;
			/// <summary>
			/// Captured on the first two-finger frame; later frames compare against it, not against
			/// the previous frame.
			/// </summary>
			private float _PinchStartDis;
			private float _PinchCurrentDis;

			//Constructor and initialisation
			protected override void EnterState()
			{
				// If _MapCamera is still unset, this call does nothing; the call after the lookups
				// below computes the real target.
				parentFsm.UpdateCamTarget();
				//Map Items
				parentFsm._MapCollider = AssetManager.FindGameObjectByUID(1425931667);
				parentFsm._MapCameraRoot = AssetManager.FindGameObjectByUID(1429564227);

				//This initialises the map at the 'no message' state
				parentFsm._MapCameraRoot.transform.position = parentFsm._TargetCamPosition;

				parentFsm._MapCamera = AssetManager.FindGameObjectByUID(1425936951).GetComponent<Camera>();
				// Limits the map camera's viewport to the left 80% of the screen width at full
				// height.
				parentFsm._MapCamera.rect = new Rect(0f, 0f, 0.8f, 1f);

				parentFsm._MapBounds_Left = AssetManager.FindGameObjectByUID(1425940848);
				parentFsm._MapBounds_Right = AssetManager.FindGameObjectByUID(1425940850);
				parentFsm._MapBounds_Top = AssetManager.FindGameObjectByUID(1425940849);
				parentFsm._MapBounds_Bottom = AssetManager.FindGameObjectByUID(1425940851);

				// _BlurEffect stays null on iOS and Android, which is why FrameUpdate guards the
				// Blur call with the same check.
				if (!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid())
				{
					_BlurEffect = parentFsm._MapCamera.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
					_BlurEffect.blurSpread = 0f;
					_BlurEffect.iterations = 0;
				}

				//User Position						
				parentFsm._UserPositionRoot = AssetManager.FindGameObjectByUID(1429206168);

				//This initialises the user pos at the 'no message' state
				parentFsm._UserPositionRoot.transform.position = parentFsm._UserTargetPos;

				// Now both the camera and the user root exist, so the target is computed for real;
				// the marker is snapped onto it, while the camera root pans there through MapMove.
				parentFsm.UpdateCamTarget();

				//This initialises the user pos at the 'no message' state
				parentFsm._UserPositionRoot.transform.position = parentFsm._UserTargetPos;


				//Zooming
				_Zoom_CurrentScale = _StartingMapScale;
				// Both start equal, so no easing happens until scroll, pinch or the button moves
				// the target.
				_Zoom_TargetScale = _StartingMapScale;

				parentFsm._Zoom_Root = AssetManager.FindGameObjectByUID(1432736496);
				parentFsm._Zoom_Button = AssetManager.FindGameObjectByUID(1432736497);
				parentFsm._Zoom_ButtonLabel = AssetManager.FindGameObjectByUID(1432736498).GetComponent<UILabel>();

				int layer = LayerMask.NameToLayer("GUI");
				// Moves the zoom widget's parent onto the GUI layer and points its grandparent's
				// UIAnchor at a separate camera so it anchors to that view.
				NGUITools.SetLayer(parentFsm._Zoom_Root.transform.parent.gameObject, layer);
				parentFsm._Zoom_Root.transform.parent.transform.parent.GetComponent<UIAnchor>().uiCamera = AssetManager.FindGameObjectByUID(1430168513).GetComponent<Camera>();

				SetZoomLevel();
				SetClickHandler(parentFsm._Zoom_Button, ClickedButton_Zoom);

				// Runs one round of updates immediately so position, size and marker apply before
				// the first FrameUpdate.
				MapMove();
				MapZoom();

				//User
				UserPosition();

				SetHoverHandler(parentFsm._MapCollider, OnHover_ScaleMap);
				SetPressHandler(parentFsm._MapCollider, OnPress_MoveMap);
			}

			//Frame Update
			protected override void FrameUpdate()
			{
				// Panning or dragging runs before CamBounds so the new position is clamped in the
				// same frame, using the size from the previous frame's zoom.
				MapMove();
				CamBounds();
				MapZoom();
				UserPosition();

				if (!LgBaseClass.IsIos() && !LgBaseClass.IsAndroid())
				{
					Blur();
				}
			}

			/// <summary>
			/// Plays a fade-out on the button's Flash child, then advances to the next zoom level.
			/// </summary>
			void ClickedButton_Zoom(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();

				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);

				SetZoomLevel();
			}

			void SetZoomLevel()
			{
				switch (parentFsm._Zoom_CurrentLevel)
				{
					case ZoomLevel.Level_75:
						{
							parentFsm._Zoom_ButtonLabel.text = "100%";
							_Zoom_TargetScale = 1.35f;
							parentFsm._Zoom_CurrentLevel = ZoomLevel.Level_100;
						}
						break;
					case ZoomLevel.Level_100:
						{
							parentFsm._Zoom_ButtonLabel.text = "150%";
							_Zoom_TargetScale = 1.7f;
							parentFsm._Zoom_CurrentLevel = ZoomLevel.Level_150;
						}
						break;
					case ZoomLevel.Level_150:
						{
							parentFsm._Zoom_ButtonLabel.text = "75%";
							_Zoom_TargetScale = 1f;
							parentFsm._Zoom_CurrentLevel = ZoomLevel.Level_75;
						}
						break;
					// Not reached with the three current enum values; it asserts and falls back to
					// the 75 level.
					default:
						{
							LgBaseClass.DebugAssert(false, "Add support for this zoom level: " + parentFsm._Zoom_CurrentLevel, 2);
							parentFsm._Zoom_ButtonLabel.text = "75%";
							_Zoom_TargetScale = 1f;
							parentFsm._Zoom_CurrentLevel = ZoomLevel.Level_75;
						}
						break;
				}
			}

			/// <summary>
			/// Ramping up first enables the effect, then adds one iteration per frame up to 10.
			/// Ramping down from 10 goes 8, 7, 5, 4, 2, 1, 0 (at -0.5), then disables the effect,
			/// leaving the counter at -0.5.
			/// </summary>
			void Blur()
			{
				if (parentFsm.bBlur)
				{
					if (_BlurEffect.enabled)
					{
						if (_BlurDelta < 10f)
						{
							_BlurDelta += 1f;
							_BlurEffect.iterations = (int)_BlurDelta;
						}
					}
					else
					{
						_BlurEffect.enabled = true;
					}
				}
				else
				{
					if (_BlurEffect.enabled)
					{
						if (_BlurDelta > 0)
						{
							_BlurDelta -= 1.5f;
							_BlurEffect.iterations = (int)_BlurDelta;
						}
						else
						{
							_BlurEffect.enabled = false;
						}
					}
				}
			}

			void OnHover_ScaleMap(GameObject go, bool hover)
			{
				if (hover)
				{
					_bCanZoomCam = true;
				}
			}

			/// <summary>
			/// Only records the start of a drag; MapMove ends it. On a device the first touch is
			/// used, in the editor and on desktop the mouse.
			/// </summary>
			void OnPress_MoveMap(GameObject go, bool pressed)
			{
				if (pressed && !parentFsm.bMovingToNewMapNode)
				{

					_bDraggingCam = true;
					_DragCam_CamStartPosition = parentFsm._MapCameraRoot.transform.localPosition;
					if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
					{
						if (!LgBaseClass.IsEditor())
						{
							_DragCam_MouseStartPosition = Input.touches[0].position;
						}
						else
						{
							_DragCam_MouseStartPosition = Input.mousePosition;
						}
					}
					else
					{
						_DragCam_MouseStartPosition = Input.mousePosition;
					}
				}
			}

			/// <summary>
			/// Steps the marker with the same formula as the camera. Once the summed steps reach
			/// the total it is snapped to the camera target and stays there until MapMove clears
			/// the flag.
			/// </summary>
			void UserPosition()
			{
				if (parentFsm.bMovingToNewMapNode)
				{
					Vector3 _DeltaSpeed;
					float _Speed = 2f;
					_DeltaSpeed = parentFsm._UserDistanceToMove * Time.deltaTime * _Speed * parentFsm._CurrentSpeedAttenuation;
					Vector3 _NewPos = parentFsm._UserPositionRoot.transform.position;
					Vector3 FinalPosition = _NewPos + _DeltaSpeed;
					float distanceThisFrame = Vector3.Distance(FinalPosition, parentFsm._UserPositionRoot.transform.position);

					// Z is kept so the marker stays on its depth plane.
					parentFsm._UserPositionRoot.transform.position = new Vector3(FinalPosition.x, FinalPosition.y, _NewPos.z);//doesn't manpulate the z as the camera is ortho.
					parentFsm._UserCurrentDistanceTravelled += distanceThisFrame;

					if (parentFsm._UserCurrentDistanceTravelled >= parentFsm._UserTotalDistanceTarget)
					{
						parentFsm._UserPositionRoot.transform.position = parentFsm._TargetCamPosition;
					}
				}
			}

			void MapMove()
			{
				#region pan_camera

				if (!parentFsm.bCamAtTargetPos)
				{
					if (parentFsm._CurrentDistanceTravelled < parentFsm._TotalDistanceTarget)
					{
							// For example, with 3 of 6 units travelled the attenuation is 1 - 0.5
							// / 1.5 ≈ 0.667, and at 60 fps this frame moves (1/60) × 2 × 0.667 ≈
							// 2.2% of the displacement, about 0.13 units.
							parentFsm._CurrentSpeedAttenuation = 1 - ((parentFsm._CurrentDistanceTravelled / parentFsm._TotalDistanceTarget) / 1.5f);
							parentFsm.bCamAtTargetPos = false;
							Vector3 _DeltaSpeed;
							float _Speed = 2f;
							_DeltaSpeed = parentFsm._DistanceToMove * Time.deltaTime * _Speed * parentFsm._CurrentSpeedAttenuation;
							Vector3 _NewPos = parentFsm._MapCameraRoot.transform.position;
							Vector3 FinalPosition = _NewPos + _DeltaSpeed;
							float distanceThisFrame = Vector3.Distance(FinalPosition, parentFsm._MapCameraRoot.transform.position);

							parentFsm._MapCameraRoot.transform.position = new Vector3(FinalPosition.x, FinalPosition.y, _NewPos.z);//doesn't manpulate the z as the camera is ortho.
							parentFsm._CurrentDistanceTravelled += distanceThisFrame;

							if (parentFsm._CurrentDistanceTravelled >= parentFsm._TotalDistanceTarget)
							{
								// Snaps away any overshoot from the last step.
								parentFsm._MapCameraRoot.transform.position = parentFsm._TargetCamPosition;
							}

					}
					else
					{
						// Arrival hands control to dragging and ends the marker's move.
						parentFsm.bCamAtTargetPos = true;
						parentFsm.bMovingToNewMapNode = false;
						parentFsm._MapCameraRoot.transform.position = parentFsm._TargetCamPosition;
						_PlayerAvatarPos = parentFsm._TargetCamPosition;
					}
				}
				else
				{
					//Release drag cam
					if (!Input.GetMouseButton(0) || (Input.touchCount > 1)) { _bDraggingCam = false; }

					// The drag ends when mouse button 0 is up or a second finger lands, so
					// pinching doesn't also pan.
					if (_bDraggingCam)
					{
						if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
						{
							if (!LgBaseClass.IsEditor())
							{
								// The screen offset in pixels is scaled by the orthographic size
								// and subtracted: dragging 10 pixels right at size 1.35 moves the
								// camera's local x by -13.5.
								_XPos = _DragCam_CamStartPosition.x - ((Input.touches[0].position.x - _DragCam_MouseStartPosition.x) * parentFsm._MapCamera.orthographicSize);
								_YPos = _DragCam_CamStartPosition.y - ((Input.touches[0].position.y - _DragCam_MouseStartPosition.y) * parentFsm._MapCamera.orthographicSize);
								_ZPos = _DragCam_CamStartPosition.z;
							}
							else
							{
								_XPos = _DragCam_CamStartPosition.x - ((Input.mousePosition.x - _DragCam_MouseStartPosition.x) * parentFsm._MapCamera.orthographicSize);
								_YPos = _DragCam_CamStartPosition.y - ((Input.mousePosition.y - _DragCam_MouseStartPosition.y) * parentFsm._MapCamera.orthographicSize);
								_ZPos = _DragCam_CamStartPosition.z - ((Input.mousePosition.z - _DragCam_MouseStartPosition.z) * parentFsm._MapCamera.orthographicSize);
							}
						}
						else
						{
							_XPos = _DragCam_CamStartPosition.x - ((Input.mousePosition.x - _DragCam_MouseStartPosition.x) * parentFsm._MapCamera.orthographicSize);
							_YPos = _DragCam_CamStartPosition.y - ((Input.mousePosition.y - _DragCam_MouseStartPosition.y) * parentFsm._MapCamera.orthographicSize);
							_ZPos = _DragCam_CamStartPosition.z - ((Input.mousePosition.z - _DragCam_MouseStartPosition.z) * parentFsm._MapCamera.orthographicSize);
						}

						parentFsm._MapCameraRoot.transform.localPosition = new Vector3(_XPos, _YPos, _ZPos);
						// Keeps the target in sync with the dragged world position.
						parentFsm._TargetCamPosition = parentFsm._MapCameraRoot.transform.position;
					}
				}
				#endregion pan_camera
			}

			void CamBounds()
			{
				// Edges are inset by half the map widget's size times the orthographic size; for
				// example, a height of 200 at size 1.7 puts the top limit 170 below the top
				// marker.
				_TopBounds = parentFsm._MapBounds_Top.transform.localPosition.y - ((parentFsm._MapCollider.GetComponent<UIWidget>().height / 2f) * parentFsm._MapCamera.orthographicSize);
				_BottomBounds = parentFsm._MapBounds_Bottom.transform.localPosition.y + ((parentFsm._MapCollider.GetComponent<UIWidget>().height / 2f) * parentFsm._MapCamera.orthographicSize);
				_LeftBounds = parentFsm._MapBounds_Left.transform.localPosition.x + ((parentFsm._MapCollider.GetComponent<UIWidget>().width / 2f) * parentFsm._MapCamera.orthographicSize);
				_RightBounds = parentFsm._MapBounds_Right.transform.localPosition.x - ((parentFsm._MapCollider.GetComponent<UIWidget>().width / 2f) * parentFsm._MapCamera.orthographicSize);

				_XPos = Mathf.Clamp(parentFsm._MapCameraRoot.transform.localPosition.x, _LeftBounds, _RightBounds);
				_YPos = Mathf.Clamp(parentFsm._MapCameraRoot.transform.localPosition.y, _BottomBounds, _TopBounds);
				_ZPos = parentFsm._MapCameraRoot.transform.localPosition.z;

				parentFsm._MapCameraRoot.transform.localPosition = new Vector3(_XPos, _YPos, _ZPos);
			}

			void MapZoom()
			{
				if (!parentFsm.bBlockZoom)
				{
					#region Map_Zoom

					// Reading the actual size makes each step proportional to the current zoom.
					_Zoom_CurrentScale = parentFsm._MapCamera.orthographicSize;

					if (Input.GetAxis("Mouse ScrollWheel") > 0f)
					{
						// Scrolling up shrinks the size (zooms in); at 60 fps and size 1.35 one
						// frame changes it by about (1/60) × 3 × 1.35 ≈ 0.0675.
						_Zoom_TargetScale -= Time.deltaTime * _ZoomAtinuation * _Zoom_CurrentScale;
					}
					else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
					{
						_Zoom_TargetScale += Time.deltaTime * _ZoomAtinuation * _Zoom_CurrentScale;
					}

					if (LgBaseClass.IsIos() || LgBaseClass.IsAndroid())
					{
						if (!LgBaseClass.IsEditor())
						{
							if (Input.touchCount > 1)
							{
								if (!bPinchZooming)
								{
									bPinchZooming = true;
									_PinchStartDis = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);

								}
								else
								{
									_PinchCurrentDis = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
									// Fingers closer than at the start grow the size, and
									// otherwise it shrinks, every frame until the fingers lift;
									// equal distances shrink it.
									if (_PinchCurrentDis < _PinchStartDis)
									{
										_Zoom_TargetScale += Time.deltaTime * _ZoomAtinuation * _Zoom_CurrentScale;
									}
									else
									{
										_Zoom_TargetScale -= Time.deltaTime * _ZoomAtinuation * _Zoom_CurrentScale;
									}
								}
							}
							else
							{
								bPinchZooming = false;
							}
						}
					}

					// Clamps button, scroll and pinch targets alike to 1 to 1.7.
					_Zoom_TargetScale = Mathf.Clamp(_Zoom_TargetScale, _Zoom_MinSize, _Zoom_MaxSize);

					if (_Zoom_CurrentScale != _Zoom_TargetScale)
					{
						float difference = _Zoom_TargetScale - _Zoom_CurrentScale;

						if (difference < 0) { difference *= -1; }
						if (difference < 0.001f)
						{
							// Within 0.001 the easing ends by adopting the current size as the
							// target.
							_Zoom_NewSize = _Zoom_TargetScale = _Zoom_CurrentScale;
						}
						else
						{
							// Covers 10% of the remaining gap each frame: from 1 toward 1.7 it
							// goes 1.07, 1.133 and so on.
							_Zoom_NewSize = Mathf.Clamp(_Zoom_CurrentScale + ((_Zoom_TargetScale - _Zoom_CurrentScale) * 0.1f), _Zoom_MinSize, _Zoom_MaxSize);
						}

						parentFsm._MapCamera.orthographicSize = _Zoom_NewSize;
					}
					#endregion
				}
			}
		}
	}
}
