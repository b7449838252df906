// Same order as the nested twins in SpriteImage, SplitImage and SpriteStaticImage; the values are serialized.
public enum HorizontalAlignment
{
	Left,
	Center,
	Right
}

public enum VerticalAlignment
{
	Bottom,
	Center,
	Top
}
