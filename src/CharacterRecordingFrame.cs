/*
 * Holds one recorded character frame and writes or reads it in a fixed binary layout of 22 bytes
 * per frame. The layout is 12 bytes for the three position floats, 4 rotation bytes, 2 for the
 * input flags, then four single bytes.
 */
using UnityEngine;

public struct CharacterRecordingFrame
{
	public Vector3 pos;
	public byte rotX, rotY, rotZ, rotW;
	public ushort inputFlags;
	public sbyte steerDirection;
	public byte animTurnWeight;
	public byte horizontalRotation;
	public byte verticalRotation;
	
	public void Serialize(System.IO.BinaryWriter __writer)
	{
		__writer.Write(pos.x);
		__writer.Write(pos.y);
		__writer.Write(pos.z);
		__writer.Write(rotX);
		__writer.Write(rotY);
		__writer.Write(rotZ);
		__writer.Write(rotW);
		__writer.Write(inputFlags);
		__writer.Write(steerDirection);
		__writer.Write(animTurnWeight);
		__writer.Write(horizontalRotation);
		__writer.Write(verticalRotation);
	}
	
	/// <summary>
	/// Fields must be read in exactly the order Serialize writes them, so changing one method
	/// without the other misreads every following field.
	/// </summary>
	public void Deserialize(System.IO.BinaryReader __reader)
	{
		pos.x = __reader.ReadSingle();
		pos.y = __reader.ReadSingle();
		pos.z = __reader.ReadSingle();
		rotX = __reader.ReadByte();
		rotY = __reader.ReadByte();
		rotZ = __reader.ReadByte();
		rotW = __reader.ReadByte();
		inputFlags = __reader.ReadUInt16();
		steerDirection = __reader.ReadSByte();
		animTurnWeight = __reader.ReadByte();
		horizontalRotation = __reader.ReadByte();
		verticalRotation = __reader.ReadByte();
	}
}
