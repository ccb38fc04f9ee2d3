/*
 * Sweeps a shine highlight across a sprite by sliding a UIPanel's clip offset on its Y component
 * between two bounds, then pauses for a random time and repeats. During each sweep frame it
 * resizes the shine sprite to RefSprite and recomputes the bounds as plus or minus the shine width
 * divided by 1.5. It then steps the offset by Speed. Reaching the end bound calls CalcDelay, which
 * switches Update into the waiting branch until the pause runs out.
 */
using UnityEngine;

public class SpriteShine : MonoBehaviour {
	public GameObject RefSprite;
	public GameObject ShineSprite;
	public bool Reverse = false;
	public float Speed = 2;
	public Vector2 Delay = new Vector2(1,20);
	
	private float StartingValue;
	private float EndingValue;
	
	private bool bDelayNow = false;
	private float myDelay = 0;
	private float currentDelay = 0;
	
	private float currentValue;
	private UIPanel panel;
	
	// Use this for initialization
	void Start () {
		panel = GetComponent<UIPanel>();
		
		CalcClipPanelValues();
		currentValue = StartingValue;
		
		bDelayNow = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(!bDelayNow) {
			MatchSpriteSizes();
			CalcClipPanelValues();
			// Reverse picks the branch. With Reverse false, a 150-wide shine gets Start 100 and
			// End -100, so the offset falls by Speed each frame: 100 frames at Speed 2, not scaled
			// by frame time. A zero width makes both bounds 0, so neither branch runs and no delay
			// starts.
			if(StartingValue < EndingValue) {
				if(currentValue < EndingValue) {
					currentValue += Speed;
					panel.clipOffset = new Vector2(panel.clipOffset.x,(float)currentValue);
				} else {
					CalcDelay();	
				}
			}else if(StartingValue > EndingValue ) {
				if(currentValue > EndingValue) {
					currentValue -= Speed;
					panel.clipOffset = new Vector2(panel.clipOffset.x,(float)currentValue);
				} else {
					CalcDelay();	
				}
			}
		} else {
			if(currentDelay < myDelay) {
				// The pause counts 0.1 per frame, so the default Delay of 1 to 20 lasts about 10
				// to 200 frames.
				currentDelay += .1f;
			} else {
				currentValue = StartingValue;
				bDelayNow = false;
			}
		}
	}
	
	private void CalcDelay() {
		myDelay = UnityEngine.Random.Range(Delay.x,Delay.y);
		currentDelay = 0;
		bDelayNow = true;
	}
	
	private void MatchSpriteSizes() {
		if(ShineSprite != null && RefSprite != null) {
			Vector2 RefSpriteSize = RefSprite.GetComponent<UISprite>().localSize;
			ShineSprite.GetComponent<UISprite>().width = Mathf.FloorToInt(RefSpriteSize.x);
			ShineSprite.GetComponent<UISprite>().height = Mathf.FloorToInt(RefSpriteSize.y);	
		} 
	}
	
	private void CalcClipPanelValues() {
		if(ShineSprite != null) {
			float ShineSpriteWidth = ShineSprite.GetComponent<UISprite>().width;
			if(Reverse) {
				StartingValue = -(ShineSpriteWidth/1.5f);
				EndingValue = (ShineSpriteWidth/1.5f);
			} else {
				StartingValue = (ShineSpriteWidth/1.5f);
				EndingValue = (-(ShineSpriteWidth/1.5f));
			}
			
			Vector4 tempPanel = panel.baseClipRegion;
			panel.baseClipRegion = new Vector4(tempPanel.x,tempPanel.y,ShineSpriteWidth,tempPanel.w);
		}
	}
}
