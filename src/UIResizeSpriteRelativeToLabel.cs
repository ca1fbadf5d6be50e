using UnityEngine;

/// <summary>
/// This script is used to change the size of the sprite depending on the label.
/// Helpful when you have a sprite background with a text in it.
/// NOTE : Use it in edit mode to see the result ! works with Bitmap and TrueType fonts
/// </summary>
[RequireComponent (typeof(UISprite))]
[ExecuteInEditMode]
public class UIResizeSpriteRelativeToLabel : MonoBehaviour
{
	/// <summary>
	/// The target label use as a reference (if null will not update)
	/// </summary>
	public UILabel targetLabel;
	/// <summary>
	/// Padding onto the scale
	/// </summary>
	public Vector2 padding;
	/// <summary>
	/// Min size having this sprite (change only width and height value)
	/// </summary>
	public Vector2 minSize;
	/// <summary>
	/// Change the position relative to label ? ( based on pivot )
	/// </summary>
	public bool changePos;
	/// <summary>
	/// Instead of using original width / height
	/// This use printed width / height (printed meaning, computed text sized and fit on the label box)
	/// This solves issues when you have autofit for your label
	/// </summary>
	public bool useCalculatedSize;

	UISprite _sprite;

	/// <summary>
	/// Here is where the things happend
	/// </summary>
	[ContextMenu ("Update")]
	public void Update ()
	{
		if (targetLabel == null)
			return;

		if (_sprite == null)
			_sprite = GetComponent<UISprite> ();

		// The label's local scale multiplies its size, so scale 2 with width 100 gives a sprite
		// width of 200 before padding.
		Vector3 labelScale = targetLabel.transform.localScale;

		if (!useCalculatedSize)
		{
			labelScale.x *= targetLabel.width;
			labelScale.y *= targetLabel.height;
		}
		else
		{
			labelScale.x *= targetLabel.printedSize.x;
			labelScale.y *= targetLabel.printedSize.y;
		}

		// Casting to int truncates, so 100.7 plus padding 4 gives 104.
		_sprite.width = (int)(labelScale.x + padding.x);
		_sprite.height = (int)(labelScale.y + padding.y);
		// minSize is applied after padding, so a negative padding never shrinks the sprite below
		// it.
		if (_sprite.width < minSize.x)
			_sprite.width = (int)minSize.x;
		if (_sprite.height < minSize.y)
			_sprite.height = (int)minSize.y;

		if (changePos)
		{
			Vector3 localPos = targetLabel.transform.localPosition;
			// Shift from the label's pivot to its centre, then from that centre to the sprite's
			// pivot, so both centres line up.
			if (targetLabel.pivot != UIWidget.Pivot.Center)
				localPos -= new Vector3 (labelScale.x * (targetLabel.pivotOffset.x - 0.5f), labelScale.y * (targetLabel.pivotOffset.y - 0.5f));
			if (_sprite.pivot != UIWidget.Pivot.Center)
				localPos += new Vector3 (_sprite.localSize.x * (_sprite.pivotOffset.x - 0.5f), _sprite.localSize.y * (_sprite.pivotOffset.y - 0.5f));
			_sprite.transform.localPosition = localPos;
		}
		// Flags the widget as changed so NGUI rebuilds it with the new size.
		_sprite.MarkAsChanged ();
	}

}
