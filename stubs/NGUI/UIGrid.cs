// Stand-in for NGUI's UIGrid: lays its children out in fixed-size cells, in rows or columns.
using UnityEngine;

/// <summary>
/// Places the children of its object in a grid of cellWidth x cellHeight cells, starting at the
/// grid's origin and going right (Horizontal) or down (Vertical); maxPerLine cells make a line
/// (0: one line). Inactive children are skipped when hideInactive is set. Lays out on Start and on
/// every Reposition call.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	protected virtual void Start()
	{
		Reposition();
	}

	/// <summary>
	/// Moves every (active) child to its cell, in child order. The z of each child is kept.
	/// </summary>
	public virtual void Reposition()
	{
		Transform myTransform = transform;
		int x = 0;
		int y = 0;

		for (int i = 0; i < myTransform.childCount; i++)
		{
			Transform child = myTransform.GetChild(i);
			if (hideInactive && !child.gameObject.activeSelf)
			{
				continue;
			}

			float z = child.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
			{
				child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			}
			else
			{
				child.localPosition = new Vector3(cellWidth * y, -cellHeight * x, z);
			}

			x++;
			if (maxPerLine > 0 && x >= maxPerLine)
			{
				x = 0;
				y++;
			}
		}
	}
}
