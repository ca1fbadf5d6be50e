using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cell.cs
/// Класс клетки для сохранения информации о фигурах на поле.
/// </summary>

public class Cell : MonoBehaviour {
  /// <summary>
  /// Index x
  /// </summary>
	public int			_x;
  /// <summary>
  /// Index y
  /// </summary>
	public int			_y;
  /// <summary>
  /// Shapes which this cell holds.
  /// </summary>
	public List<Shape>	_shapes;

  /// <summary>
  /// Check whether cell is free
  /// </summary>
	public bool empty{
		get{
			// Throws if _shapes is null; the list must be assigned before use.
			return _shapes.Count==0;
		}
	}
	
  /// <summary>
  /// Method for removing shape from cell
  /// </summary>
  /// <param name="ident">Specific shape's id</param>
  /// <returns>Return removed shape</returns>
	public Shape RemoveShape(int ident){
		Shape res = null;
		for (int i=0; i<_shapes.Count; i++){
			// Only the first shape with a matching ident is removed; duplicates stay.
			if (_shapes[i].ident == ident){
				res = _shapes[i];
				_shapes.RemoveAt(i);
				break;
			}
		}
		// Null when no shape has that ident; the list is unchanged then.
		return res;
	}
}
