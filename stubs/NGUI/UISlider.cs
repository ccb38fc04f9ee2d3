// Stand-in for NGUI's UISlider: a progress bar the player can drag; keeps its value.
/// <summary>
/// A draggable bar; its value is the progress bar's (0..1).
/// </summary>
public class UISlider : UIProgressBar
{
}
