using System;
using UnityEngine;
 

[Serializable]
public class PackedTexRect
{
	public Rect packedRect = new Rect(0, 0, 1, 1);
	public int padX = 0;
	public int padY = 0;
	public int width = 1;
	public int height = 1;
	public int sourceWidth = 1;
	public int sourceHeight = 1;
	
	public Vector2 GetNormalizedPadding()
	{
		return new Vector2((float) padX / (float) sourceWidth, (float) padY / (float) sourceHeight);
	}
}

public class TexturePacker
{
	public class Node
	{
		public Node[] children;
		
		public int x;
		public int y;
		public int width;
		public int height;
		
		public ColorBuffer texture;
		
		public Node(int __x, int __y, int __width, int __height)
		{
			x = __x;
			y = __y;
			width = __width;
			height = __height;
		}
		
		bool PerfectFit(ColorBuffer __texture, int __paddingX, int __paddingY)
		{
			if(width == __texture.width + __paddingX * 2 && height == __texture.height + __paddingY * 2)
			{
				return true;
			}
			
			return false;				
		}
		
		bool LargeEnough(ColorBuffer __texture, int __paddingX, int __paddingY)
		{
			if(width < __texture.width + __paddingX * 2 || height < __texture.height + __paddingY * 2)
			{
				return false;
			}
			
			return true;
		}
		
		public Node Insert(ColorBuffer __texture, int __paddingX, int __paddingY)
		{
			if(children != null)
			{
				Node node = children[0].Insert(__texture, __paddingX, __paddingY);
				if (node == null)
				{
					return children[1].Insert(__texture, __paddingX, __paddingY);
				}
				else
				{
					return node;
				}
			}
			else
			{
				//determine if we have already inserted a texture in this leaf node
				if(texture != null)
				{
					return null;
				}
				
				//determine if this leaf node is large enough for the incoming texture
				if(!LargeEnough(__texture, __paddingX, __paddingY))	
				{
					return null;
				}
				
				//determine if this leaf node is precisely the correct size for the incoming texture
				if(PerfectFit(__texture, __paddingX, __paddingY))
				{
					texture = __texture;
					return this;
				}
				
				//inserted texture dimensions
				int finalTexW = __texture.width + __paddingX * 2;
				int finalTexH = __texture.height + __paddingY * 2;
				
				//size differences between this node and the inserted texture size
				int dw = width - finalTexW;
				int dh = height - finalTexH;
				
				//split this node into its remaining parts
				children = new Node[2];
				if(dw < dh)
				{
					children[0] = new Node(x						, y						, width		, finalTexH		);
					children[1] = new Node(x						, y + finalTexH			, width		, dh			);
				}
				else
				{
					children[0] = new Node(x						, y						, finalTexW	, height		);
					children[1] = new Node(x + finalTexW			, y						, dw		, height		);
				}
				
				//delegate execution to the first child
				return children[0].Insert(__texture, __paddingX, __paddingY);
			}
		}
	}
	
	public enum ShapeHint
	{
		Default,
		Square,
		Wide,
		Tall
	}

	public int paddingX = 2;
	public int paddingY = 2;
	public int maxWidth = 1024;
	public int maxHeight = 1024;
	public bool dryRun = false;
	public bool shrinkWrapSources = false;
	public int shrinkWrapInterval = 1;
	public bool insertAsMuchAsPossible = false;
	
	public ShapeHint shapeHint = ShapeHint.Default;
	
	public Texture2D result;
	public PackedTexRect[] packedRects;
	
	int _bufferWidth;
	int _bufferHeight;
	
	Color[] _buffer;

	Node _root;
	
	public TexturePacker()
	{
	}
	
	void Clear(int __width, int __height)
	{
		_bufferWidth = __width;
		_bufferHeight = __height;
		
		_root = new Node(0, 0, _bufferWidth, _bufferHeight);
		
		_buffer = new Color[_bufferWidth * _bufferHeight];
	}
	
	public bool InsertDryRun(ColorBuffer __texture, int __paddingX, int __paddingY)
	{
		Node node = _root.Insert(__texture, __paddingX, __paddingY);
		
		if(node != null)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public bool Insert(ColorBuffer __texture, int __paddingX, int __paddingY, out PackedTexRect __rect)
	{
		__rect = new PackedTexRect();
		
		Node node = _root.Insert(__texture, __paddingX, __paddingY);
		
		if(node != null)
		{
			Color[] rectPixels = __texture.GetPixels();
			
			//packedRect is normalized
			__rect.packedRect.x = (float) (node.x + __paddingX) / (float) _bufferWidth;
			__rect.packedRect.y = (float) (node.y + __paddingY) / (float) _bufferHeight;
			__rect.packedRect.width = (float) (__texture.width) / (float) _bufferWidth;
			__rect.packedRect.height = (float) (__texture.height) / (float) _bufferHeight;
			__rect.padX = __texture.spacingX;
			__rect.padY = __texture.spacingY;
			__rect.width = __texture.width;
			__rect.height = __texture.height;
			__rect.sourceWidth = __texture.sourceWidth;
			__rect.sourceHeight = __texture.sourceHeight;
			
			//buffer application
			int bufferY = -__paddingY;
			for(int y = node.y; y < node.y + node.height; y ++)
			{
				int bufferX = -__paddingX;
				for(int x = node.x; x < node.x + node.width; x ++)
				{
					//for pixels outside of the source texture, we wrap around the edge pixels
					//making sure that they are copied to the output buffer
					int bufferXWrapped = Mathf.Clamp(bufferX, 0, __texture.width - 1);
					int bufferYWrapped = Mathf.Clamp(bufferY, 0, __texture.height - 1);
					
					_buffer[(x + y * _bufferWidth)] = rectPixels[bufferXWrapped + bufferYWrapped * __texture.width];
					
					bufferX ++;
				}
				
				bufferY ++;
			}
			
			return true;
		}
		
		return false;
	}
	
	public Texture2D GetTexture()
	{
		Texture2D tex = new Texture2D(_bufferWidth, _bufferHeight, TextureFormat.ARGB32, false);
		tex.SetPixels(_buffer);
		tex.Apply(false);
		return tex;
	}
	
	public bool PackTextures(Texture2D[] __sourceTextures)
	{
		result = null;
		packedRects = null;
		
		//array of source color buffers
		ColorBuffer[] colorBuffers = new ColorBuffer[__sourceTextures.Length];
		for(int i = 0 ; i < colorBuffers.Length; i ++)
		{
			colorBuffers[i] = new ColorBuffer(__sourceTextures[i], shrinkWrapSources, shrinkWrapInterval);
		}
		
		//final width / height
		int curWidth = 32;
		int curHeight = 32;
		
		//debugging, local reference to index of most recently inserted texture
		int curErrorIndex = 0;
		int curTryCount = 0;
		
		bool success = false;
		
		while(curWidth <= maxWidth && curHeight <= maxHeight)
		{
			curTryCount ++;
			
			//clear internal representation with new (w, h) dimensions
			Clear(curWidth, curHeight);
			
			bool canFitRange = true;
			
			for(int i = 0 ; i < __sourceTextures.Length ; i ++)
			{
				//remember which texture is being inserted
				curErrorIndex = i;
				
				//get color buffer
				ColorBuffer colorBuffer = colorBuffers[i];
				
				//determine color buffer spacing
				int cpX = colorBuffer.width == curWidth ? 0 : paddingX;
				int cpY = colorBuffer.height == curHeight ? 0 : paddingY;
				
				//attempt to insert color buffer . . . technically, copy will only really happen in the Insert() method the second time
				if(!InsertDryRun(colorBuffer, cpX, cpY))
				{
					canFitRange = false;
					break;
				}
			}
			
			//if we lacked texture space
			if(!canFitRange)
			{
				//all power of 2
				int nextWidth = curWidth;
				int nextHeight = curHeight;
				
				switch(shapeHint)
				{
					case ShapeHint.Default:
					
						if(curTryCount % 2 == 0)
						{
							nextWidth = curHeight;
							nextHeight = curWidth;
						}
						else 
						{
							nextHeight *= 2;
						}

					break;
					case ShapeHint.Square:
					
						nextWidth = curWidth * 2;
						nextHeight = curHeight * 2;
					
					break;
					case ShapeHint.Wide:
					
						nextWidth *= 2;
					
						if(nextWidth > maxWidth && nextHeight < maxHeight)
						{
							nextWidth = maxWidth;
							nextHeight *= 2;
						}
					
					break;
					case ShapeHint.Tall:
					
						nextHeight *= 2;
					
						if(nextHeight > maxHeight && nextWidth < maxWidth)
						{
							nextHeight = maxHeight;
							nextWidth *= 2;
						}
					
					break;
				}
				
				if(nextWidth > maxWidth || nextHeight > maxHeight)
				{
					//escape while loop because we don't have any more candidate sizes to try
					if(!insertAsMuchAsPossible)
					{
						break;
					}
				}
				else
				{
					//attempt to pack textures again with these new dimensions
					curWidth = nextWidth;
					curHeight = nextHeight;
					continue;
				}
			}
			
			//successful pack, create final results
			
			//dry run mode, don't create any resources
			if(dryRun)
			{
				return true;
			}
			
			//otherwise, create resources
			packedRects = new PackedTexRect[__sourceTextures.Length];
			
			Clear(curWidth, curHeight);
			
			success = true;
			
			//insert for real this time; this will fail for any textures that we weren't able to fit in our texture
			for(int i = 0 ; i < __sourceTextures.Length ; i ++)
			{
				//get color buffer
				ColorBuffer colorBuffer = colorBuffers[i];
				
				//determine color buffer spacing
				int cpX = colorBuffer.width == curWidth ? 0 : paddingX;
				int cpY = colorBuffer.height == curHeight ? 0 : paddingY;
				
				//attempt to insert color buffer, copying its pixels this time
				if(!Insert(colorBuffer, cpX, cpY, out packedRects[i]))
				{
					success = false;
					break;
				}
			}
			
			//inefficient null enforcement
			for(int i = 0; i < packedRects.Length; i++)
			{
				if(packedRects[i] == null)
				{
					packedRects[i] = new PackedTexRect();
				}
			}
			
			result = GetTexture();
			result.wrapMode = TextureWrapMode.Clamp;
			
			break;
		}
		
		if(!success)
		{
			Debug.LogWarning("Failed to pack texture #" + curErrorIndex);
		}
		
		return success;
	}
}

public class ColorBuffer 
{
	int _width;
	int _height;
	
	int _originalWidth;
	int _originalHeight;
	
	int _spacingX;
	int _spacingY;
	
	Color[] _buffer;

	public ColorBuffer(Texture2D __texture, bool __clip, int __clipInterval)
	{
		if(__clip)
		{
			float threshold = 0.01f;
			
			//the amount of pixels we will keep pre-clipping
			//this actually produces an extra pixel around the entire texture, allowing for linear filtering
			int cutOffBuffer = 1;
			
			Color[] pixels = __texture.GetPixels();

			int minX = -1;
			int maxX = -1;
			int minY = -1;
			int maxY = -1;
			
			__clipInterval = Mathf.Max(__clipInterval, 1);
			
			//x range
			for(int x = 0 ; x < __texture.width; x ++)
			{
				float maxAlpha = 0;
				for(int y = 0 ; y < __texture.height; y ++)
				{
					float a = pixels[x + y * __texture.width].a;
					
					maxAlpha = Mathf.Max(a, maxAlpha);
					
					if(minX < 0)
					{
						if(a > threshold)
						{
							minX = x;
						}
					}
					else
					{
						if(a > threshold)
						{
							maxX = x;
						}
					}
				}
			}
			
			if(maxX < 0)
			{
				maxX = __texture.width - 1;
			}
			
			minX = Mathf.Max(minX - cutOffBuffer, 0);
			maxX = Mathf.Min(maxX + cutOffBuffer, __texture.width - 1);
			
			//spacing computations for position clip interval
			int minXMod = minX % __clipInterval;
			int maxXMod = ( maxX + 1 ) % __clipInterval;
			
			if(maxXMod > 0)
			{
				maxXMod = __clipInterval - maxXMod;
			}
			
			minX = Mathf.Max(minX - minXMod, 0);
			maxX = Mathf.Min(maxX + maxXMod, __texture.width - 1);
			
			//y range
			for(int y = 0 ; y < __texture.height; y ++)
			{
				float maxAlpha = 0;
				
				for(int x = 0 ; x < __texture.width; x ++)
				{
					float a = pixels[x + y * __texture.width].a;
					
					maxAlpha = Mathf.Max(a, maxAlpha);
					
					if(minY < 0)
					{
						if(a > threshold)
						{
							minY = y;
						}
					}
					else
					{
						if(a > threshold)
						{
							maxY = y;
						}
					}
				}
			}
			
			if(maxY < 0)
			{
				maxY = __texture.height - 1;
			}
			
			
			minY = Mathf.Max(minY - cutOffBuffer, 0);
			maxY = Mathf.Min(maxY + cutOffBuffer, __texture.height - 1);
			
			int minYMod = minY % __clipInterval;
			int maxYMod = ( maxY + 1 ) % __clipInterval;
			
			if(maxYMod > 0)
			{
				maxYMod = __clipInterval - maxYMod;
			}
			
			minY = Mathf.Max(minY - minYMod, 0);
			maxY = Mathf.Min(maxY + maxYMod, __texture.height - 1);
			
			_width = (maxX + 1) - minX;
			_height = (maxY + 1) - minY;
			
			_buffer = new Color[_width * _height];
			
			int bufferIndexX = 0;
			int bufferIndexY = 0;
			
			for(int y = minY; y <= maxY; y++)
			{
				for(int x = minX; x <= maxX; x ++)
				{
					Color pixel = pixels[x + y * __texture.width];
					_buffer[bufferIndexX + bufferIndexY * _width] = pixel;
					
					bufferIndexX ++;
				}
				
				bufferIndexX = 0;
				bufferIndexY ++;
			}
			
			//original atlas
			_originalWidth = __texture.width;
			_originalHeight = __texture.height;
			
			_spacingX = minX;
			_spacingY = minY;
		}
		else
		{
			_width = _originalWidth = __texture.width;
			_height = _originalHeight = __texture.height;
			
			_buffer = __texture.GetPixels();
		}
	}
	
	public Color[] GetPixels()
	{
		return _buffer;
	}
	
	public int width
	{
		get
		{
			return _width;
		}
	}
	
	public int height
	{
		get
		{
			return _height;
		}
	}
	
	public int sourceWidth
	{
		get
		{
			return _originalWidth;
		}
	}
	
	public int sourceHeight
	{
		get
		{
			return _originalHeight;
		}
	}
	
	public int spacingX
	{
		get
		{
			return _spacingX;
		}
	}
	
	public int spacingY
	{
		get
		{
			return _spacingY;
		}
	}
}
