// Stand-in for NGUI's UIScrollBar: the bar of a scroll view; its value (0..1) is how far the view is scrolled.
/// <summary>
/// A scroll bar: value 0 is the start of the content (top or left), 1 its end. It starts at 0.
/// </summary>
public class UIScrollBar : UIProgressBar
{
	public UIScrollBar()
	{
		_Value = 0f;
	}
}
