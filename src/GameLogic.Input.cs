/*
 * Turns gamepad and touch input into map moves and menu focus changes, and drives the idle
 * animations of the menu and in-game characters. Update reads the axes and buttons each frame and
 * routes presses to the A, Back and Start handlers. It also tracks one finger for floor presses
 * and clicks, and turns stick deflection into PressX or PressY calls with a hold-to-repeat timer
 * in padRepeat. PressX and PressY move the map during play and, in menus, shift the focused item
 * ActiveUIITem to the nearest item in the pressed direction. FixedUpdate advances the character
 * animation state machines and reports a finger held on the floor, while the world and level
 * choosers parse the pressed button's name, offer unlocks for locked content and fill the level
 * grid from pooled markers.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;

public partial class GameLogic : MonoBehaviour {

	/* 
	 * INPUT CONTROL & BUTTONS
	 */
	
	private void PressX(float sign) {
		// Handles a horizontal stick press, where sign is +1 or -1 and a positive sign looks for
		// items with greater x. The map moves only on the first frame of a press, when padRepeat
		// is 0. Scrollbars and menu focus act again once the hold passes 0.8 s, so holding the
		// stick keeps scrolling or stepping through items.
		if (!paused && !gamepaused && padRepeat == 0) {
			controladorMapa.moveX(sign);
		}
		// A focused horizontal scrollbar takes the press itself, and menu navigation runs only
		// when no such scrollbar is focused.
		if (ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.ScrollbarH) {
			if (padRepeat == 0 || padRepeat > 0.8f) {
				if (sign > 0) {
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollDownFixed();
				} else {
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollUpFixed();
				}
			}
		} else if (paused || gamepaused) {
			if (padRepeat == 0 || padRepeat > 0.8f) {
				// Focus stays put while a menu loads, a level ends or menus animate, and when no
				// menu is open.
				if (!LoadingMenu && !endingLevel && !MenuTransition && ActiveMenu != null) {
					float firstX, otherX, distX;
					tk2dUIItem closestUIITem;
					Component[] allMenuItems = ActiveMenu.GetComponentsInChildren<tk2dUIItem>();
					closestUIITem = null;
					// An open error dialog pins focus to its BtnOK, so any direction lands there,
					// and the click plays only if focus actually changed.
					if (showingError) {
						closestUIITem = MenuError.Find("BtnOK").GetComponent<tk2dUIItem>();
						if (ActiveUIITem != closestUIITem) {
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) {
								ActiveUIITem.Exit();
							}
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					} else if (ActiveUIITem != null) {
						firstX = ActiveUIITem.transform.position.x;
						distX = 9999999f;
						// Scores each selectable item lying in the pressed direction by its x
						// distance plus its y offset, and keeps the lowest score. Items at the
						// same x are skipped. Example with focus at (0,0) pressing right: an item
						// at (1,0.5) scores 1.5 and one at (2,0) scores 2, so the first wins. An
						// item at (-1,0) gives a negative product and is ignored.
						foreach (tk2dUIItem tmpUIITem in allMenuItems) {
							if (tmpUIITem != ActiveUIITem && tmpUIITem.Selectable != tk2dUIItem.SelectableUI.None) {
								if (!Mathf.Approximately(ActiveUIITem.transform.position.x,tmpUIITem.transform.position.x)) {
									otherX = (tmpUIITem.transform.position.x - firstX) * sign;
									if (otherX > 0) {
										otherX = Mathf.Abs(otherX) + Mathf.Abs(ActiveUIITem.transform.position.y - tmpUIITem.transform.position.y);
										if (otherX < distX) {
											closestUIITem = tmpUIITem;
											distX = otherX;
										}
									}
								}
							}
						}
						if (closestUIITem != null) {
							MasterAudio.PlaySoundAndForget("Click");
							ActiveUIITem.Exit();
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					}
					// With no item in that direction, or nothing focused, focus wraps around. (x -
					// 9999) * sign is smallest for the leftmost item when sign is positive and for
					// the rightmost when it is negative.
					if (closestUIITem == null) {
						distX = 9999999f;
						closestUIITem = null;
						foreach (tk2dUIItem tmpUIITem in allMenuItems) {
							if (tmpUIITem != ActiveUIITem && tmpUIITem.Selectable != tk2dUIItem.SelectableUI.None && (ActiveUIITem == null || !Mathf.Approximately(ActiveUIITem.transform.position.x,tmpUIITem.transform.position.x))) {
								otherX = (tmpUIITem.transform.position.x - 9999) * sign;
								if (otherX < distX) {
									closestUIITem = tmpUIITem;
									distX = otherX;
								}
							}
						}
						if (closestUIITem != null) {
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) {
								ActiveUIITem.Exit();
							}
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					}
					// On scrollable screens the scroll position follows the focused item. Here the
					// percent is (-localY - 0.0477746) / 7.5078874, so an item at local y -3.8
					// scrolls to about 0.5. The world and level screens below do the same with x
					// and y and their own constants.
					if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Button) {
						firstX = -ActiveUIITem.transform.localPosition.y - 0.0477746f;
						LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstX / 7.5078874f);
					}
					if (ActiveMenu == ChooseWorldScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Star) {
						firstX = ActiveUIITem.transform.localPosition.x - 0.015f;
						ChooseWorldScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstX / 1.35f);
					}
					if (ActiveMenu == ChooseLevelScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Level) {
						firstX = -ActiveUIITem.transform.localPosition.y - 0.045f;
						ChooseLevelScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstX / 8.043f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Vertical counterpart of PressX: a positive sign looks for items with greater y. The map call
	/// sits inside the repeat check but still fires only when padRepeat is 0, so the map moves once
	/// per press.
	/// </summary>
	private void PressY(float sign) {
		if (!paused && !gamepaused) {
			if (padRepeat == 0 || padRepeat > 0.8f) {
				if (padRepeat == 0) {
				controladorMapa.moveY(sign);
				}
			}
		}
		// A focused vertical scrollbar scrolls up for a positive sign and down for a negative one.
		if (ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.ScrollbarV) {
			if (padRepeat == 0 || padRepeat > 0.8f) {
				if (sign > 0) {
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollUpFixed();
				} else {
					ActiveUIITem.transform.GetComponent<tk2dUIScrollbar>().ScrollDownFixed();
				}
			}
		} else if (paused || gamepaused) {
			if (padRepeat == 0 || padRepeat > 0.8f) {
				if (!LoadingMenu && !endingLevel && !MenuTransition && ActiveMenu != null) {
					float firstY, otherY, distY;
					tk2dUIItem closestUIITem;
					Component[] allMenuItems = ActiveMenu.GetComponentsInChildren<tk2dUIItem>();
					closestUIITem = null;
					if (showingError) {
						closestUIITem = MenuError.Find("BtnOK").GetComponent<tk2dUIItem>();
						if (ActiveUIITem != closestUIITem) {
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) {
								ActiveUIITem.Exit();
							}
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					} else if (ActiveUIITem != null) {
						firstY = ActiveUIITem.transform.position.y;
						distY = 9999999f;
						// Same scoring as PressX with the axes swapped: y distance in the pressed
						// direction plus x offset. Items at the same y give 0 and fail the strict
						// > 0 test.
						foreach (tk2dUIItem tmpUIITem in allMenuItems) {
							if (tmpUIITem != ActiveUIITem && tmpUIITem.Selectable != tk2dUIItem.SelectableUI.None) {
								otherY = (tmpUIITem.transform.position.y - firstY) * sign;
								if (otherY > 0) {
									otherY = Mathf.Abs(otherY) + Mathf.Abs(ActiveUIITem.transform.position.x - tmpUIITem.transform.position.x);
									if (otherY < distY) {
										closestUIITem = tmpUIITem;
										distY = otherY;
									}
								}
							}
						}
						if (closestUIITem != null) {
							MasterAudio.PlaySoundAndForget("Click");
							ActiveUIITem.Exit();
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					}
					// Wrap-around: a positive sign picks the item with the lowest y and a negative
					// sign the one with the greatest y. Unlike PressX, this pass does not exclude
					// items that share the focused item's position on the axis. AButtonPressed
					// calls this with -1 when nothing is focused, so focus starts on the item with
					// the greatest y.
					if (closestUIITem == null) {
						distY = 9999999f;
						closestUIITem = null;
						foreach (tk2dUIItem tmpUIITem in allMenuItems) {
							if (tmpUIITem != ActiveUIITem && tmpUIITem.Selectable != tk2dUIItem.SelectableUI.None) {
								otherY = (tmpUIITem.transform.position.y - 9999) * sign;
								if (otherY < distY) {
									closestUIITem = tmpUIITem;
									distY = otherY;
								}
							}
						}
						if (closestUIITem != null) {
							MasterAudio.PlaySoundAndForget("Click");
							if (ActiveUIITem != null) {
								ActiveUIITem.Exit();
							}
							ActiveUIITem = closestUIITem;
							ActiveUIITem.Select();
						}
					}
					if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Button) {
						firstY = -ActiveUIITem.transform.localPosition.y - 0.0477746f;
						LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstY / 7.5078874f);
					}
					if (ActiveMenu == ChooseWorldScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Star) {
						firstY = ActiveUIITem.transform.localPosition.x - 0.015f;
						ChooseWorldScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstY / 1.35f);
					}
					if (ActiveMenu == ChooseLevelScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Level) {
						firstY = -ActiveUIITem.transform.localPosition.y - 0.045f;
						ChooseLevelScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(firstY / 8.043f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each fixed step counts down an animation timer. States 1 and 4 are the two idle poses, and
	/// 2, 3 and 5 to 7 are actions. 11 leads from A to B and 12 from B to A. When the timer
	/// expires, a new random wait of 3.4 to 8.5 s is drawn. From an idle state a random action
	/// replaces that wait with the clip's length, and every other state falls back to its idle (11
	/// to 4, 12 to 1) and keeps the random wait.
	/// </summary>
	private void FixedUpdate() {
		int randAnim;
		//LEFT CHARACTER ANIM
		if (paused && menuCharAnimTime > 0) {
			// The menu machine runs only while paused with a positive timer. An expired timer is
			// refilled at once, so it stays positive; otherwise the in-game timer in the else
			// branch runs.
			menuCharAnimTime -= Time.fixedDeltaTime;
			if (menuCharAnimTime <= 0) {
				menuCharAnimTime = UnityEngine.Random.Range(3.4f, 8.5f);
				switch (menuCharAnimState) {
				case 1: //A::IDLE
					// Range(1, 4) excludes 4, so crying has a 2 in 3 chance and switching to the B
					// pose 1 in 3.
					randAnim = UnityEngine.Random.Range(1, 4); //[1, 3]
					switch (randAnim) {
					case 1: //A::CRY
					case 2:
						menuCharAnimState = 2; //state
						menuCharAnim.CrossFade("A_cry");
						menuCharAnimTime = 1.967f; //animCliplength
						menuCharAnim.CrossFadeQueued("A_idle");
						break;
					case 3: //A::ATOB
						menuCharAnimState = 11;
						// Speed is set back to 1 because the B-to-A move plays this same clip with
						// speed -1.
						menuCharAnim["AtoB"].speed = 1;
						menuCharAnim.CrossFade("AtoB");
						menuCharAnimTime = 1.25f;
						menuCharAnim.CrossFadeQueued("B_idle");
						break;
					}
					break;
				case 2: //A::CRY
				case 3: //A::PUNCH
				case 12: //A::BTOA				
					menuCharAnimState = 1; 
					break;
				case 5: //B::WASH
				case 6: //B::CRY
				case 7: //B::PICKS
				case 11: //A::ATOB		
					menuCharAnimState = 4;
					break;
				case 4: //B::IDLE
					randAnim = UnityEngine.Random.Range(1, 5); //[1, 4]
					switch (randAnim) {
					case 1: //B::WASH
						menuCharAnimState = 5; //state
						menuCharAnim.CrossFade("B_wash");
						menuCharAnimTime = 3.967f; //animClipLength
						menuCharAnim.CrossFadeQueued("B_idle");
						break;
					case 2: //B::CRY
						menuCharAnimState = 6;
						menuCharAnim.CrossFade("B_cry");
						menuCharAnimTime = 1.967f;
						menuCharAnim.CrossFadeQueued("B_idle");
						break;
					case 3: //B::PICKS
						menuCharAnimState = 7;
						menuCharAnim.CrossFade("B_picks");
						menuCharAnimTime = 1.967f;
						menuCharAnim.CrossFadeQueued("B_idle");
						break;
					case 4:	//B::BTOA
						menuCharAnimState = 12;
						menuCharAnim.CrossFade("AtoB");
						// Plays AtoB backwards: speed -1, with time 1.3 so the reversed playback
						// starts 1.3 s into the clip.
						menuCharAnim["AtoB"].speed = -1;
						menuCharAnim["AtoB"].time = 1.3f;
						menuCharAnimTime = 1.25f;
						menuCharAnim.CrossFadeQueued("A_idle");
						break;
					}
					break;
				}
			} else {
				//Punch by touching
				if (menuCharTouched) {
					// A touch on the character, flagged by Update, makes the A idle pose punch
					// left or right at random and switches the B idle pose back to A. Touches
					// during any other state are lost, because the flag is cleared below every
					// step.
					if (menuCharAnimState == 1 || menuCharAnimState == 4) {
						if (menuCharAnimState == 1) {
							menuCharAnimState = 3;
							menuCharAnimTime = 0.592f;
							if (UnityEngine.Random.Range(0, 2) == 0) {
								menuCharAnim.CrossFade("A_punch_L");
							} else {
								menuCharAnim.CrossFade("A_punch_R");
							}
							menuCharAnim.CrossFadeQueued("A_idle");
						} else {
							menuCharAnimState = 12;
							menuCharAnim.CrossFade("AtoB");
							menuCharAnim["AtoB"].speed = -1;
							menuCharAnim["AtoB"].time = 1.3f;
							menuCharAnimTime = 1.25f;
							menuCharAnim.CrossFadeQueued("A_idle");
						}
					}
				}	//Punch by butterfly
				else if (menuCharAnimState == 1 && Vector3.Distance(menuCharFinger.position, new Vector3(menuButterfly.position.x, menuButterfly.position.y, menuCharFinger.position.z)) <= 0.22f) {
					// Without a touch, the A idle pose also punches when the character's finger
					// comes within 0.22 units of the butterfly. The distance uses x and y only,
					// since the butterfly's z is replaced by the finger's. A local y rotation of 0
					// to 180 degrees gives the right punch, any other gives the left.
					menuCharAnimState = 3;
					menuCharAnimTime = 0.592f;
					if (menuButterfly.localEulerAngles.y >= 0 && menuButterfly.localEulerAngles.y <= 180) {
						menuCharAnim.CrossFade("A_punch_R");
					} else {
						menuCharAnim.CrossFade("A_punch_L");
					}
					menuCharAnim.CrossFadeQueued("A_idle");
				}
			}
			// Cleared every menu step, so a touch counts only for the fixed step that follows it.
			menuCharTouched = false;
		} else {
			// In-game character: the same states and clips, but from A idle, crying and switching
			// to B each have a 1 in 2 chance. There is no touch or butterfly punch.
			charAnimTime -= Time.fixedDeltaTime;
			if (charAnimTime <= 0) {
				charAnimTime = UnityEngine.Random.Range(3.4f, 8.5f);
				switch (charAnimState) {
					
				case 1: //A::IDLE
					
					randAnim = UnityEngine.Random.Range(1, 3); //[1, 2]
					switch (randAnim) {
					case 1: //A::CRY
						charAnimState = 2; //state
						charAnim.CrossFade("A_cry");
						charAnimTime = 1.967f; //animClipLength
						charAnim.CrossFadeQueued("A_idle");
						break;
					case 2: //A::ATOB
						charAnimState = 11;
						charAnim["AtoB"].speed = 1;
						charAnim.CrossFade("AtoB");
						charAnimTime = 1.25f;
						charAnim.CrossFadeQueued("B_idle");
						break;
					}
					break;
					
				case 2: //A::CRY
				case 3: //A::PUNCH
				case 12: //A::BTOA
					
					charAnimState = 1; 
					break;
					
				case 5: //B::WASH	
				case 6: //B::CRY	
				case 7: //B::PICKS
				case 11: //A::ATOB		
					
					charAnimState = 4;
					break;
					
				case 4: //B::IDLE
					
					randAnim = UnityEngine.Random.Range(1, 5); //[1, 4]
					switch (randAnim) {
					case 1: //B::WASH
						charAnimState = 5; //state
						charAnim.CrossFade("B_wash");
						charAnimTime = 3.967f; //animClipLength
						charAnim.CrossFadeQueued("B_idle");
						break;
					case 2: //B::CRY
						charAnimState = 6;
						charAnim.CrossFade("B_cry");
						charAnimTime = 1.967f;
						charAnim.CrossFadeQueued("B_idle");
						break;
					case 3: //B::PICKS
						charAnimState = 7;
						charAnim.CrossFade("B_picks");
						charAnimTime = 1.967f;
						charAnim.CrossFadeQueued("B_idle");
						break;
					case 4:	//B::BTOA
						charAnimState = 12;
						charAnim.CrossFade("AtoB");
						charAnim["AtoB"].speed = -1;
						charAnim["AtoB"].time = 1.3f;
						charAnimTime = 1.25f;
						charAnim.CrossFadeQueued("A_idle");
						break;
					}
					break;

				}
			}
		}

		// During play, a finger held on the floor is reported each fixed step. The tracked finger
		// is used if present, otherwise the first touch. The test passes when the tracked finger
		// moved or the chosen touch is stationary, and the ray must hit a WorldFloor object within
		// 50 units.
		if (Input.touchCount > 0 && !paused && !gamepaused) {
			RaycastHit hitInfo;
			Ray ray;
			Touch imTouch = Input.touches[0];
			bool found = false;
			foreach (Touch touch in Input.touches) {
				if (touch.fingerId == trackingTouchId) {
					imTouch = touch;
					found = true;
				}
			}
			if ((found && imTouch.phase == TouchPhase.Moved) || imTouch.phase == TouchPhase.Stationary) {
				ray = GameCamera.camera.ScreenPointToRay(imTouch.position);
				if (Physics.Raycast(ray, out hitInfo, 50f) && hitInfo.transform.gameObject.tag == "WorldFloor") {
					controladorMapa.HoldOnFloor(hitInfo.transform);
				}
			}
		}
	}

	private void Update() {
		RaycastHit hitInfo;
		Ray ray;
		float pad;

		// Gamepad

		padX = Input.GetAxis("Horizontal");
		padY = Input.GetAxis("Vertical");
		
		if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
			AButtonPressed();
		}
		// Button 1 undoes a move during play and acts as Back in menus and on the pause screens.
		if (Input.GetKeyDown(KeyCode.JoystickButton1)) {
			if (!paused && !gamepaused) {
				Undo();
			} else {
				BackButtonPressed();
			}
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton2)) {
			Undo10();
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton7)) {
			StartButtonPressed();
		}

		// TouchScreen
		if ((Input.touchCount > 0)) {
			// In menus, every new touch is tested against the character mesh within 15 units, and
			// the flag waits for FixedUpdate to consume it.
			if (paused) {
				foreach (Touch imTouch in Input.touches) {
					if (imTouch.phase == TouchPhase.Began) {
						ray = MenuCamera.camera.ScreenPointToRay(imTouch.position);
						if (Physics.Raycast(ray, out hitInfo, 15f) && hitInfo.transform.gameObject.tag == "MenuCharMesh") {
							menuCharTouched = true;
						}
					}
				}
			} else if (!gamepaused) {
				// During play only one finger drives the floor. trackingTouchId -1 means none is
				// tracked, so the first touch is adopted, and if the tracked finger is gone the
				// first touch replaces it.
				Touch imTouch = Input.touches[0];
				bool found = false;
				if (trackingTouchId == -1) {
					imTouch = Input.touches[0];
					trackingTouchId = imTouch.fingerId;
				} else {
					foreach (Touch touch in Input.touches) {
						if (touch.fingerId == trackingTouchId) {
							imTouch = touch;
							found = true;
						}
					}
					if (!found) {
						imTouch = Input.touches[0];
						trackingTouchId = imTouch.fingerId;
					} 
				}
				// A press that starts on a floor tile remembers that tile in transMouseDown.
				if (imTouch.phase == TouchPhase.Began) {
					ray = GameCamera.camera.ScreenPointToRay(imTouch.position);
					if (Physics.Raycast(ray, out hitInfo, 50f) && hitInfo.transform.gameObject.tag == "WorldFloor") {
						transMouseDown = hitInfo.transform;
						controladorMapa.DownOnFloor(transMouseDown);
						
					}
				} else if (imTouch.phase == TouchPhase.Ended) {
					// On release, a tap counts as a click only if the ray hits the same floor
					// transform the press began on. Otherwise UpOnFloor gets whatever object the
					// ray hit, and the press is then cleared either way.
					if (!paused) {
						if (!gamepaused) {
							ray = GameCamera.camera.ScreenPointToRay(imTouch.position);
							if (Physics.Raycast(ray, out hitInfo, 50f)) {
								if (hitInfo.transform.gameObject.tag == "WorldFloor" && hitInfo.transform == transMouseDown) {
									controladorMapa.ClickOnFloor(transMouseDown);
								} else {
									controladorMapa.UpOnFloor(hitInfo.transform);
								}
							}
						}
						controladorMapa.UpRemoveEffect();
					}
					transMouseDown = null;
					trackingTouchId = -1;
				}
			}
		} else if (transMouseDown != null) {
			// With no touches left, a press still open from an earlier frame is ended here, so the
			// next touch starts fresh.
			controladorMapa.UpRemoveEffect();
			transMouseDown = null;
			trackingTouchId = -1;
		}

		// Deflection of 0.3 or less on both axes counts as released. The larger axis wins,
		// horizontal on a tie, and is snapped to ±1. padRepeat restarts at 0 when the axis or sign
		// changes, so a new direction acts at once.
		if (Mathf.Abs(padX) > 0.3f && Mathf.Abs(padX) >= Mathf.Abs(padY)) {
			pad = Mathf.Sign(padX);
			padX = 1.0f * pad;
			padY = 0;
			if (!prevPadX || prevPadSign != pad) {
				padRepeat = 0;
			}
			PressX(pad);
			prevPadX = true;
			prevPadSign = pad;
			// padRepeat grows by the frame time until it passes 0.8, which lets PressX act again,
			// then drops to 0.75 so the next repeat needs about 0.05 s more. At 60 frames per
			// second that gives a first repeat after roughly 0.8 s, then one every fourth or fifth
			// frame.
			if (padRepeat > 0.8f) {
				padRepeat = 0.75f;
			} else {
				padRepeat += Time.deltaTime;
			}
		} else if (Mathf.Abs(padY) > 0.3f) {
			pad = Mathf.Sign(padY);
			padX = 0;
			padY = 1.0f * pad;
			// The vertical branch resets padRepeat when the last press was horizontal or the sign
			// changed.
			if (prevPadX || prevPadSign != pad) {
				padRepeat = 0;
			}
			PressY(pad);
			prevPadX = false;
			prevPadSign = pad;
			if (padRepeat > 0.8f) {
				padRepeat = 0.75f;
			} else {
				padRepeat += Time.deltaTime;
			}
		} else {
			// Releasing the stick resets the repeat timer, so the next press acts at once.
			padX = 0;
			padY = 0;
			padRepeat = 0;
		}
	}

	/// <summary>
	/// A dismisses an open error first, otherwise presses the focused item. With nothing focused in
	/// a menu, it only picks a focus through PressY(-1). Nothing happens during a menu transition.
	/// </summary>
	private void AButtonPressed() {
		if (!MenuTransition) {
			if (showingError) {
				StartCoroutine(DismissError());
			} else if (ActiveUIITem != null) { //Play & Scroll
				PressButton();
			} else if (paused || gamepaused) {
				PressY(-1);
			}
		}
	}

	/// <summary>
	/// Back, outside play: dismisses an error, else acts as the open screen's return. The main menu's
	/// return is the exit screen, the pause screen's is resume, the completed screen's is the level
	/// screen, and the customize screen's keeps the skins chosen.
	/// </summary>
	private void BackButtonPressed() {
		if (!MenuTransition) {
			if (showingError) {
				StartCoroutine(DismissError());
			} else if (gamepaused && gamepausescreen == 7) {
				StartCoroutine(returnToLevelSelection());
			} else if (gamepaused) {
				ResumeGame();
			} else if (CurrentMenu == 0) {
				RequestExit();
			} else if (CurrentMenu == 12) {
				LanguagesReturn();
			} else if (CurrentMenu == 1) {
				CustomizeReturnToMainMenu();
			} else {
				StartCoroutine(ReturnToMainMenu());
			}
		}
	}

	/// <summary>
	/// Start pauses play, resumes from the pause screen and goes on to the next level from the
	/// completed screen.
	/// </summary>
	private void StartButtonPressed() {
		if (!MenuTransition) {
			// Start pauses only during play; with paused set and gamepaused clear it does nothing.
			if (!paused && !gamepaused) {
				PauseGame();
			} else if (gamepaused && gamepausescreen == 7) {
				StartCoroutine(nextLevel());
			} else if (gamepaused) {
				ResumeGame();
			}
		}
	}

	/// <summary>
	/// Releases the focused item, then decides where focus goes. A language button, or an info item
	/// on the usage screen, hands focus to that screen's BtnReturn. Any other item is selected
	/// again unless it is AutoFocus.
	/// </summary>
	private void PressButton() {
		if (ActiveUIITem != null) {
			if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Button) {
				ActiveUIITem.Release();
				ActiveUIITem = LanguagesScreen.Find("BtnReturn").GetComponent<tk2dUIItem>();
				ActiveUIITem.Select();
			} else if (ActiveMenu == UsageInfoScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Info) {
				ActiveUIITem.Release();
				ActiveUIITem = UsageInfoScreen.Find("BtnReturn").GetComponent<tk2dUIItem>();
				ActiveUIITem.Select();
			} else {
				ActiveUIITem.Release();
				if (ActiveUIITem != null && ActiveUIITem.Selectable != tk2dUIItem.SelectableUI.AutoFocus) {
					ActiveUIITem.Select();
				}
			}
		}
	}
	
	/* 
	 * CHOOSE PACK & LEVEL
	 */
	
	public void ChooseWorld(tk2dUIItem button) {
		// Ignored during transitions or unless the world screen is current, so clicks arriving
		// from other screens do nothing.
		if (MenuTransition || CurrentMenu != CurrentMenus.CHOOSE_WORLD_SCREEN) {
			return;
		}
		// The button's object name is the world number. int.Parse throws on a non-numeric name,
		// and numbers outside 1 to 10 fall back to world 1.
		worldNumber = int.Parse(button.gameObject.name);
		if (worldNumber <= 0 || worldNumber >= 11) {
			worldNumber = 1;
		}
		// World 1 never needs unlocking. A locked world shows the unlock offer only when the store
		// is ready, otherwise an error. The star text comes from a fixed table by world, and the
		// price key pads single digits: world 5 reads LEVP05, world 10 reads LEVP10.
		if (worldNumber >= 2 && levelPack[worldNumber - 1].unlocked == 0) {
			if (IAPisReady()) {
				string numStars;
				switch ((int)worldNumber) {
				case 2:
					numStars = "180";
					break;
				case 3:
					numStars = "390";
					break;
				case 4:
					numStars = "630";
					break;
				case 5:
					numStars = "870";
					break;
				case 6:
					numStars = "1150";
					break;
				case 7:
					numStars = "1450";
					break;
				case 8:
					numStars = "1750";
					break;
				case 9:
					numStars = "2100";
					break;
				default:
					numStars = "2500";
					break;
				}
				unlockWorldStarCost.text = string.Format(Language.Get("TXTYOUSHOULDGETSTARS"), numStars);
				if (worldNumber >= 10) {
					unlockWorldPrice.text = string.Format(Language.Get("TXTUNLOCKITNOW"), PSMPrices["LEVP" + worldNumber]);
				} else {
					unlockWorldPrice.text = string.Format(Language.Get("TXTUNLOCKITNOW"), PSMPrices["LEVP0" + worldNumber]);
				}
				unlockWorlds210Price.text = string.Format(Language.Get("TXTUNLOCKWORLDS210"), PSMPrices["LP2T10"]);
				StartCoroutine("ChangeMenu", CurrentMenus.UNLOCK_WORLD);
			} else {
				MasterAudio.PlaySoundAndForget("Click");
				StartCoroutine("ShowError", "TXTCOULDNTOPENSHOP");	
			}
		} else {
			// An open world rebuilds the level grid before the level screen is shown, so the
			// screen already displays that world's progress.
			updateLevelSelector();
			StartCoroutine("ChangeMenu", CurrentMenus.CHOOSE_LEVEL_SCREEN);
		}
	}

	/// <summary>
	/// Rebuilds the level grid for worldNumber and does nothing while it is 0. Each sliced sprite
	/// under ChooseLevelScreenContent, inactive ones included, is a level tile whose parent is
	/// named by its level number, so its index is that number minus 1.
	/// </summary>
	private void updateLevelSelector() {
		if (worldNumber == 0) {
			return;
		}
		// Despawning every pooled marker first removes the padlocks, stars and save icons left by
		// the previously shown world.
		PoolManager.Pools["Levels"].DespawnAll();
		string levelStr;
		int levelIdx;
		Transform childT, childTParent, glow;
		int worldIdx = worldNumber - 1;
		string worldStr = worldNumber.ToString();
		Color baseC = LevelScreensColors[worldIdx];
		// Locked tiles use the world color at half brightness, fully opaque.
		Color tintedC = new Color(baseC.r * 0.5f, baseC.g * 0.5f, baseC.b * 0.5f, 1.0f);
		tk2dSlicedSprite[] levels = ChooseLevelScreenContent.GetComponentsInChildren<tk2dSlicedSprite>(true);
		starCountLevelSelector.text = levelPack[worldIdx].starsnumber + " / 300"; //convert int to string
		foreach (tk2dSlicedSprite level in levels) {
			glow = level.transform;
			childTParent = glow.parent;
			levelStr = childTParent.name;
			levelIdx = int.Parse(levelStr) - 1;
			// Progress is the higher of the local and account records: 0 locked, 1 completed, 2 to
			// 4 one to three stars. Example: local 2 and account 4 give 4, so three small stars
			// are spawned and the tile keeps its full color.
			switch (Mathf.Max(levelPack[worldIdx].levels[levelIdx], accountLevelPack[worldIdx].levels[levelIdx])) {
			case 0: //Locked
				level.color = tintedC;
				glow.GetChild(0).gameObject.SetActive(false); //1.COMPLETED
				childT = PoolManager.Pools["Levels"].Spawn("Padlocksmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.207f, -0.17f, -0.1f);
				break;
			case 1: //Completed
				level.color = baseC;
				glow.GetChild(0).gameObject.SetActive(true);
				break;
			case 2: //1 Star
				level.color = baseC;
				glow.GetChild(0).gameObject.SetActive(true);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.207f, -0.32f, -0.1f);
				break;
			case 3: //2 Stars
				level.color = baseC;
				glow.GetChild(0).gameObject.SetActive(true);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.14f, -0.32f, -0.1f);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.27f, -0.32f, -0.1f);
				break;
			case 4: //3 Stars
				level.color = baseC;
				glow.GetChild(0).gameObject.SetActive(true);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.14f, -0.32f, -0.1f);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.207f, -0.3f, -0.2f);
				childT = PoolManager.Pools["Levels"].Spawn("Starsmall");
				childT.parent = childTParent;
				childT.localPosition = new Vector3(0.27f, -0.32f, -0.1f);
				break;
			}
			// The save icon needs local progress above 0 and a stored LevelSaved_<world>_<level>
			// flag, which defaults to false. Account progress alone does not show it, and the icon
			// hangs under the tile sprite rather than its parent.
			if (levelPack[worldIdx].levels[levelIdx] > 0 && ObscuredPrefs.GetBool("LevelSaved_" + worldStr + "_" + levelStr, false)) {
				childT = PoolManager.Pools["Levels"].Spawn("Savesmall");
				childT.parent = glow;
				childT.localPosition = new Vector3(-0.2f, 0.11f, -0.05f);
			}
		}
	}

	/// <summary>
	/// Shows the star total and each world's pack open in its color, or locked as a locked level
	/// is: at half brightness, with a padlock.
	/// </summary>
	private void updateWorldSelector() {
		starCountWorldSelector.text = totalStars + " / 3000";
		for (int worldIdx = 0; worldIdx < 10; worldIdx++) {
			// Worlds are found by child names 1 to 10, matching indices 0 to 9 of levelPack and
			// LevelScreensColors.
			Transform world = ChooseWorldScreenContent.Find((worldIdx + 1).ToString());
			Color baseC = LevelScreensColors[worldIdx];
			bool locked = levelPack[worldIdx].unlocked == 0;
			if (locked) {
				world.GetComponent<tk2dSlicedSprite>().color = new Color(baseC.r * 0.5f, baseC.g * 0.5f, baseC.b * 0.5f, 1.0f);
			} else {
				world.GetComponent<tk2dSlicedSprite>().color = baseC;
			}
			world.Find("Padlock").gameObject.SetActive(locked);
		}
	}

	/// <summary>
	/// Same guards as ChooseWorld, for the level screen, and names outside 1 to 100 fall back to
	/// level 1. Progress is indexed with the worldNumber set by the earlier ChooseWorld call.
	/// </summary>
	public void ChooseLevel(tk2dUIItem button) {
		if (MenuTransition || CurrentMenu != CurrentMenus.CHOOSE_LEVEL_SCREEN) {
			return;
		}
		levelNumber = int.Parse(button.gameObject.name);
		if (levelNumber <= 0 || levelNumber >= 101) {
			levelNumber = 1;
		}
		// A level is locked only when both the local and the account records are 0. Then the
		// single-level unlock offer opens if the store is ready, otherwise an error is shown. Any
		// other level starts a new game.
		if (accountLevelPack[worldNumber - 1].levels[levelNumber - 1] == 0 && levelPack[worldNumber - 1].levels[levelNumber - 1] == 0) {
			if (IAPisReady()) {
				unlockLevelPrice.text = string.Format(Language.Get("TXTUNLOCKITNOW"), PSMPrices["ULOCK1"]);
				StartCoroutine("ChangeMenu", CurrentMenus.UNLOCK_LEVEL);
			} else {
				MasterAudio.PlaySoundAndForget("Click");
				StartCoroutine("ShowError", "TXTCOULDNTOPENSHOP");
			}
		} else {
			StartCoroutine(startNewGame());
		}
	}
}
