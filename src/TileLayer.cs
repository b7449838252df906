using UnityEngine;

[System.Serializable]
public class Cell
{
    public TileLayer.FillType fillType = TileLayer.FillType.NONE;
    public CellFlag flags = 0;
    public bool lethal = false;
    public int variation = 0;
    public int extended = -1;
    public int itemIndex = -1;

    public bool filled
    {
        get { return fillType != TileLayer.FillType.NONE; }
    }
}

[System.Serializable]
public class Item
{
    public GameObject prefab = null;
    public Color color = new Color( 1.00f, 1.00f, 0.00f, 0.2f );
}
