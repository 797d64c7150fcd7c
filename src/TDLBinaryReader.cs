/*
 * Reads big-endian binary data from a file. Each multi-byte read takes its bytes one at a time
 * from the BinaryReader into a small buffer, reverses them on little-endian hosts and converts
 * them with BitConverter. Strings are length-prefixed runs of two-byte chars. The compound readers
 * build engine and world types by calling the scalar readers in a fixed field order, which the
 * writer must match. The reader owns the file stream and releases it in Close; after that every
 * read fails because the reader field is null.
 */
using System;
using System.IO;


using UnityEngine;

public class TDLBinaryReader  {
	
	private FileStream fs;
    private BinaryReader br;
	
    /// <summary>
    /// The file is opened read-only with FileShare.Read, so other readers may hold it open at the
    /// same time; a missing file throws from File.Open.
    /// </summary>
    public TDLBinaryReader(string filePathAndFullName) {
        fs = File.Open(filePathAndFullName, FileMode.Open, FileAccess.Read, FileShare.Read);
        br = new BinaryReader(fs);
    }
	
	/// <summary>
	/// The reader takes over the given stream, and Close shuts it too.
	/// </summary>
	public TDLBinaryReader(FileStream fs) {
		this.fs = fs;
		br = new BinaryReader(fs);
	}
	
	#region helperCalls
	
	/// <summary>
	/// These scratch buffers are shared by all instances. Each read fills one, converts it and
	/// returns before the next read reuses it.
	/// </summary>
	static byte[] a2 = new byte[2];
    static byte[] a4 = new byte[4];
    static byte[] a8 = new byte[8];
    
    
	public void Close() {
		br.Close();
		fs.Close();
		br = null;
		fs = null;
	}
	   
    /// <summary>
    /// This always consumes two 32-bit values, so the position advances eight bytes whether or not
    /// they match; only the first is compared with the writer's sanity pattern.
    /// </summary>
    public bool skipValidation() {
        uint u1 = readUInt32();
        uint u2 = readUInt32();
        return ( u1 == TDLBinaryWriter.sanityPattern);
    }
    
	public byte readByte() {
        return br.ReadByte(); 
    }
    public sbyte readSByte() { return br.ReadSByte(); }
    public bool readBool() { return br.ReadBoolean(); }
    public short readShort() {
        a2[0] = br.ReadByte(); a2[1] = br.ReadByte();
        // Bytes arrive most significant first, so on a little-endian host they are reversed before
        // BitConverter reads them.
        if (BitConverter.IsLittleEndian) { Array.Reverse(a2);}
        return BitConverter.ToInt16(a2,0);
    }
    public ushort readUShort() {
        a2[0] = br.ReadByte(); a2[1] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a2); }
        return BitConverter.ToUInt16(a2,0);
    }
    public char readChar() {
        a2[0] = br.ReadByte(); a2[1] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a2);}
        return BitConverter.ToChar(a2,0);
    }
    /// <summary>
    /// The three bytes go into the low part of a four-byte buffer, and the top byte is filled from
    /// their sign bit. For example, FF FF FE becomes FF FF FF FE, which is -2, and 00 00 05 gives
    /// 5.
    /// </summary>
    public int readInt24() {
        a4[1] = br.ReadByte(); a4[2] = br.ReadByte(); a4[3] = br.ReadByte();
        if  ( (a4[1] & 128) != 0  ) {
            a4[0] = 255;
        } else {
            a4[0] = 0;
        }
        if (BitConverter.IsLittleEndian) { Array.Reverse(a4); }
        return BitConverter.ToInt32(a4,0);
    }
    public uint readUInt24() {
        // The top byte is cleared on every call because the shared buffer may still hold an
        // earlier value.
        a4[0] = 0; a4[1] = br.ReadByte(); a4[2] = br.ReadByte(); a4[3] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a4); }
        return BitConverter.ToUInt32(a4,0);
    }
    public int readInt32() {
        a4[0] = br.ReadByte(); a4[1] = br.ReadByte(); a4[2] = br.ReadByte(); a4[3] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a4); }
        return BitConverter.ToInt32(a4,0);
    }
    public uint readUInt32() {
        a4[0] = br.ReadByte(); a4[1] = br.ReadByte(); a4[2] = br.ReadByte(); a4[3] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a4); }
        return BitConverter.ToUInt32(a4,0);
    }
    public long readInt64() {
        a8[0] = br.ReadByte(); a8[1] = br.ReadByte(); a8[2] = br.ReadByte(); a8[3] = br.ReadByte();
        a8[4] = br.ReadByte(); a8[5] = br.ReadByte(); a8[6] = br.ReadByte(); a8[7] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a8); }
        return BitConverter.ToInt64(a8,0);
    }
    public ulong readUInt64() {
        a8[0] = br.ReadByte(); a8[1] = br.ReadByte(); a8[2] = br.ReadByte(); a8[3] = br.ReadByte();
        a8[4] = br.ReadByte(); a8[5] = br.ReadByte(); a8[6] = br.ReadByte(); a8[7] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a8); }
        return BitConverter.ToUInt64(a8,0);
    }
    public float readFloat() {
        a4[0] = br.ReadByte(); a4[1] = br.ReadByte(); a4[2] = br.ReadByte(); a4[3] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a4); }
        return BitConverter.ToSingle(a4,0);
    }
    public double readDouble() {
        a8[0] = br.ReadByte(); a8[1] = br.ReadByte(); a8[2] = br.ReadByte(); a8[3] = br.ReadByte();
        a8[4] = br.ReadByte(); a8[5] = br.ReadByte(); a8[6] = br.ReadByte(); a8[7] = br.ReadByte();
        if (BitConverter.IsLittleEndian) { Array.Reverse(a8); }
        return BitConverter.ToDouble(a8,0);
    }
    /// <summary>
    /// A ushort char count comes first and each char takes two bytes, so a count of 3 consumes 2 +
    /// 6 bytes; a count of zero returns an empty string.
    /// </summary>
    public string readString() {
        ushort s = readUShort();
        System.Text.StringBuilder sb = new System.Text.StringBuilder(s);
        for( ushort i=0; i<s; i++) { sb.Append( readChar() ); }
        return sb.ToString();
    }
    /// <summary>
    /// Works like readString but with a one-byte count, so it holds at most 255 chars.
    /// </summary>
    public string readSmallString() {
        byte s = readByte();
        System.Text.StringBuilder sb = new System.Text.StringBuilder(s);
        for( byte i=0; i<s; i++) { sb.Append( readChar() ); }
        return sb.ToString();
    }
	
	/// <summary>
	/// The field order is double, float, double.
	/// </summary>
	public WorldPosition readWP() {
		return new WorldPosition( readDouble(), readFloat(), readDouble() );
	}
	
	public Vector3 readVector3() {
		return new Vector3( readFloat(), readFloat(), readFloat() );
	}
	
	public Quaternion readQuat() {
		// The wire order of the components is x, y, z, w.
		float x = readFloat();
		float y = readFloat();
		float z = readFloat();
		float w = readFloat();
		
		return new Quaternion(x,y,z,w);
	}
	
	public WorldRect readWorldRect() {
		// Reads two doubles, three floats, then a flags byte cast to eWorldRectUseFlags.
		return new WorldRect( readDouble(), readDouble(),readFloat(),readFloat(),readFloat(), (eWorldRectUseFlags)readByte() );
	}
	#endregion helper calls
}
