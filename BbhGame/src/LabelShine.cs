/*
 * Sweeps a shine across a label by sliding a UIPanel's horizontal clip offset from one end value
 * to the other, then waits a random delay before sweeping again. While sweeping, each frame sizes
 * ShineLabel to RefLabel and recomputes the range and clip width from ShineLabel's width. The
 * UIPanel must be on the same GameObject, because Start fetches it and later code uses it
 * unchecked.
 */
using UnityEngine;


public class LabelShine : MonoBehaviour
{


	public GameObject RefLabel;
	public GameObject ShineLabel;
	public bool Reverse;
	public bool Restart;
	/// <summary>
	/// Clip offset change per Update call, so the sweep speed depends on frame rate.
	/// </summary>
	public float Speed = 2.0f;
	/// <summary>
	/// Random wait range, with the minimum in x and the maximum in y. The wait is counted in 0.1
	/// steps per Update call, not in seconds, so a delay of 5 takes 50 frames.
	/// </summary>
	public Vector2 Delay = new Vector2(1.0f, 20.0f);
	
	private float StartingValue;
	private float EndingValue;
	private bool bDelayNow;
	private	float currentDelay;
	private float myDelay;
	private float currentValue;
	private UIPanel panel;
	
	// Use this for initialization
	void Start () 
	{
		
		panel = GetComponent<UIPanel>();
		CalcClipPanelValues();
	    currentValue = StartingValue;
		bDelayNow = false;
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (bDelayNow == false)
		{
		MatchSpriteSizes();
		CalcClipPanelValues();
		
		if ( Restart )
					{
				
						currentValue = StartingValue;
						Restart = false;
					}
				
		if (StartingValue < EndingValue)
		{
		
					if (currentValue < EndingValue)
					{	
				
						currentValue += Speed;
						
						
						float panelY = panel.clipOffset.y;
						panel.clipOffset = new Vector2(currentValue, panelY);
					}
					else
					{
						CalcDelay();
					}
		}
		
		
		if (StartingValue > EndingValue)
		{
					if (currentValue > EndingValue)
					{	
				
						currentValue -= Speed;
						
						
						float panelY = panel.clipOffset.y;
						panel.clipOffset = new Vector2(currentValue, panelY);
					}
					else
					{
						
						CalcDelay();
					}
		}
		}
		else
		{
			if ( currentDelay < myDelay )
			{
				
				
				currentDelay += 0.1f;	
			}
			else
			{
				
				currentValue = StartingValue;
				bDelayNow = false;
				
				
			}
		}
			
			
	}
	
	
	void CalcDelay()
	{
	 myDelay = UnityEngine.Random.Range(Delay.x, Delay.y);
		
	 currentDelay = 0.0f;
	  bDelayNow = true;
	}
	
	void MatchSpriteSizes()
	{
		if ((ShineLabel != null) && (RefLabel != null))
		{
		Vector2 oldSize = RefLabel.GetComponent<UILabel>().localSize;

		ShineLabel.GetComponent<UILabel>().width  = Mathf.FloorToInt(oldSize.x);
		ShineLabel.GetComponent<UILabel>().height = Mathf.FloorToInt(oldSize.y);
	}
	}
	
	void CalcClipPanelValues()
	{
		if (ShineLabel != null)
		{
		float newSize = ShineLabel.GetComponent<UILabel>().width;
		float newSizeSection = newSize / 5;
	
		if (Reverse)
		{
			// For example, a width of 300 gives a range from -200 to 200 and a clip width of 60;
			// at Speed 2 a sweep takes 200 frames. Reverse swaps which end the sweep starts from.
			StartingValue = -(newSize/1.50f);
			EndingValue = (newSize/1.50f);
		
		}
		else
		{
			StartingValue = (newSize/1.50f);
			EndingValue = -(newSize/1.50f);
			
		}
		
		Vector4 region = panel.baseClipRegion;
				
			 panel.baseClipRegion = new Vector4(region.x, region.y, newSizeSection, region.w);
		}
		
	}
		
}
