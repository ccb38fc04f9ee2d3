/*
 * Fades a splash GUITexture in and keeps it laid out from the screen size. After about two seconds
 * of accumulated frame time, the alpha rises by deltaTime per frame until it reaches 0.5. When
 * IsIcon is set, the texture's pixel inset and border are recomputed from Screen.width and
 * Screen.height.
 */
using UnityEngine;

public class SplashBgScaler : MonoBehaviour {
		
    public bool IsIcon;
    public int IconWidth = 512;
    public int IconHeight = 256;
    public float IconSize = 0.5f;
    private float _IconWidthToHeightRatio;
	private GUITexture texture;
    private Rect _Rect = new Rect(0, 0, 0, 0);
    private RectOffset _BorderRect = new RectOffset();
    private float _IconWidth;
    private float _IconHeight;
	private float _Alpha;
	private float _AlphaDelay;
	private float _CurrentDelay;
	
	// Use this for initialization
	void Start () 
    {
		texture = GetComponent< GUITexture >();
		_Alpha = 0f;
		// Starting above 0.01 makes the first Update apply the layout at once.
		_CurrentDelay = 2f;
	}
	
	// Update is called once per frame
	void Update ()
    {
		texture.color = new Color(0.5f, 0.5f, 0.5f, _Alpha);
		
		if(_AlphaDelay > 2)
		{
			
			// The alpha can end slightly above 0.5 because the last step adds a whole frame's
			// deltaTime.
			if(_Alpha < 0.5f)
			{
				// fade in
				_Alpha += Time.deltaTime;
				
			}
			
		}
		else
		{
			
			_AlphaDelay += Time.deltaTime;
			
		}
		
		_CurrentDelay += Time.deltaTime;
		
		if(_CurrentDelay > 0.01f)
		{
			_CurrentDelay = 0;
			if (IsIcon)
			{
				if(IconWidth != 0 &&
					IconHeight != 0 &&
               IconSize != 0f)
			    {
			        _Rect.x = Screen.width / 2f;
					
			        _Rect.y = Screen.height / 2f;
					
			        _Rect.width = 1;
			        _Rect.height = 1;
			        _BorderRect.left = -Mathf.FloorToInt(Screen.width / 2f);
			        _BorderRect.right = -Mathf.FloorToInt(Screen.width / 2f);
			        _BorderRect.top = -Mathf.FloorToInt(Screen.height / 2f);
			        _BorderRect.bottom = -Mathf.FloorToInt(Screen.height / 2f);
			
			        texture.border = _BorderRect;
			    }
			    texture.pixelInset = _Rect;
			}
			
			
		}
	
	}
	
	
}
