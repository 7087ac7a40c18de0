using UnityEngine;

/// <summary>
/// A plain data object for one cell of a grid, holding its index, its cell coordinates, its size,
/// its world corners, and the scene object and renderer that draw it.
/// </summary>
public class GridPart {

	public int id { get; set; }
	public int x { get; set; }
	public int y { get; set; }
	public float width { get; set; }
	public float height { get; set; }
	public Vector3 position { get; set; }
	public Vector3 positionBottomLeft { get; set; }
	public Vector3 positionTopRight { get; set; }
	/// <summary>
	/// Despite its name, this holds a GameObject, not a Transform.
	/// </summary>
	public GameObject transform { get; set; }
	public MeshRenderer meshrenderer { get; set; }

	/// <summary>
	/// Note the parameter order: width comes before height.
	/// </summary>
	public GridPart(int _id, int _x, int _y, float _width, float _height, Vector3 _position, Vector3 _positionBottomLeft, Vector3 _positionTopRight, GameObject _transform, MeshRenderer _meshrenderer) {

		id = _id;
		x = _x;
		y = _y;
		height = _height;
		width = _width;
		position = _position;
		positionBottomLeft = _positionBottomLeft;
		positionTopRight = _positionTopRight;
		transform = _transform;
		meshrenderer = _meshrenderer;
	}
}
