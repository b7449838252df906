// Which corners of a cell carry an edge, worked out by TileLayer.BuildMesh.
[System.Flags]
public enum CellFlag
{
	None = 0,
	TopLeftCorner = 1,
	TopRightCorner = 2,
	BottomLeftCorner = 4,
	BottomRightCorner = 8
}
