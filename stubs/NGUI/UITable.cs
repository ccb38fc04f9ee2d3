// Stand-in for NGUI's UITable: lays its children out in rows and columns sized by the widgets they hold.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the children of its object in a table of the given number of columns (0: one row).
/// Each column is as wide as its widest child and each row as tall as its tallest, measured from
/// the widgets on and under each child, with padding around every cell. Inactive children are
/// skipped when hideInactive is set. Lays out on Start and on every Reposition call.
/// </summary>
public class UITable : MonoBehaviour
{
	public int columns = 0;
	public Vector2 padding = new Vector2(0f, 0f);
	public bool hideInactive = true;

	protected virtual void Start()
	{
		Reposition();
	}

	/// <summary>
	/// Moves every (active) child so the top-left of its bounds sits at the top-left of its cell.
	/// </summary>
	public virtual void Reposition()
	{
		Transform myTransform = transform;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < myTransform.childCount; i++)
		{
			Transform child = myTransform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		if (children.Count == 0)
		{
			return;
		}

		int columnCount = columns > 0 ? Mathf.Min(columns, children.Count) : children.Count;
		int rowCount = (children.Count + columnCount - 1) / columnCount;

		// Bounds of each child around its own origin, in the table's scale.
		Rect[] bounds = new Rect[children.Count];
		float[] columnWidths = new float[columnCount];
		float[] rowHeights = new float[rowCount];
		for (int i = 0; i < children.Count; i++)
		{
			Rect b;
			if (!UIWidget.CalculateRelativeBounds(children[i], children[i], out b))
			{
				b = new Rect(0f, 0f, 0f, 0f);
			}
			Vector3 scale = children[i].localScale;
			b = new Rect(b.x * scale.x, b.y * scale.y, b.width * scale.x, b.height * scale.y);
			bounds[i] = b;
			int column = i % columnCount;
			int row = i / columnCount;
			columnWidths[column] = Mathf.Max(columnWidths[column], b.width);
			rowHeights[row] = Mathf.Max(rowHeights[row], b.height);
		}

		float y = 0f;
		for (int row = 0; row < rowCount; row++)
		{
			float x = 0f;
			for (int column = 0; column < columnCount; column++)
			{
				int i = row * columnCount + column;
				if (i >= children.Count)
				{
					break;
				}
				Rect b = bounds[i];
				Transform child = children[i];
				float z = child.localPosition.z;
				// b.x is the left edge and b.y + b.height the top edge, in the child's own space.
				child.localPosition = new Vector3(x + padding.x - b.x, -(y + padding.y) - (b.y + b.height), z);
				x += columnWidths[column] + padding.x * 2f;
			}
			y += rowHeights[row] + padding.y * 2f;
		}
	}
}
