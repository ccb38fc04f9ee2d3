using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs in edit mode too, so ticking UpdateWord in the inspector rebuilds the letters without
/// entering play mode.
/// </summary>
[ExecuteInEditMode]
public class WiggleWordsHelper : MonoBehaviour {

	public GameObject Template;	// template input object
	public string Word;// input word to build

	public GameObject ScaleRoot;// widgets will be created under this parent
	public bool UpdateWord;// mark true to regenerate letter widgets
	public float Spacing = 10;// spacing between widgets
	public float MaxWidth = 810;// maximum width in which the widgets will fit

	private List<GameObject> _Letters_List = new  List<GameObject>();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if ( UpdateWord == true )
		{
			UpdateWord = false;
			
			// calc MaxWidth using 16:9 aspect
			float base16_9 = 1.7777f; // 16:9 aspect ratio
			
			
			float screenAspect = (float)Screen.width / (float)Screen.height ;
			// MaxWidth itself stays as set; on a 4:3 screen 810 fits the word in about 607.
			float maxWidth = MaxWidth *( screenAspect / base16_9 );
			
			for( int i=0; i<_Letters_List.Count; i++)
			{
				if ( _Letters_List[i] != null )
				{
					// DestroyImmediate is used because this also runs in edit mode.
					DestroyImmediate(_Letters_List[i]);
				}
			}
			
			_Letters_List.Clear();
			
			if ( Template != null ) 
			{
				// The template must be active while cloning so the copies start active; it is
				// hidden again after the loop.
				Template.SetActive(true);
				// Half the span from the first letter's centre to the last's: 5 letters at spacing
				// 10 give 25 - 5 = 20.
				float HalfW = (Word.Length * Spacing) / 2 - Spacing / 2 ;
				
				if( ScaleRoot != null )
				{
					
					// Only the X axis shrinks, so an overlong word is squeezed horizontally to
					// fit.
					if( HalfW > maxWidth )
					{
						ScaleRoot.transform.localScale = new Vector3(maxWidth / HalfW, 1, 1);
					}
					else
					{
						ScaleRoot.transform.localScale = Vector3.one;
					}
				}
				
				
				
				
				for( int i=0; i<Word.Length; i++)
				{
					GameObject NewChar = Instantiate(Template ) as GameObject;
					string Letter = Word[i] + "";
					NewChar.name = "Letter_" + i.ToString("000");
					
					NewChar.GetComponent<UILabel>().text = Letter;
					
					// ScaleRoot is used here without a null check, so it must be set whenever
					// Template is.
					NewChar.transform.parent = ScaleRoot.transform ;
					
					float x = Spacing*i - HalfW;
					NewChar.transform.localPosition = new Vector3( x, 0, 0);
					NewChar.transform.localRotation = Quaternion.identity;
					NewChar.transform.localScale = Vector3.one;
					
					_Letters_List.Add( NewChar );

				}

				Template.SetActive(false);

			}
			
			
		}
	}


}
